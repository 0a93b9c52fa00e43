/*
 * Holds one account's user ID, name and icon as a network message that sends only the fields
 * flagged as changed. Each setter stores its value through SetProperty with a field index and then
 * raises PropertyChanged. Serialize writes a one-byte flag mask, then the flagged strings, and
 * clears the mask. Deserialize reads the mask and applies the flagged strings through the same
 * setters.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class AccountMessage : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private string userID;
        private string username;
        private string icon;

        public string UserID
        {
            get { return userID; }
            set
            {
                // Index 0 here pairs with mask bit 1 in Serialize; Username's index 1 pairs with
                // 2, and Icon's index 2 pairs with 4.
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

        public string Icon
        {
            get { return icon; }
            set
            {
                this.SetProperty(ref icon, value, 2);
                NotifyPropertyChanged("Icon");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            // Only the low byte of the mask is sent, which is enough for three bits. With mask 5,
            // the output is byte 5, then UserID, then Icon, and Username is skipped.
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(UserID);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(Username);
            if ((dirtyFlags & 4) != 0)
                buffer.Write(Icon);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                UserID = buffer.ReadString();
            if ((flags & 2) != 0)
                Username = buffer.ReadString();
            if ((flags & 4) != 0)
                Icon = buffer.ReadString();
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the event to a local stops a handler removed between the null check and the
            // call from causing a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
