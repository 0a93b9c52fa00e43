/*
 * Carries one daily reward entry, its day number and its state, as a network message that sends
 * only changed fields. Setters record a field index and raise PropertyChanged, and Serialize and
 * Deserialize exchange a one-byte mask followed by only the flagged fields.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class DailyRewardItem : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private int day;
        private DailyRewardState state;

        public int Day
        {
            get { return day; }
            set
            {
                this.SetProperty(ref day, value, 0);
                NotifyPropertyChanged("Day");
            }
        }

        public DailyRewardState State
        {
            get { return state; }
            set
            {
                this.SetProperty(ref state, value, 1);
                NotifyPropertyChanged("State");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            buffer.Write((byte)dirtyFlags);
            if ((dirtyFlags & 1) != 0)
                buffer.Write(Day);
            // The enum goes over the wire as a 32-bit int, and Deserialize casts whatever int
            // arrives straight back to DailyRewardState.
            if ((dirtyFlags & 2) != 0)
                buffer.Write((int)State);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // Fields must be read in the same order Serialize writes them, Day before State, or
            // the remaining bytes are misread.
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                Day = buffer.ReadInt32();
            if ((flags & 2) != 0)
                State = (DailyRewardState)buffer.ReadInt32();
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
