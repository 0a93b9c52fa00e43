using System;
using Gravity.ExcelSerializer;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// A timed reward: the referenced item may be used for TermlyTime after it is claimed.
    /// </summary>
    public class TermlyRewardData
    {
        public string ItemID;
        public ItemReferenceData ItemRef;
        public TimeSpan TermlyTime;
    }
}
