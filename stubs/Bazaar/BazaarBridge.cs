// Stand-in for the Cafe Bazaar in-app billing plug-in (not available here): no store is reached;
// every purchase answers unpaid unless a test has paid for the next one.
using System;
using System.Collections.Generic;

namespace BazaarPlugin
{
    /// <summary>One item of the store's inventory, as QueryInventory reports it.</summary>
    public class BazaarSkuInfo
    {
        public string ProductId { get; set; }
        public string Type { get; set; }
        public string Price { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class BazaarBridge
    {
        private static readonly BazaarBridge _instance = new BazaarBridge();

        private string _nextPurchaseToken;

        public static BazaarBridge Instance
        {
            get { return _instance; }
        }

        private BazaarBridge()
        {
        }

        /// <summary>
        /// Test hook: the next Purchase only (one shot) answers paid, with this purchase token.
        /// </summary>
        public void PayNextPurchase(string token)
        {
            _nextPurchaseToken = token;
        }

        /// <summary>
        /// Answers unpaid (onFailed), or paid (onPurchased with the token) when a test has called
        /// PayNextPurchase.
        /// </summary>
        public void Purchase(string sku, Action<string> onPurchased, Action onFailed)
        {
            if (_nextPurchaseToken != null)
            {
                var token = _nextPurchaseToken;
                _nextPurchaseToken = null;
                Console.WriteLine("[Bazaar] Purchase " + sku + ": paid (token " + token + ")");
                onPurchased?.Invoke(token);
                return;
            }

            Console.WriteLine("[Bazaar] Purchase " + sku + ": not paid");
            onFailed?.Invoke();
        }

        public void Consume(string sku)
        {
            Console.WriteLine("[Bazaar] Consume " + sku);
        }

        /// <summary>Answers one item per SKU asked, with the SKU as its id and title.</summary>
        public void QueryInventory(List<string> skus, Action<List<BazaarSkuInfo>> onSuccess, Action onFail)
        {
            var items = new List<BazaarSkuInfo>();
            if (skus != null)
            {
                foreach (var sku in skus)
                {
                    items.Add(new BazaarSkuInfo
                    {
                        ProductId = sku,
                        Type = "inapp",
                        Price = "",
                        Title = sku,
                        Description = ""
                    });
                }
            }

            Console.WriteLine("[Bazaar] QueryInventory: " + items.Count + " item(s)");
            onSuccess?.Invoke(items);
        }
    }
}
