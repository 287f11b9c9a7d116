/*
 * Drives one unit-purchase card in a row of leveled cards. A card is locked, locked with a plus
 * (buyable with gems), or unlocked. Buy sends a tap either to the gem-purchase panel or to a coin
 * purchase of one unit of the side that BuyButtonsSwitchManager has selected, archers or shields.
 * Holding the press on an unlocked card instead fills every free tile through HoldToFillManager.
 * _priceState chooses between the normal and discounted coin price for both paths, and _filled,
 * set when a hold completes and cleared on the next press, makes ProceedBuyUnit do nothing for
 * that same press.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;
using Random = System.Random;

namespace UI
{
public class BuyButtonCard : MonoBehaviour
{
    /// <summary>
    /// Card level, starting at 1; sprite lists and BuyButtonsManager's buttons are indexed by level
    /// - 1.
    /// </summary>
    [SerializeField] private int level;
    [SerializeField] private Image image;
    [SerializeField] private GameObject lockObj;
    [SerializeField] private GameObject plus;
    [SerializeField] private GameObject coin;
    [SerializeField] private RtlText price;

    public bool Locked => _locked;

    private bool _locked;
    /// <summary>
    /// True only while the plus is shown; it decides whether a locked card opens the gem panel or
    /// shows the buy-previous-cards message.
    /// </summary>
    private bool _plusActive;

    [SerializeField] int _priceValue;
    [SerializeField] int _priceValueDiscounted;
    /// <summary>
    /// Gem price that the purchase panel shows and that BuyButtonsManager.BuyButton charges.
    /// </summary>
    [SerializeField] int _priceInHardCurrency;

    public enum PriceState
    {
        Normal,
        Discounted
    }

    PriceState _priceState;

    private void Start()
    {
        // Only the level-1 card starts unlocked; every other card starts locked until a saved
        // purchase or a gem purchase unlocks it.
        _locked = level != 1;
        _priceState = PriceState.Normal;

        if (level == 1) UnlockInternal();
        else Lock();
    }

    public void SetPrice(PriceState priceState)
    {
        // Only the label changes here; ProceedBuyUnit and OnMouseDrag read _priceState to pick the
        // amount actually charged.
        price.text = priceState == PriceState.Normal ? _priceValue.ToString() : _priceValueDiscounted.ToString();
        _priceState = priceState;
    }

    public void Buy()
    {
        if (_locked)
        {
            // Tutorial flags can block the gem path and the coin path separately.
            if (TutorialManager.Instance.LockUnitCardPurchase) return;
            
            ProceedBuyButton();
        }
        else
        {
            if(TutorialManager.Instance.LockUnitPurchase) return;
            
            ProceedBuyUnit();
        }
    }

    void ProceedBuyButton()
    {
        // With the plus shown, the shared purchase panel gets the gem price and a UserItem named
        // "BuyButton" or "BuyButtonShield" with this level; BuyButtonsManager.BuyButton reads both
        // back when the purchase is confirmed.
        if (_plusActive)
        {
            InGameGuiManager.Instance.PurchaseButtonPanel.SetActive(true);
            ButtonManager.Instance.ActivePanelValue = ButtonManager.ActivePanel.PurchaseButtonPanel;
            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().PriceText
                .GetComponent<RtlText>().text = _priceInHardCurrency.ToString();

            var side = BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Shields
                ? "Shield"
                : "";
            UserItem userItem = new UserItem
            {
                level = level,
                name = "BuyButton" + side
            };

            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item = userItem;
            InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Price =
                _priceInHardCurrency;
            InGameGuiManager.Instance.panelActive = true;
        }
        else
        {
            // The previous error message is destroyed first, so only the newest one stays on
            // screen.
            if (GameManager.Instance.lastErrorMessage != null)
                Destroy(GameManager.Instance.lastErrorMessage);
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.BuyPreviousCardsText,
                InGameGuiManager.Instance.Canvas.transform);
        }
    }

    private bool _filled;

    void ProceedBuyUnit()
    {
        // Skips a purchase for the press whose hold already filled tiles.
        if (_filled) return;

        // Coins are checked against the active price but deducted only when AddUnit returns true,
        // so a failed placement costs nothing. Example: discounted price 40 with 50 coins passes,
        // and a successful AddUnit leaves 10.
        if (DataManager.Instance.Coin >= (_priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted))
        {
            if (BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Archers)
            {
                if (GameManager.Instance.AddUnit(GameConstants.UnitTypes.Archer, level))
                {
                    MissionManager.Instance.BoughtUnit();

                    DataManager.Instance.Coin -=
                        _priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted;
                    
        
                    // For level 3 this logs "AddLvl3Unit"; the shield branch logs
                    // "AddLvl3UnitShield".
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Coin", _priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted, "Unit", "AddLvl" + level + "Unit");
                }
            }
            else if (BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Shields)
            {
                if (GameManager.Instance.AddUnit(GameConstants.UnitTypes.Shield, level))
                {
                    MissionManager.Instance.BoughtUnit();

                    DataManager.Instance.Coin -=
                        _priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted;
                    
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Coin", _priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted, "Unit", "AddLvl" + level + "UnitShield");
                }
            }
        }
        else
        {
            if (GameManager.Instance.lastErrorMessage != null)
                Destroy(GameManager.Instance.lastErrorMessage);
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoMoneyText,
                InGameGuiManager.Instance.Canvas.transform);
        }
    }

    public void SetSprite(Sprite s) => image.sprite = s;
    /// <summary>
    /// Locked cards show their sprite tinted black, unlocked ones white.
    /// </summary>
    private void LockSprite() => image.color = Color.black;
    private void UnlockSprite() => image.color = Color.white;

    public void Lock()
    {
        // An unlock fade still running would turn the locked card white again.
        image.DOKill();
        LockSprite();
        coin.SetActive(false);
        lockObj.SetActive(true);
        plus.SetActive(false);
        _plusActive = false;
        _locked = true;
    }

    public void UnlockInternal()
    {
        UnlockSprite();
        coin.SetActive(true);
        _locked = false;
        _plusActive = false;

        // The level-1 card leaves its lock and plus objects as they are; other levels hide both.
        if (level != 1)
        {
            plus.SetActive(false);
            lockObj.SetActive(false);
        }

        // Reapplies the current price state so the label is right after unlocking.
        SetPrice(_priceState);
    }

    /// <summary>
    /// Runs after a gem purchase: unlike UnlockInternal it spawns a particle on the card and fades
    /// the black tint to white over one second instead of switching at once.
    /// </summary>
    public void UnlockExternal()
    {
        var r = GetComponent<RectTransform>();
        Instantiate(GameConstants.Instance.BuyButtonParticle, r);
        image.DOColor(Color.white, 1f);
        coin.SetActive(true);
        _locked = false;
        _plusActive = false;
        plus.SetActive(false);
        lockObj.SetActive(false);

        SetPrice(_priceState);
    }

    /// <summary>
    /// _locked is left unchanged, so the card stays locked and Buy still routes to
    /// ProceedBuyButton.
    /// </summary>
    public void ShowPlus()
    {
        lockObj.SetActive(false);
        plus.SetActive(true);
        _plusActive = true;
        coin.SetActive(false);
    }

    public void SwitchState(BuyButtonsSwitchManager.SwitchStates state)
    {
        // Both sprite lists are indexed by level - 1, so each needs at least as many sprites as
        // the highest card level.
        SetSprite(state == BuyButtonsSwitchManager.SwitchStates.Archers
            ? BuyButtonCardAssets.Instance.archerSprites[level - 1]
            : BuyButtonCardAssets.Instance.shieldSprites[level - 1]);


        // Resets the card to its defaults for the new side: level 1 unlocked, level 2 with the
        // plus; BuyButtonsManager.InitCards then reapplies saved unlocks.
        if (level != 1) Lock();
        else UnlockInternal();
        
        if (level == 2) ShowPlus();
    }

    
    
    
    /// <summary>
    /// False from the moment a hold completes until release, so one press fills at most once.
    /// </summary>
    private bool _available = true;
    private float _holdingTime;
    
    public void OnMouseDown()
    {
        // A new press restarts the hold timer and clears _filled.
        _holdingTime = 0;
        _filled = false;
    }

    public void OnMouseUp()
    {
        _available = true;
        // Releasing mutes the hold sound and ends the tile particles.
        HoldToFillManager.Instance.Released();
    }

    public void OnMouseDrag()
    {
        if (_locked) return;

        if (TutorialManager.Instance.LockUnitFillPurchase) return;
        
        // Highlights are spawned on the first drag frame of a hold, while the timer is still zero.
        if (_holdingTime <= 0f) HoldToFillManager.Instance.InstantiateHighlights();
        if (_available)
        {
            // Example: with totalHoldTimeToFill at 2 and 60 frames per second, about 120 frames of
            // dragging pass before SetHoldingTime returns true and Fill runs.
            _holdingTime += Time.deltaTime;
            _available = !HoldToFillManager.Instance.SetHoldingTime(_holdingTime);
            if (!_available)
            {
                HoldToFillManager.Instance.Fill(level,
                    BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Archers
                        ? GameConstants.UnitTypes.Archer
                        : GameConstants.UnitTypes.Shield,
                    _priceState == PriceState.Normal ? _priceValue : _priceValueDiscounted
                );
                _filled = true;
            }
        }
        


        // While a panel is open the timer is zeroed every frame, so the hold never reaches the
        // fill time and the highlights are spawned again on the next frame.
        if (InGameGuiManager.Instance.panelActive)
        {
            _holdingTime = 0f;
            HoldToFillManager.Instance.Released();
        }
    }
}
}
