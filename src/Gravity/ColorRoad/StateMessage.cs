/*
 * Carries the daily reward entries, keyed by int, as one network message. Serialize clears the
 * dirty mask and writes the live dictionary with WriteMessageDictionaryDelta against a private
 * companion dictionary. Deserialize reads it back into the live dictionary.
 */
using Lidgren.Network;
using System.ComponentModel;
using System;

using Gravity.DataBinding;

namespace Gravity.ColorRoad
{
    [MessageCodeGeneration(true, true)]
    public class StateMessage : MarkableObject, IMessage, Gravity.DataBinding.INotifyPropertyChanged
    {
        /// <summary>
        /// Exposed read-only over a field that is never reassigned, so bindings always see the same
        /// dictionary instance.
        /// </summary>
        private ObservableDictionary<int, DailyRewardItem> dailyRewardItems = new ObservableDictionary<int, DailyRewardItem>();
        public ObservableDictionary<int, DailyRewardItem> DailyRewardItems
        {
            get { return dailyRewardItems; }
        }

        public void Serialize(NetBuffer buffer)
        {
            dirtyFlags = 0;
            buffer.WriteMessageDictionaryDelta(dailyRewardItems, _dailyRewardItems);
        }

        public void Deserialize(NetBuffer buffer)
        {
            buffer.ReadMessageDictionaryDelta(dailyRewardItems);
        }

        /// <summary>
        /// Passed only to the write call, never read by Deserialize.
        /// </summary>
        ObservableDictionary<int, DailyRewardItem> _dailyRewardItems = new ObservableDictionary<int, DailyRewardItem>();

        public event Action<object, string> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
