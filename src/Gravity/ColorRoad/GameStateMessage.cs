/*
 * Holds a player's ladder group, ladder score and level as a network message that sends only
 * fields flagged as changed. Setters pass indexes 0 to 2, which match mask bits 1, 2 and 4 in
 * Serialize. Serialize writes the byte mask and the flagged values, then clears the mask.
 * Deserialize reads the same layout back through the setters, raising PropertyChanged for each
 * field it receives.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class GameStateMessage : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        private LadderTournamentGroup ladderGroup;
        private long ladderScore;
        private int playerLevel;

        public LadderTournamentGroup LadderGroup
        {
            get { return ladderGroup; }
            set
            {
                this.SetProperty(ref ladderGroup, value, 0);
                NotifyPropertyChanged("LadderGroup");
            }
        }

        public long LadderScore
        {
            get { return ladderScore; }
            set
            {
                this.SetProperty(ref ladderScore, value, 1);
                NotifyPropertyChanged("LadderScore");
            }
        }

        public int PlayerLevel
        {
            get { return playerLevel; }
            set
            {
                this.SetProperty(ref playerLevel, value, 2);
                NotifyPropertyChanged("PlayerLevel");
            }
        }

        public void Serialize(NetBuffer buffer)
        {
            buffer.Write((byte)dirtyFlags);
            // LadderGroup is sent as a 32-bit int and LadderScore as a 64-bit long. Deserialize
            // must use ReadInt32 and ReadInt64 to match, or every later field is shifted.
            if ((dirtyFlags & 1) != 0)
                buffer.Write((int)LadderGroup);
            if ((dirtyFlags & 2) != 0)
                buffer.Write(LadderScore);
            if ((dirtyFlags & 4) != 0)
                buffer.Write(PlayerLevel);
            dirtyFlags = 0;
        }

        public void Deserialize(NetBuffer buffer)
        {
            // With mask 6, this skips the group, reads the 64-bit score, then reads the 32-bit
            // level.
            int flags = buffer.ReadByte();
            if ((flags & 1) != 0)
                LadderGroup = (LadderTournamentGroup)buffer.ReadInt32();
            if ((flags & 2) != 0)
                LadderScore = buffer.ReadInt64();
            if ((flags & 4) != 0)
                PlayerLevel = buffer.ReadInt32();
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
