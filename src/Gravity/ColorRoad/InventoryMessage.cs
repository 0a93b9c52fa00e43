/*
 * Bundles three keyed collections into one network message: unlock items by string ID, mission
 * items by int ID and termly items by string ID. Serialize clears this object's own dirty mask and
 * writes each collection with WriteMessageDictionaryDelta, pairing it with a private plain
 * dictionary kept for that collection. Deserialize reads the three collections back, in the same
 * order, into the live dictionaries.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;
using System.Collections.Generic;

using Gravity.DataBinding;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class InventoryMessage : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        /// <summary>
        /// Created once and exposed without a setter, so bindings that hold this instance keep
        /// seeing the same dictionary across Deserialize calls.
        /// </summary>
        private ObservableDictionary<string, UnlockItem> unlockItems = new ObservableDictionary<string, UnlockItem>();
        public ObservableDictionary<string, UnlockItem> UnlockItems
        {
            get { return unlockItems; }
        }

        private ObservableDictionary<int, MissionItem> missionItems = new ObservableDictionary<int, MissionItem>();

        private ObservableDictionary<string, TermlyItem> termlyItems = new ObservableDictionary<string, TermlyItem>();
        public ObservableDictionary<string, TermlyItem> TermlyItems
        {
            get { return termlyItems; }
        }

        public void Serialize(NetBuffer buffer)
        {
            dirtyFlags = 0;
            // The write order (unlock, mission, termly) must match the read order in Deserialize.
            buffer.WriteMessageDictionaryDelta(unlockItems, _unlockItems);
            buffer.WriteMessageDictionaryDelta(missionItems, _missionItems);
            buffer.WriteMessageDictionaryDelta(termlyItems, _termlyItems);
        }

        public void Deserialize(NetBuffer buffer)
        {
            buffer.ReadMessageDictionaryDelta(unlockItems);
            buffer.ReadMessageDictionaryDelta(missionItems);
            buffer.ReadMessageDictionaryDelta(termlyItems);
        }

        /// <summary>
        /// Companion dictionaries passed only to the write calls; Deserialize never touches them.
        /// </summary>
        Dictionary<string, UnlockItem> _unlockItems = new Dictionary<string, UnlockItem>();
        Dictionary<int, MissionItem> _missionItems = new Dictionary<int, MissionItem>();
        Dictionary<string, TermlyItem> _termlyItems = new Dictionary<string, TermlyItem>();

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
