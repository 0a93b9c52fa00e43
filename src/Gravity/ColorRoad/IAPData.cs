/*
 * Plain data records for in-app purchases: ProductData carries a product's store identifiers,
 * default price, note and a ProductDataRef that names an item by category and ID, while IAPData
 * pairs an ID with an ItemReferenceData.
 */
using UnityEngine;
using Gravity.ExcelSerializer;

namespace Gravity.ColorRoad
{
    public class IAPData
    {
        public string ID;
        public ItemReferenceData Item;
    }

    public class ProductDataRef
    {
        public Category category;
        public string itemID;

        public enum Category
        {
            RemoveAd,
        }
    }

    public class ProductData
    {
        public string productID;
        public string productName;
        public string appleAppStoreID;
        public string googlePlayID;

        [DisplayName("物品引用")]
        public ProductDataRef itemRef;

        [DisplayName("商品备注")]
        public string comment;

        [DisplayName("默认价格")]
        public decimal defaultPrice;

        public int VIGamePayCode = 0;
    }
}
