using UnityEngine;
using Gravity.ExcelSerializer;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// One purchasable entry, linking an ID to an item reference.
    /// </summary>
    public class IAPData
    {
        public string ID;
        public ItemReferenceData Item;
    }
}
