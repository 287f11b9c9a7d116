/*
 * Holds the player's profile (name, coin, gem, stage, units, items, tutorial step, music volume,
 * last login) in one object that survives scene loads, saves it on the device and keeps it in step
 * with a server through ServerManager. On start it loads device values, moving plain PlayerPrefs
 * keys into the SaveItem format once, then logs in and either pushes local data up or takes the
 * server's data when the server's score is higher. LoadGame opens the next scene once
 * _dataLoadDone is set, by the login reply, the offline path or a ten-second timer. Dirty flags
 * set by the coin, gem and stage setters are sent every minute and on quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Newtonsoft.Json;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;


/// <summary>
/// Singleton MonoBehaviour; other code reaches it through Instance.
/// </summary>
public class DataManager : MonoBehaviour
{
    private static DataManager _instance;
    /// <summary>
    /// Dirty flags for the five server-synced values; true means the local value changed since the
    /// last confirmed send. ScheduledUpdate and UpdateServerOnQuit map loop indexes 0 to 4 onto
    /// exactly these five key names.
    /// </summary>
    private readonly Dictionary<string, bool> _updateList = new(5);

    #region Variable Belongs To DataManager Object

    private string _userName;

    private int _coin;

    //Gem is irreplaceable and very valuable (only can by by money)  
    private int _gem;

    private int _stage;

    private List<UnitInfoHolder> _units;

    private List<UserItem> _userItems;

    private int _tutorialStage;

    private float _musicValue;

    private DateTime _lastLogin;

    #endregion

    /// <summary>
    /// Set once the device load and server exchange are settled, or by the WaitTime timeout.
    /// LoadGame waits on it, and the login callbacks check it so that a late reply is ignored.
    /// </summary>
    private bool _dataLoadDone;
    private bool _gameSceneLoaded;
    /// <summary>
    /// _upgraded caches whether device storage already uses the SaveItem format; _upgradeLoaded
    /// tells IsNewVersionCodec that the cache is filled.
    /// </summary>
    private bool _upgraded;
    private bool _upgradeLoaded;


    public static DataManager Instance
    {
        get
        {
            // When nothing has registered yet, finds the scene object named "DataManager" and
            // caches its component.
            if (_instance == null) _instance = GameObject.Find("DataManager").GetComponent<DataManager>();

            // ReSharper disable once PossibleNullReferenceException
            return _instance;
        }
    }

    public void SetTutorialCoinAndGem()
    {
        // Sets the fields directly to the same 50 coin and 120 gem the loaders use as defaults;
        // unlike the Coin and Gem setters, this neither saves to the device nor marks the server
        // flags.
        _coin = 50;
        _gem = 120;
    }

    /// <summary>
    /// Registers the instance and seeds all five flags as clean; Dictionary.Add throws on a
    /// duplicate key, so each key is added once.
    /// </summary>
    private DataManager()
    {
        _instance = this;
        _updateList.Add("coin", false);
        _updateList.Add("gem", false);
        _updateList.Add("stage", false);
        _updateList.Add("units", false);
        _updateList.Add("items", false);
    }

    private void Awake()
    {
        // If the object named "DataManager" found in the scene is not this one, that other object
        // is destroyed; this one then survives scene loads.
        var dataManager = GameObject.Find("DataManager");
        if (dataManager != gameObject) Destroy(dataManager);

        DontDestroyOnLoad(gameObject);
    }

    private IEnumerator Start()
    {
        // The order below matters: stage is loaded before the tutorial default is chosen from it,
        // and the tutorial step is set before LoadUserDataFromServer, whose unit and item loaders
        // read TutorialStage.
        yield return new WaitForSeconds(1);
        LoadStageFromDevice();
        LoadMusicFromDevice();
        LoadUserName();
        LoadLastLogin();
        // Ten-second fallback that sets _dataLoadDone if the server exchange has not finished, so
        // the next scene still loads.
        StartCoroutine(nameof(WaitTime));
        var tStage = LoadItem("tutorialStage");
        // With no saved step, the tutorial counts as finished (-1) once stage is past 3 and
        // otherwise starts at 0; for example, stage 5 gives -1 and stage 2 gives 0.
        _tutorialStage = tStage == "" ? _stage > 3 ? -1 : 0 : int.Parse(tStage);
        LoadUserDataFromServer();

        StartCoroutine(nameof(ScheduledUpdate));
        StartCoroutine(LoadGame());
        // Pending dirty values are sent once more when the application quits.
        Application.quitting += UpdateServerOnQuit;
    }

    private IEnumerator LoadGame()
    {
        // Polls _dataLoadDone at the end of every frame, then loads the scene after the current
        // one in build order.
        while (true)
        {
            if (_dataLoadDone) break;
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(LoadScene());
        yield return null;
    }

    private IEnumerator LoadScene()
    {
        // Loads the next build index asynchronously and polls every frame until progress reaches
        // 1, then hides the wait screen.
        var operation = SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);

        while (operation.progress < 1) yield return null;

        _gameSceneLoaded = true;
        WaitScreen.Instance.Deactive();
    }

    #region Setter and Getter

    public int TutorialStage
    {
        get => _tutorialStage;
        set
        {
            _tutorialStage = value;
            // Stored through SaveItem only; the tutorial step is not sent to the server.
            SaveItem("tutorialStage", _tutorialStage.ToString());
        }
    }

    public DateTime LastLogin
    {
        get => _lastLogin;
        set
        {
            _lastLogin = value;
            // Saved as a JSON date string, the same form LoadLastLogin parses.
            SaveItem("lastLogin", JsonConvert.SerializeObject(_lastLogin));
        }
    }


    public string UserName
    {
        get => _userName;
        set
        {
            _userName = value;
            // Saved under the plain "username" key and sent to the server immediately, not through
            // the dirty flags.
            SaveUserNameInDevice();
            UpdateUserName();
        }
    }


    public int Coin
    {
        get => _coin;
        set
        {
            // The Coin, Gem and Stage setters save locally and mark their flag; the server
            // receives the value on the next ScheduledUpdate pass or on quit.
            _coin = value;
            SaveCoinInDevice();
            UpdateServerCoin();
        }
    }

    public int Gem
    {
        get => _gem;
        set
        {
            _gem = value;
            SaveGemInDevice();
            UpdateServerGem();
        }
    }

    public int Stage
    {
        get => _stage;
        set
        {
            _stage = value;
            SaveStageInDevice();
            UpdateServerStage();
        }
    }

    public List<UnitInfoHolder> Units
    {
        get => _units;
        set
        {
            _units = value;
            // Saves locally only; the units flag is raised separately through UpdateServerDeck.
            SaveUnitsInDevice();
        }
    }

    public List<UserItem> UserItems
    {
        get => _userItems;
        set
        {
            // Saves locally only; the items flag is raised separately through UpdateServerItems.
            _userItems = value;
            SaveItemsInDevice();
        }
    }

    public float MusicValue
    {
        get => _musicValue;
        set
        {
            // Stored under the plain "musicValue" key, outside the SaveItem format.
            _musicValue = value;
            SaveMusicInDevice();
        }
    }

    #endregion

    /// <summary>
    ///     This method will try to get leaderBoards
    /// </summary>
    /// <param name="onSucceed">
    ///     If calling the method is successful, onSucceed is called with a value. You need to use it as a
    ///     callback in the request you send to the method.
    /// </param>
    public void GetLeaderBoard(Action<List<LeaderBoard>> onSucceed)
    {
        ServerManager.Instance.GetLeaderBoard(onSucceed);
    }

    /// <summary>
    ///     This method will try to get your leaderBoards
    /// </summary>
    /// <param name="onSucceed">
    ///     If calling the method is successful, onSucceed is called with a value. You need to use it as a
    ///     callback in the request you send to the method.
    /// </param>
    public void GetMyLeaderBoard(Action<List<LeaderBoard>> onSucceed)
    {
        ServerManager.Instance.GetMyLeaderBoard(onSucceed);
    }

    #region Load Method

    private bool IsNewVersionCodec()
    {
        // The answer is computed once per run and cached. LoadCoinFromDevice deletes the plain
        // "coin" key this check reads, so without the cache the gem, unit and item loaders that
        // run after it would skip their migration.
        if (!_upgradeLoaded)
        {
            var upgraded = LoadItem("newCodec");
            // Storage counts as converted when the "newCodec" marker exists, or when there is no
            // plain "coin" key and so nothing to migrate.
            _upgraded = upgraded != "";
            if (!PlayerPrefs.HasKey("coin")) _upgraded = true;

            _upgradeLoaded = true;
            return _upgraded;
        }

        return _upgraded;
    }

    private void AllUpgraded()
    {
        // Written after all loaders have run, so the next start reads only the SaveItem format.
        SaveItem("newCodec", true.ToString());
    }

    public void LoadLastLogin()
    {
        if (!IsNewVersionCodec())
        {
            // Migration: reads the plain key, deletes it and rewrites the value through SaveItem.
            // A missing value defaults to one day before now, the same as in the converted branch.
            _lastLogin = PlayerPrefs.HasKey("lastLogin") ? JsonConvert.DeserializeObject<DateTime>(PlayerPrefs.GetString("lastLogin"))
                : DateTime.Now.AddDays(-1);
            PlayerPrefs.DeleteKey("lastLogin");
            SaveItem("lastLogin", JsonConvert.SerializeObject(_lastLogin));
            return;
        }

        var lastLogin = LoadItem("lastLogin");
        _lastLogin = lastLogin != "" ? JsonConvert.DeserializeObject<DateTime>(lastLogin) : DateTime.Now.AddDays(-1);
    }

    public void LoadCoinFromDevice()
    {
        if (!IsNewVersionCodec())
        {
            // Same migration pattern; 50 coins when nothing is stored.
            _coin = PlayerPrefs.HasKey("coin") ? PlayerPrefs.GetInt("coin") : 50;
            PlayerPrefs.DeleteKey("coin");
            SaveItem("coin", _coin.ToString());
            return;
        }

        var coin = LoadItem("coin");
        _coin = coin == "" ? 50 : int.Parse(coin);
    }

    public void LoadGemFromDevice()
    {
        if (!IsNewVersionCodec())
        {
            // Gem defaults to 120 in both branches.
            _gem = PlayerPrefs.HasKey("gem") ? PlayerPrefs.GetInt("gem") : 120;
            PlayerPrefs.DeleteKey("gem");
            SaveItem("gem", _gem.ToString());
            return;
        }

        var gem = LoadItem("gem");
        _gem = gem == "" ? 120 : int.Parse(gem);
        // The analytics event for the initial 120 gems is sent once per device, guarded by the
        // saved "AnalyticInitialGemSource" marker; this check runs only on converted storage.
        var initGemSource = LoadItem("AnalyticInitialGemSource");
        if (initGemSource == "")
        {
            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 120, "InitialGem", "InitialGem");
            SaveItem("AnalyticInitialGemSource", "set");
        }
    }

    public void LoadStageFromDevice()
    {
        if (!IsNewVersionCodec())
        {
            // Stage defaults to 1.
            _stage = PlayerPrefs.HasKey("stage") ? PlayerPrefs.GetInt("stage") : 1;
            PlayerPrefs.DeleteKey("stage");
            SaveItem("stage", _stage.ToString());
            return;
        }

        var stage = LoadItem("stage");
        _stage = stage == "" ? 1 : int.Parse(stage);
    }

    public void LoadUnitsFromDevice()
    {
        if (!IsNewVersionCodec())
        {
            _units = PlayerPrefs.HasKey("units")
                ? JsonConvert.DeserializeObject<List<UnitInfoHolder>>(PlayerPrefs.GetString("units"))
                : new List<UnitInfoHolder>();
            PlayerPrefs.DeleteKey("units");
            SaveItem("units", JsonConvert.SerializeObject(_units));
        }
        else
        {
            var units = LoadItem("units");
            _units = units == "" ? new List<UnitInfoHolder>() : JsonConvert.DeserializeObject<List<UnitInfoHolder>>(units);
        }

        // Units are emptied while the tutorial step is at most 4 and stage is below 3; for
        // example, TutorialStage 2 with stage 1 clears them, and stage 3 keeps them.
        if (TutorialStage <= 4 && _stage < 3) _units = new List<UnitInfoHolder>();
    }

    public void LoadItemsFromDevice()
    {
        if (!IsNewVersionCodec())
        {
            _userItems = PlayerPrefs.HasKey("items")
                ? JsonConvert.DeserializeObject<List<UserItem>>(PlayerPrefs.GetString("items"))
                : new List<UserItem>();
            PlayerPrefs.DeleteKey("items");
            SaveItem("items", JsonConvert.SerializeObject(_userItems));
        }
        else
        {
            var items = LoadItem("items");
            _userItems = items == "" ? new List<UserItem>() : JsonConvert.DeserializeObject<List<UserItem>>(items);
        }

        // Same tutorial rule as for units.
        if (TutorialStage <= 4 && _stage < 3) _userItems = new List<UserItem>();
    }

    public void LoadMusicFromDevice()
    {
        // Volume defaults to 1 when it has never been saved.
        _musicValue = PlayerPrefs.HasKey("musicValue") ? PlayerPrefs.GetFloat("musicValue") : 1f;
    }

    public void LoadUserName()
    {
        // Name defaults to "Guest" until a server login replaces it.
        _userName = PlayerPrefs.HasKey("username") ? PlayerPrefs.GetString("username") : "Guest";
    }

    #endregion

    #region Save Method

    public void SaveUserNameInDevice()
    {
        PlayerPrefs.SetString("username", _userName);
    }

    public void SaveCoinInDevice()
    {
        // Coin, gem, stage, units and items all go through SaveItem, so they match what the
        // loaders read back.
        SaveItem("coin", _coin.ToString());
    }

    public void SaveGemInDevice()
    {
        SaveItem("gem", _gem.ToString());
    }

    public void SaveStageInDevice()
    {
        SaveItem("stage", _stage.ToString());
    }

    public void SaveUnitsInDevice()
    {
        SaveItem("units", JsonConvert.SerializeObject(_units));
    }

    public void SaveItemsInDevice()
    {
        SaveItem("items", JsonConvert.SerializeObject(_userItems));
    }

    public void SaveMusicInDevice()
    {
        PlayerPrefs.SetFloat("musicValue", _musicValue);
    }

    #endregion

    #region Request

    public void UpdateServerCoin()
    {
        // Only raises a flag; the actual send happens in ScheduledUpdate or UpdateServerOnQuit.
        _updateList["coin"] = true;
    }

    public void UpdateServerGem()
    {
        _updateList["gem"] = true;
    }

    public void UpdateServerStage()
    {
        _updateList["stage"] = true;
    }

    public void UpdateServerDeck()
    {
        _updateList["units"] = true;
    }

    public void UpdateServerItems()
    {
        _updateList["items"] = true;
    }

    /// <summary>
    /// Loads device values, marks migration done, then chooses between local and server data. Start
    /// sets the tutorial step before calling this, because the unit and item loaders read it.
    /// </summary>
    public void LoadUserDataFromServer() //Only should be call at start
    {
        LoadCoinFromDevice();
        LoadGemFromDevice();

        LoadUnitsFromDevice();
        LoadItemsFromDevice();

        AllUpgraded();

        CheckInternetConnection(connected =>
        {
            // Skipped when WaitTime has already let the game start.
            if (_dataLoadDone) return;

            if (connected)
            {
                ServerManager.Instance.Login(
                    newUser =>
                    {
                        print("Login Successful");
                        // Local progress is at least as far as the server's score, so local coin,
                        // gem, stage, units and items are pushed up; currency ids 0, 1 and 2 stand
                        // for coin, gem and stage throughout.
                        if (_stage >= newUser.Score)
                        {
                            //Server updated

                            print("updating server");
                            ServerManager.Instance.SetCurrency(0, _coin,
                                () => { print("Coin amount updated successfully!\nNew coin amount is : " + _coin); });

                            ServerManager.Instance.SetCurrency(1, _gem,
                                () => { print("Gem amount updated successfully!\nNew gem amount is : " + _gem); });

                            ServerManager.Instance.SetCurrency(2, _stage,
                                () => { print("Stage updated successfully!\nNew Stage is : " + _stage); });

                            ServerManager.Instance.SetDeck(_units,
                                () => { print("Units updated successfully!"); });

                            ServerManager.Instance.SetItem(_userItems,
                                () => { print("Items updated successfully!"); });

                            // Set without waiting for the sends to answer.
                            _dataLoadDone = true;
                            return;
                        }

                        //Client Updated

                        // A reply that comes after WaitTime has started the game no longer replaces
                        // the game in play.
                        if (_dataLoadDone) return;
                        print("updating client");
                        // The server is ahead, so its values replace local ones. The name goes to
                        // the field, so it is neither saved nor sent back; Coin, Gem and Stage go
                        // through setters, which save them and mark them dirty.
                        _userName = newUser.Name;
                        Coin = newUser.Coin;
                        Gem = newUser.Gem;
                        Stage = newUser.Score;

                        // The unit and item setters save locally without raising flags.
                        Units = newUser.UnitInfos;
                        UserItems = newUser.UserItems;

                        // Adjusts the tutorial step for the pulled stage. For example, step 0 with
                        // server stage 5 becomes -1, held in the field only; step 2 with stage 3
                        // resets Stage to 1 and clears units and items.
                        if (_tutorialStage == 0 && Stage > 3) _tutorialStage = -1;
                        else if (_tutorialStage <= 4 && _stage <= 3)
                        {
                            Stage = 1;
                            Units = new List<UnitInfoHolder>();
                            UserItems = new List<UserItem>();
                        }


                        _dataLoadDone = true;
                    },
                    () =>
                    {
                        // Login failed: a guest name with a number from Random.Range(11111,
                        // 99999), upper bound excluded, is registered, and the game continues on
                        // device data.
                        _userName = "Guest User" + Random.Range(11111, 99999);
                        SendRegisterData();
                        _dataLoadDone = true;
                    });
            }
            else
            {
                // Offline: the game continues with device data only.
                _dataLoadDone = true;
            }
        });
    }

    public void SendRegisterData()
    {
        ServerManager.Instance.Register(_userName, () => { print("Successfully Registered"); });
    }

    public void UpdateUserName()
    {
        ServerManager.Instance.SetUserName(_userName, () => { print("Edit name successful"); });
    }

    private void CheckInternetConnection(Action<bool> isConnect)
    {
        ServerManager.Instance.CheckInternetConnection(connection => { isConnect(connection); });
    }

    private bool NeedUpdate()
    {
        // True as soon as any flag is set.
        var isNeedUpdate = false;
        foreach (var value in _updateList)
        {
            if (!value.Value) continue;

            isNeedUpdate = true;
            break;
        }

        return isNeedUpdate;
    }

    private IEnumerator ScheduledUpdate()
    {
        // First pass one minute after start, then a pass every minute after the previous one ends.
        yield return new WaitForSeconds(60.0f);

        while (true)
        {
            if (NeedUpdate())
            {
                var count = _updateList.Count;

                // Walks indexes 0 to 4, mapped to flag names in a fixed order. Each index waits
                // five seconds whether it sent or skipped, so a pass takes 25 seconds. A flag is
                // cleared only in the success callback, so an unanswered send stays pending for
                // the next pass.
                for (var i = 0; i < count; i++)
                {
                    var tag = "";
                    switch (i)
                    {
                        case 0: tag = "coin"; break;
                        case 1: tag = "gem"; break;
                        case 2: tag = "stage"; break;
                        case 3: tag = "units"; break;
                        case 4: tag = "items"; break;
                    }

                    switch (tag)
                    {
                        case "coin":
                            if (!_updateList["coin"])
                                break;

                            ServerManager.Instance.SetCurrency(0, _coin,
                                () => { print("Coin amount updated successfully!\nNew coin amount is : " + _coin); _updateList["coin"] = false; }
                            );
                            break;
                        case "gem":
                            if (!_updateList["gem"])
                                break;

                            ServerManager.Instance.SetCurrency(1, _gem,
                                () => { print("Gem amount updated successfully!\nNew gem amount is : " + _gem); _updateList["gem"] = false; });
                            break;
                        case "stage":
                            if (!_updateList["stage"])
                                break;

                            ServerManager.Instance.SetCurrency(2, _stage,
                                () => { print("Stage updated successfully!\nNew Stage is : " + _stage); _updateList["stage"] = false; });
                            break;
                        case "units":
                            if (!_updateList["units"])
                                break;

                            ServerManager.Instance.SetDeck(_units,
                                () => { print("Units updated successfully!"); _updateList["units"] = false; });
                            break;
                        case "items":
                            if (!_updateList["items"])
                                break;

                            ServerManager.Instance.SetItem(_userItems,
                                () => { print("Items updated successfully!"); _updateList["items"] = false; });
                            break;
                    }

                    yield return new WaitForSeconds(5.0f);
                }
            }

            yield return new WaitForSeconds(60.0f);
        }
    }

    private void UpdateServerOnQuit()
    {
        // Same order as ScheduledUpdate but with no waits; each flag is cleared right after its
        // call is made rather than in the success callback.
        if (!NeedUpdate())
            return;

        var count = _updateList.Count;

        for (var i = 0; i < count; i++)
        {
            var tag = "";
            switch (i)
            {
                case 0: tag = "coin"; break;
                case 1: tag = "gem"; break;
                case 2: tag = "stage"; break;
                case 3: tag = "units"; break;
                case 4: tag = "items"; break;
            }

            switch (tag)
            {
                case "coin":
                    if (!_updateList["coin"])
                        break;

                    ServerManager.Instance.SetCurrency(0, _coin,
                        () => { print("Coin amount updated successfully!\nNew coin amount is : " + _coin); }
                    );

                    _updateList["coin"] = false;
                    break;
                case "gem":
                    if (!_updateList["gem"])
                        break;

                    ServerManager.Instance.SetCurrency(1, _gem,
                        () => { print("Gem amount updated successfully!\nNew gem amount is : " + _gem); });

                    _updateList["gem"] = false;
                    break;
                case "stage":
                    if (!_updateList["stage"])
                        break;

                    ServerManager.Instance.SetCurrency(2, _stage,
                        () => { print("Stage updated successfully!\nNew Stage is : " + _stage); });

                    _updateList["stage"] = false;
                    break;
                case "units":
                    if (!_updateList["units"])
                        break;

                    ServerManager.Instance.SetDeck(_units,
                        () => { print("Units updated successfully!"); });

                    _updateList["units"] = false;
                    break;
                case "items":
                    if (!_updateList["items"])
                        break;

                    ServerManager.Instance.SetItem(_userItems,
                        () => { print("Items updated successfully!"); });

                    _updateList["items"] = false;
                    break;
            }
        }
    }

    #endregion

    #region IEnumerator

    private IEnumerator WaitTime()
    {
        yield return new WaitForSeconds(10);
        // Does nothing if loading has already finished; otherwise forces it, so LoadGame proceeds
        // within ten seconds at most.
        if (_dataLoadDone) yield break;

        _dataLoadDone = true;
    }

    #endregion

    private static void SaveItem(string key, string value)
    {
        // Both key and value pass through B64EnDe.Base64Encode before storage, so these entries
        // sit under different PlayerPrefs keys from the plain ones the migration branches read.
        var newKey = B64EnDe.Base64Encode(key);
        var newValue = B64EnDe.Base64Encode(value);
        PlayerPrefs.SetString(newKey, newValue);
    }

    private static string LoadItem(string key)
    {
        var newKey = B64EnDe.Base64Encode(key);
        var value = PlayerPrefs.GetString(newKey, "");
        // A missing key returns the empty string, which every loader treats as "use the default";
        // only stored values are passed to B64EnDe.Base64Decode.
        return value == "" ? "" : B64EnDe.Base64Decode(value);
    }
}
