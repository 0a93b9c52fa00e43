/*
 * Holds a player's profile and progress as a network message with 17 fields that sends only the
 * ones flagged as changed. The fields cover identity strings, gold and diamond balances, level and
 * experience, avatar data, reward and sign-in timestamps, and a daily first-game flag. Each setter
 * passes its field index to SetProperty and raises PropertyChanged. Serialize writes the
 * full-width mask, then each flagged field in index order, then clears the mask. Deserialize reads
 * a 32-bit mask and applies the flagged fields through the setters in that same order.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class PlayerMessage : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private string userID;
        private string username;
        private string userIcon;
        /// <summary>
        /// Stored as ObscuredLong but declared to the message attribute as long and exposed as long
        /// through Gold. Conversions between long and ObscuredLong therefore have to exist in both
        /// directions.
        /// </summary>
        [MessagePropertyType(typeof(long))]
        private ObscuredLong gold;
        [MessagePropertyType(typeof(long))]
        private ObscuredLong diamond;
        private int level;
        private int currentLevelExp;
        private int totalExp;
        private string currentAvatar;
        private DateTime lastRewardTime;
        private string flagName;
        private DateTime lastSignInTime;
        private int signInDays;
        private DateTime lastTermlyRewardTime;
        private DateTime lastStartGameTime;
        private bool dailyFirstGame;

        public string UserID
        {
            get { return userID; }
            set
            {
                this.SetProperty(ref userID, value, 0);
                NotifyPropertyChanged("UserID");
            }
        }

        public string Username
        {
            get { return username; }
            set
            {
                this.SetProperty(ref username, value, 1);
                NotifyPropertyChanged("Username");
            }
        }

        public string UserIcon
        {
            get { return userIcon; }
            set
            {
                this.SetProperty(ref userIcon, value, 2);
                NotifyPropertyChanged("UserIcon");
            }
        }

        public long Gold
        {
            // Reads convert the stored ObscuredLong to long. Writes convert the incoming long to
            // ObscuredLong before SetProperty<ObscuredLong> stores it.
            get { return gold; }
            set
            {
                this.SetProperty<ObscuredLong>(ref gold, value, 3);
                NotifyPropertyChanged("Gold");
            }
        }

        public long Diamond
        {
            get { return diamond; }
            set
            {
                this.SetProperty<ObscuredLong>(ref diamond, value, 4);
                NotifyPropertyChanged("Diamond");
            }
        }

        public int Level
        {
            get { return level; }
            set
            {
                // Index 5 pairs with mask bit 32 in Serialize. Each index n in this class lines up
                // with bit 1 << n, from UserID at 0 (bit 1) up to DailyFirstGame at 16 (bit
                // 65536).
                this.SetProperty(ref level, value, 5);
                NotifyPropertyChanged("Level");
            }
        }

        public int CurrentLevelExp
        {
            get { return currentLevelExp; }
            set
            {
                this.SetProperty(ref currentLevelExp, value, 6);
                NotifyPropertyChanged("CurrentLevelExp");
            }
        }

        public int TotalExp
        {
            get { return totalExp; }
            set
            {
                this.SetProperty(ref totalExp, value, 7);
                NotifyPropertyChanged("TotalExp");
            }
        }

        public string CurrentAvatar
        {
            get { return currentAvatar; }
            set
            {
                this.SetProperty(ref currentAvatar, value, 8);
                NotifyPropertyChanged("CurrentAvatar");
            }
        }

        /// <summary>
        /// Initialized here so VirtualHeadIcons is never null before its first assignment.
        /// Deserialize replaces the whole instance rather than filling this one.
        /// </summary>
        private VirtualHeadData virtualHeadIcons = new VirtualHeadData();
        public VirtualHeadData VirtualHeadIcons
        {
            get { return virtualHeadIcons; }
            set
            {
                this.SetProperty(ref virtualHeadIcons, value, 9);
                NotifyPropertyChanged("VirtualHeadIcons");
            }
        }

        public DateTime LastRewardTime
        {
            get { return lastRewardTime; }
            set
            {
                // Index 10 maps to mask bit 1024, so a change here alone makes Serialize send the
                // mask and one DateTime.
                this.SetProperty(ref lastRewardTime, value, 10);
                NotifyPropertyChanged("LastRewardTime");
            }
        }

        public string FlagName
        {
            get { return flagName; }
            set
            {
                this.SetProperty(ref flagName, value, 11);
                NotifyPropertyChanged("FlagName");
            }
        }

        public DateTime LastSignInTime
        {
            get { return lastSignInTime; }
            set
            {
                this.SetProperty(ref lastSignInTime, value, 12);
                NotifyPropertyChanged("LastSignInTime");
            }
        }

        public int SignInDays
        {
            get { return signInDays; }
            set
            {
                this.SetProperty(ref signInDays, value, 13);
                NotifyPropertyChanged("SignInDays");
            }
        }

        public DateTime LastTermlyRewardTime
        {
            get { return lastTermlyRewardTime; }
            set
            {
                this.SetProperty(ref lastTermlyRewardTime, value, 14);
                NotifyPropertyChanged("LastTermlyRewardTime");
            }
        }

        public DateTime LastStartGameTime
        {
            get { return lastStartGameTime; }
            set
            {
                this.SetProperty(ref lastStartGameTime, value, 15);
                NotifyPropertyChanged("LastStartGameTime");
            }
        }

        public bool DailyFirstGame
        {
            get { return dailyFirstGame; }
            set
            {
                this.SetProperty(ref dailyFirstGame, value, 16);
                NotifyPropertyChanged("DailyFirstGame");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            // Written without the byte cast used by the smaller messages because the bits reach
            // 65536, which a byte cannot hold. Deserialize reads the mask back with ReadInt32, so
            // both sides must keep the same width.
            buffer.Write(dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(UserID);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(Username);
            if ((dirtyFlags & 4) != 0)
                buffer.Write(UserIcon);
            // Gold and Diamond go out as 64-bit values through the long getters and come back with
            // ReadInt64.
            if ((dirtyFlags & 8) != 0)
                buffer.Write(Gold);
            if ((dirtyFlags & 16) != 0)
                buffer.Write(Diamond);
            if ((dirtyFlags & 32) != 0)
                buffer.Write(Level);
            if ((dirtyFlags & 64) != 0)
                buffer.Write(CurrentLevelExp);
            if ((dirtyFlags & 128) != 0)
                buffer.Write(TotalExp);
            if ((dirtyFlags & 256) != 0)
                buffer.Write(CurrentAvatar);
            // The head icon data is written as a nested object with WriteObject. It is read back
            // with ReadObject<VirtualHeadData>, which assigns a new instance through the setter.
            if ((dirtyFlags & 512) != 0)
                buffer.WriteObject(VirtualHeadIcons);
            // DateTime fields are written through NetBufferExtension.Write and read with
            // ReadDateTime, and each pair must stay matched.
            if ((dirtyFlags & 1024) != 0)
                NetBufferExtension.Write(buffer, LastRewardTime);
            if ((dirtyFlags & 2048) != 0)
                buffer.Write(FlagName);
            if ((dirtyFlags & 4096) != 0)
                NetBufferExtension.Write(buffer, LastSignInTime);
            if ((dirtyFlags & 8192) != 0)
                buffer.Write(SignInDays);
            if ((dirtyFlags & 16384) != 0)
                NetBufferExtension.Write(buffer, LastTermlyRewardTime);
            if ((dirtyFlags & 32768) != 0)
                NetBufferExtension.Write(buffer, LastStartGameTime);
            // The last flag, 65536, is the highest bit in use. A new field would take index 17 and
            // bit 131072 on both sides.
            if ((dirtyFlags & 65536) != 0)
                buffer.Write(DailyFirstGame);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // For flags 1032 (8 + 1024), this reads a 64-bit Gold and then LastRewardTime and
            // skips every other field. Any reordering of these checks relative to Serialize
            // misreads all the bytes that follow.
            int flags = buffer.ReadInt32();
            if ((flags & 1) != 0)
                UserID = buffer.ReadString();
            if ((flags & 2) != 0)
                Username = buffer.ReadString();
            if ((flags & 4) != 0)
                UserIcon = buffer.ReadString();
            if ((flags & 8) != 0)
                Gold = buffer.ReadInt64();
            if ((flags & 16) != 0)
                Diamond = buffer.ReadInt64();
            if ((flags & 32) != 0)
                Level = buffer.ReadInt32();
            if ((flags & 64) != 0)
                CurrentLevelExp = buffer.ReadInt32();
            if ((flags & 128) != 0)
                TotalExp = buffer.ReadInt32();
            if ((flags & 256) != 0)
                CurrentAvatar = buffer.ReadString();
            if ((flags & 512) != 0)
                VirtualHeadIcons = buffer.ReadObject<VirtualHeadData>();
            if ((flags & 1024) != 0)
                LastRewardTime = buffer.ReadDateTime();
            if ((flags & 2048) != 0)
                FlagName = buffer.ReadString();
            if ((flags & 4096) != 0)
                LastSignInTime = buffer.ReadDateTime();
            if ((flags & 8192) != 0)
                SignInDays = buffer.ReadInt32();
            if ((flags & 16384) != 0)
                LastTermlyRewardTime = buffer.ReadDateTime();
            if ((flags & 32768) != 0)
                LastStartGameTime = buffer.ReadDateTime();
            // ReadBoolean pairs with the buffer.Write(bool) call for DailyFirstGame in Serialize.
            if ((flags & 65536) != 0)
                DailyFirstGame = buffer.ReadBoolean();
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Handlers receive this message and the property name exactly as the setter passes it,
            // for example "Gold" or "DailyFirstGame".
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
