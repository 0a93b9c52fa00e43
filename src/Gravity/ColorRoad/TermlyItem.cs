/*
 * Holds the four fields of a timed item; each setter marks its bit through SetProperty and then
 * raises PropertyChanged with the property name. Serialize writes the flag byte and then only the
 * marked fields in bit order, and clears the marks; Deserialize reads that same layout and assigns
 * through the setters. Example: after State and UnlockTime are set the flags are 12, so the
 * payload is the byte 12, an int, then the 64-bit DateTime.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// A timed item. Flags byte 1 = ItemID, 2 = RefID, 4 = State, 8 = UnlockTime.
    /// </summary>
    [MessageCodeGeneration(true, true)]
    public class TermlyItem : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private string itemID;
        private string refID;
        private TermlyState state;
        private DateTime unlockTime;

        public string ItemID
        {
            get { return itemID; }
            set
            {
                // This marks and notifies even when the new value equals the old one, so
                // reassigning a value still sends it.
                this.SetProperty(ref itemID, value, 0);
                NotifyPropertyChanged("ItemID");
            }
        }

        public string RefID
        {
            get { return refID; }
            set
            {
                this.SetProperty(ref refID, value, 1);
                NotifyPropertyChanged("RefID");
            }
        }

        public TermlyState State
        {
            get { return state; }
            set
            {
                this.SetProperty(ref state, value, 2);
                NotifyPropertyChanged("State");
            }
        }

        public DateTime UnlockTime
        {
            get { return unlockTime; }
            set
            {
                this.SetProperty(ref unlockTime, value, 3);
                NotifyPropertyChanged("UnlockTime");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(ItemID);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(RefID);
            if ((dirtyFlags & 4) != 0)
                buffer.Write((int)State);
            if ((dirtyFlags & 8) != 0)
                NetBufferExtension.Write(buffer, UnlockTime);
            // Cleared after writing so the next Serialize carries only later changes.
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // Assigning through the setters marks every field read again, so an item that was just
            // deserialized stays dirty until it is serialized; fields absent from the flags keep
            // their values.
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                ItemID = buffer.ReadString();
            if ((flags & 2) != 0)
                RefID = buffer.ReadString();
            if ((flags & 4) != 0)
                State = (TermlyState)buffer.ReadInt32();
            if ((flags & 8) != 0)
                UnlockTime = buffer.ReadDateTime();
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed after the null check cannot lead
            // to a call on null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
