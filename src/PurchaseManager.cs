/*
 * Sells in-game gem packs through one of two Android stores, chosen by the serialized market
 * setting, and checks every purchase with the game server. A single persistent instance loads the
 * shop package list from ServerManager, caches it in packages with the set flag, and for the Myket
 * market registers each active SKU and starts the billing service with this class's callbacks.
 * OnPurchaseClick stores the caller's success and failure actions in fields because Myket results
 * arrive later through those callbacks, while the CafeBazaar path gets its result inside nested
 * lambdas. PurchaseFinished credits gems by SKU after server confirmation, and GetPrices serves
 * the cached list or fetches and queries the store first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BazaarPlugin;
using GameAnalyticsSDK;
using Models;
using Myket;
using Newtonsoft.Json;
using particles.Purchase.Bazaar;
using UnityEngine;

public class PurchaseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own GameObject.
    /// </summary>
    public static PurchaseManager Instance;
    public enum PurchaseMarket
    {
        CafeBazaar,
        Myket
    }
    [SerializeField] private PurchaseMarket market;
    [Header("Myket")]
    [SerializeField] private StoreHandler _myketStoreHandler;
    /// <summary>
    /// True once a shop package fetch has succeeded; GetPrices then returns packages directly
    /// instead of asking the server again.
    /// </summary>
    public bool set = false;
    public List<ShopPackage> packages;
    public PurchaseMarket Market { get { return market; } }

    /// <summary>
    /// Filled only by the CafeBazaar branch of GetPrices, from the store's inventory query.
    /// </summary>
    private List<BazarInfo> _priceList = null;
    /// <summary>
    /// Rebuilt from the active SKUs on every successful package fetch, each entry typed as InApp;
    /// OnPurchaseClick looks products up here by id.
    /// </summary>
    private List<Product> _myketProducts = new List<Product>();
    /// <summary>
    /// These two hold the actions passed to the latest OnPurchaseClick, and the Myket callbacks
    /// below invoke them, so a purchase must start through OnPurchaseClick before those callbacks
    /// fire.
    /// </summary>
    private Action _onPurchaseFailed;
    private Action _onPurchaseSucceed;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    private System.Collections.IEnumerator Start()
    {
        // Waits two seconds before the first shop fetch, presumably so other managers such as
        // ServerManager are up.
        yield return new WaitForSeconds(2);
        ServerManager.Instance.GetShopItems((List<ShopPackage> shopPackages) =>
        {
            set = true;
            packages = shopPackages;
            Debug.Log("packages set => " + JsonConvert.SerializeObject(packages));
            // Only packages marked active take part in store setup; inactive ones stay in packages
            // but get no store product.
            List<string> consumableSkuList = (from package in shopPackages where package.isActive select package.sku).ToList();
            if (market == PurchaseMarket.Myket)
            {
                _myketProducts = new List<Product>();
                foreach (var sku in consumableSkuList)
                {
                    _myketProducts.Add(new Product { productId = sku, type = Product.ProductType.InApp });
                }
                // The billing callbacks are this class's own handlers, so setup, purchase, consume
                // and error events from the Myket handler all come back to the methods at the end
                // of this class.
                _myketStoreHandler.SetUpBillingService(OnBillingServiceSetupFinished, OnPurchasesUpdated, OnPurchasesAndDetailsUpdated, OnPurchaseFinished, OnUserCancelPurchase, OnConsumeFinished, OnError);
            }

        }, () => { set = false; });
    }

    /// <summary>
    /// Starts a purchase of sku on the configured market; onPurchaseSucceed runs only after the
    /// store and the server both accept it.
    /// </summary>
    public void OnPurchaseClick(string sku, Action onPurchaseSucceed, Action onPurchaseFailed)
    {
        _onPurchaseSucceed = onPurchaseSucceed;
        _onPurchaseFailed = onPurchaseFailed;
        if (market == PurchaseMarket.CafeBazaar)
        {
            BazaarBridge.Instance.Purchase(sku, token =>
            {
                // The store's purchase token goes to the server for checking before the item is
                // consumed.
                ServerManager.Instance.Purchase(sku, token, () =>
                {
                    SFXManager.Instance.PurchaseSuccessful();
                    // Consuming only after the server has accepted the token lets the same SKU be
                    // bought again.
                    BazaarBridge.Instance.Consume(sku);
                    onPurchaseSucceed.Invoke();
                }, () =>
                {
                    // A server rejection replaces any error message already shown, so at most one
                    // stays on screen; these server-side failures show a message without calling
                    // onPurchaseFailed.
                    if (GameManager.Instance.lastErrorMessage != null)
                        Destroy(GameManager.Instance.lastErrorMessage);
                    GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.PurchaseFailedText, InGameGuiManager.Instance.Canvas.transform);
                }, () =>
                {
                    if (GameManager.Instance.lastErrorMessage != null)
                        Destroy(GameManager.Instance.lastErrorMessage);
                    GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.ErrorOccured, InGameGuiManager.Instance.Canvas.transform);
                });
            }, onPurchaseFailed);
        }
        else if (market == PurchaseManager.PurchaseMarket.Myket)
        {
            var targetProduct = _myketProducts.Find(t => t.productId == sku);

            // The product type picks the item type string the Myket handler gets: "subs" for
            // subscriptions, "inapp" for one-time items.
            if (targetProduct.type == Product.ProductType.Subscription)
            {
                _myketStoreHandler.BuyProduct(targetProduct.productId, "subs");
            }
            else if (targetProduct.type == Product.ProductType.InApp)
            {
                _myketStoreHandler.BuyProduct(targetProduct.productId, "inapp");
            }
        }
    }

    /// <summary>
    /// Confirms purchase with the server and then grants the gems for its SKU; for example
    /// DW_GemPack3 adds 250 gems and reports a 99000 IRR business event plus a 250-gem resource
    /// event to GameAnalytics.
    /// </summary>
    public void PurchaseFinished(Purchase purchase)
    {
        ServerManager.Instance.Purchase(purchase.productId, purchase.purchaseToken, () =>
        {
            switch (purchase.productId)
            {
                case "DW_GemPack1":
                    DataManager.Instance.Gem += 60;
                    GameAnalytics.NewBusinessEvent("IRR", 29000, "ShopGem", "0060Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 60, "Gem", "Buy60Gem");
                    break;
                case "DW_GemPack2":
                    DataManager.Instance.Gem += 120;
                    GameAnalytics.NewBusinessEvent("IRR", 49000, "ShopGem", "0120Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 120, "Gem", "Buy60Gem");
                    break;
                case "DW_GemPack3":
                    DataManager.Instance.Gem += 250;
                    GameAnalytics.NewBusinessEvent("IRR", 99000, "ShopGem", "0250Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 250, "Gem", "Buy60Gem");
                    break;
                case "DW_GemPack4":
                    DataManager.Instance.Gem += 530;
                    GameAnalytics.NewBusinessEvent("IRR", 199000, "ShopGem", "0530Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 530, "Gem", "Buy60Gem");
                    break;
                case "DW_GemPack5":
                    DataManager.Instance.Gem += 1500;
                    GameAnalytics.NewBusinessEvent("IRR", 499000, "ShopGem", "1500Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 1500, "Gem", "Buy60Gem");
                    break;
                case "DW_GemPack6":
                    DataManager.Instance.Gem += 3100;
                    GameAnalytics.NewBusinessEvent("IRR", 990000, "ShopGem", "3100Gem", "CafeBazaarGemShop");
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 3100, "Gem", "Buy60Gem");
                    break;
            }
            // Saving locally before pushing to the server keeps the device copy current even if
            // the server update does not get through.
            DataManager.Instance.SaveGemInDevice();
            DataManager.Instance.UpdateServerGem();
        }, () =>
        {
            if (GameManager.Instance.lastErrorMessage != null)
                Destroy(GameManager.Instance.lastErrorMessage);
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.PurchaseFailedText, InGameGuiManager.Instance.Canvas.transform);
        }, () =>
        {
            if (GameManager.Instance.lastErrorMessage != null)
                Destroy(GameManager.Instance.lastErrorMessage);
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.ErrorOccured, InGameGuiManager.Instance.Canvas.transform);
        });
    }

    /// <summary>
    /// Gives onSuccess the shop package list, fetching it first if no earlier fetch succeeded;
    /// onSuccess receives packages, not store prices.
    /// </summary>
    public void GetPrices(Action<List<ShopPackage>> onSuccess, Action onFail)
    {
        if (set)
        {
            onSuccess(packages);
        }
        else
        {
            ServerManager.Instance.GetShopItems(shopPackages =>
            {
                set = true;
                packages = shopPackages;
                var consumableSkuList = (from package in shopPackages where package.isActive select package.sku).ToList();
                if (market == PurchaseMarket.CafeBazaar)
                {
                    _priceList = new List<BazarInfo>();
                    // onSuccess runs only once the inventory query answers; the empty failure
                    // callback means a failed query calls neither onSuccess nor onFail.
                    BazaarBridge.Instance.QueryInventory(consumableSkuList, info =>
                    {
                        _priceList = info.ConvertAll(x => new BazarInfo
                        {
                            description = x.Description,
                            price = x.Price,
                            title = x.Title,
                            type = x.Type,
                            productId = x.ProductId
                        });
                        onSuccess(packages);
                    }, () => { });
                }
                else if (market == PurchaseMarket.Myket)
                {
                    _myketProducts = new List<Product>();
                    foreach (var sku in consumableSkuList)
                    {
                        _myketProducts.Add(new Product { productId = sku, type = Product.ProductType.InApp });
                    }
                    // The details callback is wrapped so that onSuccess runs only after Myket
                    // reports product details.
                    _myketStoreHandler.SetUpBillingService(OnBillingServiceSetupFinished, OnPurchasesUpdated, (List<Purchase> purchases, List<ProductDetail> products) =>
                    {
                        OnPurchasesAndDetailsUpdated(purchases, products);
                        onSuccess(packages);
                    }, OnPurchaseFinished, OnUserCancelPurchase, OnConsumeFinished, OnError);
                }
            }, () =>
            {
                set = false;
                onFail();
                if (GameManager.Instance.lastErrorMessage != null)
                    Destroy(GameManager.Instance.lastErrorMessage);
                GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.ErrorOccured, InGameGuiManager.Instance.Canvas.transform);
            });
        }
    }

    /// <summary>
    /// Asks the Myket handler to refresh owned purchases; the result arrives through
    /// OnPurchasesUpdated.
    /// </summary>
    public void Recovery()
    {
        _myketStoreHandler.UpdatePurchases();
    }

    public void OnBillingServiceSetupFinished()
    {
        print("MYKET OnBillingServiceSetupFinished ");
    }
    public void OnPurchasesUpdated(List<Purchase> purchases)
    {
        print("MYKET OnPurchasesUpdated ");
    }
    public void OnPurchasesAndDetailsUpdated(List<Purchase> purchases, List<ProductDetail> products)
    {
        print("MYKET OnPurchasesAndDetailsUpdated ");
    }
    public void OnUserCancelPurchase(string errorMessage)
    {
        _onPurchaseFailed();
    }
    /// <summary>
    /// A finished Myket purchase is consumed at once; the success action runs only when
    /// OnConsumeFinished reports the consume.
    /// </summary>
    public void OnPurchaseFinished(Purchase purchase)
    {
        _myketStoreHandler.ConsumePurchase(purchase.productId, purchase.purchaseToken);
    }
    public void OnConsumeFinished(string productId, string purchaseToken)
    {
        _onPurchaseSucceed();
    }
    /// <summary>
    /// Any Myket error is reported to the caller as a failed purchase; errorCode and errorMessage
    /// are not passed on.
    /// </summary>
    public void OnError(int errorCode, string errorMessage)
    {
        _onPurchaseFailed();
    }
}
