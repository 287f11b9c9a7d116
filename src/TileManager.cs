/*
 * Controls one placement tile: whether it is locked, which unit sits on it, and its highlight
 * effect. Tapping a locked tile opens the shared purchase panel with this tile's price and an item
 * naming it by its index in GameManager.Tiles; BuyDone plays a particle and unlocks the tile 0.05
 * seconds later.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TileManager : MonoBehaviour
{
    [HideInInspector]
    public int lineNumber;

    private bool _empty = true;
    private GameObject _unitOnIt;
    private bool _lock = false;
    [SerializeField] private int price = 10;
    [SerializeField] private float verticalShift = 1.5f;

    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Sprite lockedSprite;

    private GameObject outline;
    private GameObject particle;
    public GameObject UnitOnIt { get { return _unitOnIt; } set { _unitOnIt = value; } }
    public bool Empty { get { return _empty; } set { _empty = value; } }

    /// <summary>
    /// Only logs the child count for tiles at index 10 or higher.
    /// </summary>
    void Start()
    {
        if (GameManager.Instance.Tiles.IndexOf(gameObject) >= 10)
        {
            print(name + "has " + transform.childCount);
        }
    }

    private void OnMouseUpAsButton()
    {
        // A tap opens the panel only in edit mode, with no coins left on the field and no other
        // panel open; during the tutorial it also needs tile purchases unlocked and the tutorial's
        // permission for this tile index.
        if (_lock && GameManager.Instance.gameState == GameManager.GameStatus.InEditMode && GameManager.Instance.Coins.Count == 0 && !InGameGuiManager.Instance.panelActive)
        {
            if (Tutorial.TutorialManager.Instance.TutorialActive)
            {
                if (Tutorial.TutorialManager.Instance.LockTilePurchase)
                    return;

                if (!Tutorial.TutorialManager.Instance.PermissionToBuyTile(GameManager.Instance.Tiles.IndexOf(gameObject)))
                    return;
            }

            InGameGuiManager.Instance.PurchaseButtonPanel.SetActive(true);
            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().PriceText.GetComponent<UPersian.Components.RtlText>().text = price.ToString();

            // The tile is identified to the purchase flow by its index, e.g. the fourth tile in
            // GameManager.Tiles gives level 3, so the order of that list must stay stable.
            var item = new UserItem() { level = GameManager.Instance.Tiles.IndexOf(gameObject), name = "Tile" };

            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item = item;
            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Price = price;


            InGameGuiManager.Instance.panelActive = true;
        }
    }




    public void Lock()
    {
        _lock = true;
        GetComponent<SpriteRenderer>().sprite = lockedSprite;
    }

    public void BuyDone()
    {


        Instantiate(GameConstants.Instance.BuyTileParticle, transform.position + Vector3.back, Quaternion.identity);
        StartCoroutine("UnlockTimed");

    }

    public void Unlock()
    {
        _lock = false;
        GetComponent<SpriteRenderer>().sprite = normalSprite;
    }


    private IEnumerator UnlockTimed()
    {
        yield return new WaitForSeconds(0.05f);

        _lock = false;
        GetComponent<SpriteRenderer>().sprite = normalSprite;

    }


    public bool IsLock() { return _lock; }

    public void Highlight()
    {
        outline = Instantiate(GameConstants.Instance.TileOutlineHighlight);
        outline.transform.position = transform.position + Vector3.up * verticalShift;
    }

    /// <summary>
    /// Turns off looping on the outline's particle system and on its first child's, so both end
    /// after their current cycle; Highlight must have run first so outline is set.
    /// </summary>
    public void UnHighlight()
    {
        var outlineMain = outline.GetComponent<ParticleSystem>().main;
        outlineMain.loop = false;
        var particleMain = outline.transform.GetChild(0).gameObject.GetComponent<ParticleSystem>().main;
        particleMain.loop = false;
    }
}
