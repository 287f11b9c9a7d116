/*
 * Moves the main HUD panels between edit-mode and battle layouts by tweening each RectTransform's
 * anchored position to an Inspector-set position over 0.5 s. EditMode sends each panel to its show
 * position and BattleMode to its hide position, except the forfeit panel, which moves the opposite
 * way. Forfeit has no positions of its own and uses startStage's: it goes to the hide position in
 * edit mode and to the show position in battle, the spot start stage just left.
 */
using DG.Tweening;
using UnityEngine;

namespace UI
{
public class CanvasComponentsManager : MonoBehaviourSingleton<CanvasComponentsManager>
{
    [SerializeField] private RectTransform homeButtons;
    [SerializeField] private RectTransform gemAndCoin;
    [SerializeField] private RectTransform buyButtons;
    [SerializeField] private RectTransform stage;
    [SerializeField] private RectTransform midBattleCoin;
    [SerializeField] private RectTransform startStage;
    [SerializeField] private RectTransform forfeit;
    [SerializeField] private RectTransform shop;
    
    /// <summary>
    /// Each value is an anchored position that the tweens move to directly, whatever the panel's
    /// current position.
    /// </summary>
    [SerializeField] private Vector2 homeButtonsHidePos;
    [SerializeField] private Vector2 homeButtonsShowPos;
    [SerializeField] private Vector2 gemAndCoinHidePos;
    [SerializeField] private Vector2 gemAndCoinShowPos;
    [SerializeField] private Vector2 buyButtonsHidePos;
    [SerializeField] private Vector2 buyButtonsShowPos;
    [SerializeField] private Vector2 stageHidePos;
    [SerializeField] private Vector2 stageShowPos;
    [SerializeField] private Vector2 midBattleCoinHidePos;
    [SerializeField] private Vector2 midBattleCoinShowPos;
    [SerializeField] private Vector2 startStageHidePos;
    [SerializeField] private Vector2 startStageShowPos;
    [SerializeField] private Vector2 shopHidePos;
    [SerializeField] private Vector2 shopShowPos;
    
    public void EditMode()
    {
        homeButtons.DOAnchorPos(homeButtonsShowPos, 0.5f);
        gemAndCoin.DOAnchorPos(gemAndCoinShowPos, 0.5f);
        buyButtons.DOAnchorPos(buyButtonsShowPos, 0.5f);
        stage.DOAnchorPos(stageShowPos, 0.5f);
        midBattleCoin.DOAnchorPos(midBattleCoinShowPos, 0.5f);
        startStage.DOAnchorPos(startStageShowPos, 0.5f);
        forfeit.DOAnchorPos(startStageHidePos, 0.5f);
        shop.DOAnchorPos(shopShowPos, 0.5f);
    }

    public void BattleMode()
    {
        homeButtons.DOAnchorPos(homeButtonsHidePos, 0.5f);
        gemAndCoin.DOAnchorPos(gemAndCoinHidePos, 0.5f);
        buyButtons.DOAnchorPos(buyButtonsHidePos, 0.5f);
        stage.DOAnchorPos(stageHidePos, 0.5f);
        midBattleCoin.DOAnchorPos(midBattleCoinHidePos, 0.5f);
        startStage.DOAnchorPos(startStageHidePos, 0.5f);
        forfeit.DOAnchorPos(startStageShowPos, 0.5f);
        shop.DOAnchorPos(shopHidePos, 0.5f);
    }
}
}
