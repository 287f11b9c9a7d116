/*
 * Builds and navigates the shop's scrolling list. Load fetches package prices once, spawns one
 * card per package in order of its order field, and calls onComplete whether the fetch succeeds or
 * fails; after a success, later calls skip the fetch. The Snap methods tween the scroll content so
 * a chosen section comes into view.
 */
using System;
using System.Linq;
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;
using Object = System.Object;

namespace UI
{
public class ShopVisualHandler : MonoBehaviourSingleton<ShopVisualHandler>
{
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform content;

    [SerializeField] private GameObject offerSectionGo;
    [SerializeField] private GameObject gemSectionGo;
    [SerializeField] private RectTransform offerSection;
    [SerializeField] private RectTransform gemSection;
    [SerializeField] private RectTransform coinSection;
    [SerializeField] private RectTransform giftCodeSection;

    [SerializeField] private Transform gemSectionPackageHolder;

    [SerializeField] private GameObject shopPackagePrefab;

    public Sprite[] shopPackageImages;
    public Sprite normalShopPackageBackground;
    public Sprite discountedShopPackageBackground;

    [SerializeField] private VerticalLayoutGroup mainVlg;

    private bool _loaded = false;


    public void Load(Action onComplete)
    {
        // After a successful load the existing cards are reused and only the gem section is shown
        // again.
        if (_loaded)
        {
            gemSectionGo.SetActive(true);
            onComplete();
            return;
        }

        offerSectionGo.SetActive(false);
        gemSectionGo.SetActive(false);

        PurchaseManager.Instance.GetPrices(packages =>
        {
            gemSectionGo.SetActive(true);
            foreach (var package in packages.OrderBy(x => x.order))
            {
                var packageCard = Instantiate(shopPackagePrefab, gemSectionPackageHolder);
                var script = packageCard.GetComponent<ShopPackageCard>();
                script.Set(package);
            }

            _loaded = true;

            Canvas.ForceUpdateCanvases();
            // Disabling and re-enabling the layout group after ForceUpdateCanvases makes it lay
            // out the new cards again.
            mainVlg.enabled = false;
            mainVlg.enabled = true;

            onComplete();
        },
        () =>
        {
            // On failure the next Load fetches again, and the gem section stays hidden.
            _loaded = false;

            Canvas.ForceUpdateCanvases();
            mainVlg.enabled = false;
            mainVlg.enabled = true;

            onComplete();
        });
    }

    private Tween _snapTween;

    public void SnapToOffers()
    {
        // Without an active offer section the content does not move.
        if (offerSectionGo.activeInHierarchy)
        {
            SnapTo(offerSection);
        }
    }

    public void SnapToGemSection()
    {
        SnapTo(gemSection);
    }

    public void SnapToCoinSection()
    {
        SnapTo(coinSection);
    }

    public void SnapToGiftCodeSection()
    {
        SnapTo(giftCodeSection);
    }

    private void SnapTo(Transform target)
    {
        // Layout is refreshed first so the positions read below are current.
        Canvas.ForceUpdateCanvases();
        // The offset between content and target in the scroll rect's local space becomes the
        // content's new anchored position, plus a fixed 50 units upward.
        var v = (Vector2) scrollRect.transform.InverseTransformPoint(content.position)
                - (Vector2) scrollRect.transform.InverseTransformPoint(target.position) + Vector2.up * 50;
        _snapTween = content.DOAnchorPos(v, 0.3f);
    }
}
}
