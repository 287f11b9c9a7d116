/*
 * Keeps one persistent object that holds references, assigned in the Inspector, to the in-game
 * canvas, money, stage and gem texts, settings, shop and leaderboard panels, sound controls,
 * mission cards and buy buttons. Other scripts reach these through the static Instance. Awake
 * registers the first copy as that instance and destroys any later copy, and the object is kept
 * across scene loads. The getters only return the stored references and never look them up or
 * create them, so each must be assigned in the Inspector or it reads as null.
 */
using System.Collections.Generic;
using UnityEngine;
using UPersian.Components;

public class InGameGuiManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run. It stays null before that, so any script reading Instance
    /// earlier in the load order gets null.
    /// </summary>
    private static InGameGuiManager _instance;
    
    #region public fields
    [SerializeField] private GameObject canvas;
    [SerializeField] private GameObject pit;
    [SerializeField] private GameObject moneyText;
    [SerializeField] private GameObject midBattleCoin;
    [SerializeField] private GameObject midBattleCoinObj;
    [SerializeField] private GameObject stageObject;
    [SerializeField] private GameObject stageText;
    [SerializeField] private GameObject gemText;
    [SerializeField] private GameObject purchaseButtonPanel;
    /// <summary>
    /// Mission cards are public fields, unlike the panels behind read-only getters, so other
    /// scripts can both read and reassign them.
    /// </summary>
    [SerializeField] public GameObject missionCardLogin;
    [SerializeField] public GameObject missionCardBuy10Units;
    [SerializeField] public GameObject missionCardBuy100Units;
    [SerializeField] public GameObject missionCardKill10Enemies;
    [SerializeField] public GameObject missionCardKill100Enemies;
    [SerializeField] public GameObject missionCardWatch1Ad;
    [SerializeField] public GameObject missionCardWatch10Ad;
    [SerializeField] public GameObject missionCardCompleteAll;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject shopPanel;
    [SerializeField] private GameObject confirmGoToShopPanel;
    [SerializeField] private GameObject musicSwitchButton;
    [SerializeField] private GameObject musicSlider;
    [SerializeField] private GameObject sfxSwitchButton;
    [SerializeField] private GameObject sfxSlider;
    [SerializeField] private GameObject creditsPanel;
    [SerializeField] private GameObject leaderBoardPanel;
    [SerializeField] private GameObject exitConfirmPanel;
    [SerializeField] private GameObject leaderBoardContent;
    [SerializeField] private GameObject myLeaderBoardContent;
    [SerializeField] private GameObject editNamePanel;
    [SerializeField] private GameObject namePanel;
    /// <summary>
    /// Typed as the UPersian RtlText component rather than a GameObject, so the settings name label
    /// is reached without a GetComponent call.
    /// </summary>
    [SerializeField] private RtlText nameInSettings;
    [SerializeField] private GameObject missionsPanel;
    [SerializeField] private GameObject missionsButton;
    [SerializeField] private GameObject adButton;
    [SerializeField] private GameObject votePanel;
    [SerializeField] private GameObject adSuggestPanel;
    [SerializeField] private GameObject adSuggestPanelShape;
    [SerializeField] private GameObject adSuggestPanelText;
    [SerializeField] private GameObject adsButton;
    /// <summary>
    /// Holds the buy buttons in the order set in the Inspector. Nothing here sorts or checks them.
    /// </summary>
    [SerializeField] private List<GameObject> buyButtons;
    #endregion

    #region public properties
    public static InGameGuiManager Instance => _instance;
    public GameObject Canvas => canvas;
    public GameObject Pit => pit;
    public GameObject MoneyText => moneyText;
    public GameObject MidBattleCoin => midBattleCoin;
    public GameObject MidBattleCoinObj => midBattleCoinObj;
    public GameObject StageObject => stageObject;
    public GameObject StageText => stageText;
    public GameObject GemText => gemText;
    public GameObject PurchaseButtonPanel => purchaseButtonPanel;
    public GameObject SettingsPanel => settingsPanel;
    public GameObject ShopPanel => shopPanel;
    public GameObject ConfirmGoToShopPanel => confirmGoToShopPanel;
    public GameObject MusicSwitchButton => musicSwitchButton;
    public GameObject MusicSlider => musicSlider;
    public GameObject SfxSwitchButton => sfxSwitchButton;
    public GameObject SfxSlider => sfxSlider;
    public GameObject CreditsPanel => creditsPanel;
    public GameObject LeaderBoardPanel => leaderBoardPanel;
    public GameObject ExitConfirmPanel => exitConfirmPanel;
    public GameObject LeaderBoardContent => leaderBoardContent;
    public GameObject MyLeaderBoardContent => myLeaderBoardContent;
    public GameObject EditNamePanel => editNamePanel;
    public GameObject NamePanel => namePanel;
    public RtlText NameInSettings => nameInSettings;
    public GameObject MissionsPanel => missionsPanel;
    public GameObject MissionsButton => missionsButton;
    public GameObject AdButton => adButton;
    public GameObject VotePanel => votePanel;
    public GameObject AdSuggestPanel => adSuggestPanel;
    public GameObject AdSuggestPanelShape => adSuggestPanelShape;
    public GameObject AdSuggestPanelText => adSuggestPanelText;
    public GameObject AdsButton => adsButton;
    /// <summary>
    /// Returns the stored list itself, not a copy, so adding or removing through it changes the
    /// manager's own list.
    /// </summary>
    public List<GameObject> BuyButtons => buyButtons;
    #endregion
    public bool panelActive;
    private void Awake()
    {
        // The first instance to wake claims the singleton. Any later copy destroys its own
        // GameObject, so only one manager's references are ever exposed.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        // Marks the object to persist across scene loads, so Instance keeps pointing at the same
        // manager after a scene change.
        DontDestroyOnLoad(gameObject);
    }
}
