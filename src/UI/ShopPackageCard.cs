/*
 * Shows one gem package in the shop and runs its purchase. Set must run first: it stores the
 * package that Purchase reads and picks the discounted layout (type 1, old and new price) or the
 * normal one. Purchase hands the package's sku to PurchaseManager with a success callback that
 * adds and saves gems, syncs them to the server and logs analytics, and a failure callback that
 * shows the purchase-failed message.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using Models;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;

namespace UI
{
    public class ShopPackageCard : MonoBehaviour
    {
        [SerializeField] private Image bgImage;
        [SerializeField] private Image packageImage;
        [SerializeField] private RtlText amountText;
        
        [SerializeField] private GameObject discountIndicator;

        [SerializeField] private GameObject normalPrice;
        [SerializeField] private RtlText normalPriceText;
        [SerializeField] private GameObject discountedPrice;
        [SerializeField] private RtlText discountedPriceBeforeText;
        [SerializeField] private RtlText discountedPriceNowText;

        private ShopPackage _package;

        public void Purchase()
        {
            PurchaseManager.Instance.OnPurchaseClick(_package.sku, () =>
            {
                DataManager.Instance.Gem += _package.gem;
                DataManager.Instance.SaveGemInDevice();
                DataManager.Instance.UpdateServerGem();
                
                // The business event reports package.price under currency code IRR; the resource
                // event records the gems gained.
                GameAnalytics.NewBusinessEvent("IRR", _package.price, "GemShop", _package.name, "CafeBazaarGemShop");
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", _package.gem, "GemShop", _package.name);
            }, () =>
            {
                if (GameManager.Instance.lastErrorMessage != null)
                    Destroy(GameManager.Instance.lastErrorMessage);
                GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.PurchaseFailedText,
                    InGameGuiManager.Instance.Canvas.transform);
            });
        }

        public void Set(ShopPackage package)
        {
            _package = package;

            amountText.text = package.gem.ToString();
            // picIndex must be a valid index into shopPackageImages.
            packageImage.sprite = ShopVisualHandler.Instance.shopPackageImages[package.picIndex];

            if (package.type == 1)
            {
                bgImage.sprite = ShopVisualHandler.Instance.discountedShopPackageBackground;
                discountIndicator.SetActive(true);
                normalPrice.SetActive(false);
                discountedPrice.SetActive(true);

                // n0 formats with the current culture's group separators and no decimals, such as
                // 15000 as "15,000", followed by a Persian currency word.
                discountedPriceBeforeText.text = $"{package.price:n0}" + " تومان";
                discountedPriceNowText.text = $"{package.offPrice:n0}" + " تومان";
            }
            else
            {
                bgImage.sprite = ShopVisualHandler.Instance.normalShopPackageBackground;
                discountIndicator.SetActive(false);
                normalPrice.SetActive(true);
                discountedPrice.SetActive(false);

                normalPriceText.text = $"{package.price:n0}" + " تومان";
            }
        }
    }
}
