/*
 * Describes one unlockable item as a network message that sends only changed fields: its string
 * ID, how many unlocks remain, whether it is unlocked and whether it is new. Setters store through
 * SetProperty with indexes 0 to 3 and raise PropertyChanged. Serialize writes a byte mask with
 * bits 1, 2, 4 and 8, then the flagged values in that order, then clears the mask. Deserialize
 * reads the same layout back through the setters.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class UnlockItem : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private string itemID;
        private int unlockRemainTimes;
        private bool isUnlock;
        private bool isNew;

        public string ItemID
        {
            get { return itemID; }
            set
            {
                this.SetProperty(ref itemID, value, 0);
                NotifyPropertyChanged("ItemID");
            }
        }

        public int UnlockRemainTimes
        {
            get { return unlockRemainTimes; }
            set
            {
                // Index 1 maps to mask bit 2, so only UnlockRemainTimes is sent when it alone
                // changes.
                this.SetProperty(ref unlockRemainTimes, value, 1);
                NotifyPropertyChanged("UnlockRemainTimes");
            }
        }

        public bool IsUnlock
        {
            get { return isUnlock; }
            set
            {
                this.SetProperty(ref isUnlock, value, 2);
                NotifyPropertyChanged("IsUnlock");
            }
        }

        public bool IsNew
        {
            get { return isNew; }
            set
            {
                this.SetProperty(ref isNew, value, 3);
                NotifyPropertyChanged("IsNew");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            // Four fields fit in the low four bits, so a byte mask is enough. Mask 12 (4 + 8)
            // sends byte 12, then IsUnlock and IsNew as two booleans.
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(ItemID);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(UnlockRemainTimes);
            if ((dirtyFlags & 4) != 0)
                buffer.Write(IsUnlock);
            if ((dirtyFlags & 8) != 0)
                buffer.Write(IsNew);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // ReadByte here must pair with the byte written in Serialize; a wider read would take
            // in the first field's bytes.
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                ItemID = buffer.ReadString();
            if ((flags & 2) != 0)
                UnlockRemainTimes = buffer.ReadInt32();
            if ((flags & 4) != 0)
                IsUnlock = buffer.ReadBoolean();
            if ((flags & 8) != 0)
                IsNew = buffer.ReadBoolean();
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Handlers get the sender and the property name passed by the setter, such as "IsNew".
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
