// Stand-in for the Myket in-app billing plug-in (not available here): no store is reached; every
// purchase answers cancelled unless a test has paid for the next one.
using System;
using System.Collections.Generic;

namespace Myket
{
    public class Product
    {
        public enum ProductType
        {
            InApp,
            Subscription
        }

        public string productId;
        public ProductType type;
    }

    public class Purchase
    {
        public string productId;
        public string purchaseToken;
    }

    public class ProductDetail
    {
        public string productId;
        public string price;
        public string title;
    }

    /// <summary>
    /// The billing component the scene holds. Callbacks are kept from SetUpBillingService; until
    /// then, calls that would answer through a callback do nothing.
    /// </summary>
    public class StoreHandler : UnityEngine.MonoBehaviour
    {
        private Action _onSetupFinished;
        private Action<List<Purchase>> _onPurchasesUpdated;
        private Action<List<Purchase>, List<ProductDetail>> _onPurchasesAndDetailsUpdated;
        private Action<Purchase> _onPurchaseFinished;
        private Action<string> _onUserCancelPurchase;
        private Action<string, string> _onConsumeFinished;

        private readonly List<Purchase> _unconsumedPurchases = new List<Purchase>();
        private string _nextPurchaseToken;

        /// <summary>
        /// Test hook: the next BuyProduct only (one shot) answers paid, with this purchase token.
        /// </summary>
        public void PayNextPurchase(string token)
        {
            _nextPurchaseToken = token;
        }

        public void SetUpBillingService(Action onSetupFinished,
            Action<List<Purchase>> onPurchasesUpdated,
            Action<List<Purchase>, List<ProductDetail>> onPurchasesAndDetailsUpdated,
            Action<Purchase> onPurchaseFinished,
            Action<string> onUserCancelPurchase,
            Action<string, string> onConsumeFinished,
            Action<int, string> onError)
        {
            _onSetupFinished = onSetupFinished;
            _onPurchasesUpdated = onPurchasesUpdated;
            _onPurchasesAndDetailsUpdated = onPurchasesAndDetailsUpdated;
            _onPurchaseFinished = onPurchaseFinished;
            _onUserCancelPurchase = onUserCancelPurchase;
            _onConsumeFinished = onConsumeFinished;

            Console.WriteLine("[Myket] SetUpBillingService: " + _unconsumedPurchases.Count + " unconsumed purchase(s)");
            _onSetupFinished?.Invoke();
            _onPurchasesAndDetailsUpdated?.Invoke(new List<Purchase>(_unconsumedPurchases), new List<ProductDetail>());
        }

        /// <summary>
        /// Answers cancelled (onUserCancelPurchase), or paid when a test has called
        /// PayNextPurchase: the purchase is kept as unconsumed and passed to onPurchaseFinished.
        /// </summary>
        public void BuyProduct(string productId, string type)
        {
            if (_nextPurchaseToken != null)
            {
                var purchase = new Purchase { productId = productId, purchaseToken = _nextPurchaseToken };
                _nextPurchaseToken = null;
                _unconsumedPurchases.Add(purchase);
                Console.WriteLine("[Myket] BuyProduct " + productId + " (" + type + "): paid (token " + purchase.purchaseToken + ")");
                _onPurchaseFinished?.Invoke(purchase);
                return;
            }

            Console.WriteLine("[Myket] BuyProduct " + productId + " (" + type + "): not paid");
            _onUserCancelPurchase?.Invoke("User cancelled the purchase");
        }

        /// <summary>Consumes the purchase and answers onConsumeFinished.</summary>
        public void ConsumePurchase(string productId, string token)
        {
            _unconsumedPurchases.RemoveAll(p => p.productId == productId && p.purchaseToken == token);
            Console.WriteLine("[Myket] ConsumePurchase " + productId + " (token " + token + ")");
            _onConsumeFinished?.Invoke(productId, token);
        }

        public void UpdatePurchases()
        {
            Console.WriteLine("[Myket] UpdatePurchases: " + _unconsumedPurchases.Count + " unconsumed purchase(s)");
            _onPurchasesUpdated?.Invoke(new List<Purchase>(_unconsumedPurchases));
        }
    }
}
