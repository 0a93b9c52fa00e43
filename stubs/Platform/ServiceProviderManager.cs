// Stand-in for the in-app-purchase service of the mobile build (store products and purchases).
// It answers unpaid: Purchase raises PurchaseFailed unless a test sets Paid.
using System;
using System.Collections.Generic;
using Gravity.ColorRoad;
using UnityEngine;

namespace Gravity.Platform
{
    public class ServiceProviderManager
    {
        public class ProductCatalog
        {
            private readonly Dictionary<string, ProductData> products = new Dictionary<string, ProductData>();

            public void AddProductData(ProductData data)
            {
                products[data.productID] = data;
            }
        }

        private class Nested
        {
            internal static readonly ServiceProviderManager instance = new ServiceProviderManager();
        }

        public static ServiceProviderManager Instance
        {
            get { return Nested.instance; }
        }

        public readonly ProductCatalog Products = new ProductCatalog();
        public bool Paid;

        public event Action<PurchaseArgs> PurchaseSucceeded;
        public event Action<PurchaseArgs, string> PurchaseFailed;
        public event Action<PurchaseArgs> RestoreProductItem;

        public void Init()
        {
            Debug.Log("Purchase service stand-in ready");
        }

        public void Purchase(PurchaseArgs args)
        {
            Debug.Log("Purchase " + args.productID + (Paid ? " -> paid" : " -> not paid"));
            if (Paid)
            {
                if (PurchaseSucceeded != null)
                    PurchaseSucceeded(args);
            }
            else if (PurchaseFailed != null)
            {
                PurchaseFailed(args, "Not paid");
            }
        }
    }
}
