/*
 * Owns the row of purchase cards for the current side and applies gem-bought unlocks to it, with
 * cards indexed by level - 1. InitCards restores unlocks saved as "BuyButton" user items, matching
 * a "Shield" suffix against the current side. BuyButton completes a purchase that
 * BuyButtonCard.ProceedBuyButton set up in the shared panel. Each unlock passes the plus to the
 * next card, and the discount methods switch every card's price at once.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;

namespace UI
{
public class BuyButtonsManager : MonoBehaviourSingleton<BuyButtonsManager>
{
    [SerializeField] private List<BuyButtonCard> buttons;
    [SerializeField] private ScrollRect _scrollRect;
    public GameObject particle;

    public ScrollRect ScrollRect => _scrollRect;

    public List<BuyButtonCard> Buttons => buttons;

    void UnlockCard(UserItem userItem)
    {
        buttons[userItem.level - 1].UnlockInternal();

        HandleCardUnlock(userItem.level);
    }

    public void InitCards()
    {
        // The level-2 card shows the plus before any saved unlocks are applied.
        buttons[1].ShowPlus();
        
        var items = DataManager.Instance.UserItems.FindAll(x => x.name.Contains("BuyButton"));
        foreach (var userItem in items)
        {
            if (userItem.name.Contains("Shield"))
            {
                if (BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Shields)
                    UnlockCard(userItem);
            }
            else
            {
                if (BuyButtonsSwitchManager.Instance.CurrentState == BuyButtonsSwitchManager.SwitchStates.Archers)
                    UnlockCard(userItem);
            }
        }
    }

    /// <summary>
    /// Gives the plus to the card one level higher: unlocking level 3 sets buttons[3], the level-4
    /// card. The last card has no successor, so nothing happens.
    /// </summary>
    private void HandleCardUnlock(int level)
    {
        if (level != buttons.Count)
        {
            buttons[level].ShowPlus();
        }
    }

    public void BuyButton()
    {
        var vis = InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>();

        // The item is saved and the card unlocked before gems are deducted; the gem total is then
        // saved locally, and items and gems are sent to the server.
        DataManager.Instance.UserItems.Add(vis.Item);
        DataManager.Instance.SaveItemsInDevice();

        buttons[vis.Item.level - 1].UnlockExternal();
        HandleCardUnlock(vis.Item.level);

        DataManager.Instance.Gem -= vis.Price;
        
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gem", vis.Price, "Unit", "Lvl" + vis.Item.level + vis.Item.name);
        
        DataManager.Instance.SaveGemInDevice();
        DataManager.Instance.UpdateServerItems();
        DataManager.Instance.UpdateServerGem();
    }

    public void ActiveDiscount()
    {
        foreach (var b in buttons)
        {
            b.SetPrice(BuyButtonCard.PriceState.Discounted);
        }
    }
    
    public void DeactiveDiscount()
    {
        foreach (var b in buttons)
        {
            b.SetPrice(BuyButtonCard.PriceState.Normal);
        }
    }
}
}
