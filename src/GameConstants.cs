/*
 * Holds shared tuning values, layer masks and prefab references for the rest of the game, reached
 * through the static GameConstants.Instance. The Players and Enemies classes pair a type enum with
 * a prefab list, so the inspector can group prefabs by unit or enemy type. Awake keeps the first
 * instance and removes later ones, and the survivor persists across scene loads. Instance stays
 * null until that Awake has run, so other scripts must not use it earlier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// One inspector entry grouping the prefabs that belong to a single unit type.
/// </summary>
[Serializable]
public class Players
{
    [SerializeField] 
    private GameConstants.UnitTypes unitsType;

    [SerializeField] 
    private List<GameObject> units;


    public GameConstants.UnitTypes UnitsType => unitsType;



    public List<GameObject> Units => units;
}


/// <summary>
/// One inspector entry grouping the prefabs that belong to a single enemy type.
/// </summary>
[Serializable]
public class Enemies
{
    [SerializeField] 
    private GameConstants.EnemyTypes enemiesType;

    [SerializeField] 
    private List<GameObject> units;

    public GameConstants.EnemyTypes EnemiesType => enemiesType;



    public List<GameObject> Units => units;
}
public class GameConstants : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; every GameConstants.Instance call elsewhere depends on it.
    /// </summary>
    public static GameConstants Instance;

    public float swapSpeed = 20;
    /// <summary>
    /// EnemyBase uses playerLayer as the filter for its attack-range overlap box.
    /// </summary>
    public LayerMask playerLayer;
    public LayerMask trapSpikesLayer;
    public LayerMask enemyLayer;
    public LayerMask pitLayer;

    [Header("Prefabs")] 
    [SerializeField] 
    private GameObject softCurrencyPrefab;

    [SerializeField] 
    private GameObject hardCurrencyPrefab;

    [SerializeField]
    private List<Players> players;

    [SerializeField]
    private List<Enemies> enemies;

    [SerializeField] 
    private GameObject spawnParticles;

    [SerializeField] 
    private GameObject mergeParticles;
  
    [SerializeField] 
    private GameObject enemySpawnParticle;

    [SerializeField]
    private GameObject pitParticle;
    
    [SerializeField]
    private GameObject shieldDieParticle;
 
    [SerializeField]
    private GameObject enemyBloodParticle;
    

    public GameObject holdTileHighlightParticle;
    public GameObject holdTileSparkParticle;
    [SerializeField]
    private GameObject tileParticle;

    [SerializeField]
    private GameObject tileOutlineHighlight;

    
    [SerializeField]
    private GameObject stageCompleteText;
  
    [SerializeField]
    private GameObject stageFailedText;
 
    [SerializeField]
    private GameObject noSpaceText;
 
    [SerializeField]
    private GameObject noMoneyText;
 
    [SerializeField]
    private GameObject noGemText;
 
    [SerializeField]
    private GameObject buyPreviousCardsText;

    
    /// <summary>
    /// Because it is serialized, values saved in the scene replace this 25-entry default list.
    /// </summary>
    [SerializeField]
    private List<int> enemyLevelsString = new List<int>
    {
        3,5,8,12,17,
        10,10,10,10,10,
        5,5,5,5,5,
        2,2,2,2,2,
        1,1,1,1,1,
    };
    
    /// <summary>
    /// Not serialized, so only code can change it. Its values never decrease from one entry to the
    /// next.
    /// </summary>
    private readonly List<long> _enemyLevelsList = new List<long>()
    {
        0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 17, 18, 19, 20, 22, 24, 26, 28, 31, 34, 37, 40, 43, 47, 52, 56, 61, 67, 73, 79, 87, 94, 103, 112, 122, 133, 145, 158, 172, 188, 205, 223, 243, 265, 289, 315, 344, 375, 408, 445, 485, 529, 576, 628, 685, 746, 814, 887, 967, 1054, 1148, 1252, 1364, 1487, 1621, 1767, 1926, 2099, 2288, 2494, 2719, 2963
    };
    
    public GameObject BuyButtonParticle;
    public GameObject BuyTileParticle;
    public GameObject SwitchButtonsParticle;
    public GameObject ErrorOccured;
    public GameObject UsedCode;
    public GameObject WrongCode;
    
    [SerializeField]
    private GameObject purchaseFailedText;
    
    [SerializeField]
    private GameObject noInternetError;

    
    [SerializeField] 
    private GameObject leaderBoardCard;

    [SerializeField] 
    private Sprite myCardLeaderBoardCardSprite;

    
    [SerializeField] 
    private GameObject leaderboardTopRanksCard;
    
    [SerializeField] 
    private GameObject leaderBoardNearMeRanksCard;


    /// <summary>
    /// EnemyBase picks one of these by its reward value when it dies.
    /// </summary>
    [SerializeField]
    private GameObject coin1;

    [SerializeField]
    private GameObject coin2;
    [SerializeField]
    private GameObject coin5;
    [SerializeField]
    private GameObject coin10;
    [SerializeField]
    private GameObject coin20;
    [SerializeField]
    private GameObject coin50;
    [SerializeField]
    private GameObject coin100;
    [SerializeField]
    private GameObject coin200;
    [SerializeField]
    private GameObject coin500;
    [SerializeField]
    private GameObject coin1000;
    [SerializeField]
    private GameObject coin20000;


    public GameObject ShieldDieParticle => shieldDieParticle;

    public GameObject BuyPreviousCardsText => buyPreviousCardsText;

    /// <summary>
    /// Both getters return the stored list itself, so callers that change it change the shared
    /// data.
    /// </summary>
    public List<long> EnemyLevelsList => _enemyLevelsList;
    public List<int> EnemyLevelsString => enemyLevelsString;

    public GameObject SoftCurrencyPrefab => softCurrencyPrefab;

    public GameObject HardCurrencyPrefab => hardCurrencyPrefab;

    public List<Players> Players => players;
    public List<Enemies> Enemies => enemies;

    public GameObject SpawnParticles => spawnParticles;

    public GameObject MergeParticles => mergeParticles;
    public GameObject EnemySpawnParticle => enemySpawnParticle;

    public GameObject PitParticle => pitParticle;

    public GameObject EnemyBloodParticle => enemyBloodParticle;

    public GameObject TileParticle => tileParticle;

    public GameObject TileOutlineHighlight => tileOutlineHighlight;

    public GameObject StageCompleteText => stageCompleteText;

    public GameObject StageFailedText => stageFailedText;

    public GameObject NoSpaceText => noSpaceText;

    public GameObject NoMoneyText => noMoneyText;
    public GameObject NoGemText => noGemText;

    public GameObject PurchaseFailedText => purchaseFailedText;

    public GameObject NoInternetError => noInternetError;

    public GameObject LeaderBoardCard => leaderBoardCard;

    public Sprite MyCardLeaderBoardCardSprite => myCardLeaderBoardCardSprite;

    public GameObject LeaderboardTopRanksCard => leaderboardTopRanksCard;

    public GameObject LeaderBoardNearMeRanksCard => leaderBoardNearMeRanksCard;
    

    public GameObject Coin1 => coin1;

    public GameObject Coin2 => coin2;

    public GameObject Coin5 => coin5;

    public GameObject Coin10 => coin10;

    public GameObject Coin20 => coin20;

    public GameObject Coin50 => coin50;

    public GameObject Coin100 => coin100;

    public GameObject Coin200 => coin200;

    public GameObject Coin500 => coin500;

    public GameObject Coin1000 => coin1000;

    public GameObject Coin20000 => coin20000;

    public enum EnemyTypes
    {
        SwordsMan,
        WhippingMan,
    }

    public enum UnitTypes
    {
        Archer,
        Shield,
        Sleepy,
        GroundSpike,
    }

    [SerializeField]
    private GameObject uiCoin;
    
    [SerializeField]
    private GameObject gem;

    [SerializeField]
    private GameObject coinPlace;
    [SerializeField]
    private GameObject gemPlace;

    /// <summary>
    /// Both default to on and have plain setters; nothing here saves them between sessions.
    /// </summary>
    [Header("Game Settings")] 
    [SerializeField]
    private bool music = true; 
    [SerializeField]
    private bool sfx = true;

    public GameObject UiCoin => uiCoin;

    public GameObject Gem => gem;

    public GameObject CoinPlace => coinPlace;

    public GameObject GemPlace => gemPlace;

    public bool Music
    {
        get => music;
        set => music = value;
    }

    public bool Sfx
    {
        get => sfx;
        set => sfx = value;
    }


    /// <summary>
    /// A second GameConstants, for example from a reloaded scene, destroys its own object and
    /// leaves Instance pointing at the first.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // This runs in both branches; on a duplicate, the Destroy requested above still removes
        // the object at the end of the frame.
        DontDestroyOnLoad(gameObject);
    }
}
