/*
 * Tracks one mission's ID, current progress value and state as a network message that also
 * implements IMissionMessage. Setters store through SetProperty with indexes 0 to 2 and raise
 * PropertyChanged. Serialize sends a byte mask with bits 1, 2 and 4, then the flagged values, and
 * clears the mask. Deserialize applies the same layout through the setters.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class MissionItem : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged, IMissionMessage
    {
        private int missionID;
        private int currentValue;
        private MissionState state;

        public int MissionID
        {
            get { return missionID; }
            set
            {
                this.SetProperty(ref missionID, value, 0);
                NotifyPropertyChanged("MissionID");
            }
        }

        public int CurrentValue
        {
            get { return currentValue; }
            set
            {
                this.SetProperty(ref currentValue, value, 1);
                // Raised on every assignment, including those made by Deserialize, without
                // comparing old and new values here.
                NotifyPropertyChanged("CurrentValue");
            }
        }

        public MissionState State
        {
            get { return state; }
            set
            {
                this.SetProperty(ref state, value, 2);
                NotifyPropertyChanged("State");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            // Mask 2 sends byte 2 and the 32-bit CurrentValue only, so a progress update does not
            // resend the ID or the state.
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(MissionID);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(CurrentValue);
            if ((dirtyFlags & 4) != 0)
                buffer.Write((int)State);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                MissionID = buffer.ReadInt32();
            if ((flags & 2) != 0)
                CurrentValue = buffer.ReadInt32();
            // The int is cast to MissionState exactly as received.
            if ((flags & 4) != 0)
                State = (MissionState)buffer.ReadInt32();
        }

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
