/*
 * Tracks a fixed set of daily missions, shows their progress on the mission cards held by
 * InGameGuiManager, saves them to PlayerPrefs as JSON and pays out animated coin or gem rewards
 * when a card is claimed. On the first run of a calendar day, Start builds a fresh list and
 * credits the login mission. Otherwise it reloads the saved list and repaints every card. Game
 * code reports events through BoughtUnit, KilledEnemy and WatchedAd, which raise counters, ask the
 * matching card whether its target is reached, count completions toward AllMissionsDone and save.
 * A card's claim comes back through Claim, which spawns the reward and updates the missions
 * button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EasyCurvedLine;
using MonoBehaviourSingleton.Utilities;
using Newtonsoft.Json;
using UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class MissionManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. The card components and other scripts call mission
    /// events and Claim through it.
    /// </summary>
    public static MissionManager Instance;

    /// <summary>
    /// Selects the prefab and the spawn pattern in GenerateReward: coins come in ten batches that
    /// each carry a value, gems come one object per unit.
    /// </summary>
    private enum CurrencyType
    {
        Gem,
        Coin
    }

    /// <summary>
    /// Json.NET writes enum values as numbers by default, so reordering or inserting members here
    /// changes what a list saved earlier deserializes to.
    /// </summary>
    public enum MissionType
    {
        Login,
        Buy10Units,
        Buy100Units,
        Kill10Enemies,
        Kill100Enemies,
        Watch1Ad,
        Watch10Ad,
        AllMissionsDone,
    }
    
    /// <summary>
    /// Plain data record that is serialized as a whole list. Its target count is not stored here;
    /// each MissionPanelCardManager holds its own totalCount and reports Done back through
    /// SetValue.
    /// </summary>
    public class Mission
    {
        private MissionType _missionType;
        /// <summary>
        /// Progress so far. For AllMissionsDone it counts how many times another mission reached
        /// its target.
        /// </summary>
        private int _count;
        /// <summary>
        /// Copied from the card's SetValue result, so it depends on the card's totalCount rather
        /// than on any threshold in this class.
        /// </summary>
        private bool _done;
        /// <summary>
        /// Set only in Claim. SetAllValues and AnythingToClaim read it to grey out cards and to
        /// decide the missions button state.
        /// </summary>
        private bool _claimed;
        
        public MissionType MissionType
        {
            get => _missionType;
            set => _missionType = value;
        }
        
        public int Count
        {
            get => _count;
            set => _count = value;
        }
        
        public bool Done
        {
            get => _done;
            set => _done = value;
        }
        
        public bool Claimed
        {
            get => _claimed;
            set => _claimed = value;
        }
        
        public Mission(MissionType type, int count, bool done, bool claimed)
        {
            _missionType = type;
            _count = count;
            _done = done;
            _claimed = claimed;
        }
    }

    /// <summary>
    /// Stays null until Start either builds it or loads it, so the public event methods and Claim
    /// must not run before Start.
    /// </summary>
    private List<Mission> _missions;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second copy removes its own GameObject, so the existing Instance and its mission
            // list keep serving across scenes.
            Destroy(gameObject);
        }
        
        DontDestroyOnLoad(gameObject);
    }
    
    public List<Mission> Missions => _missions;

    /// <summary>
    /// Needs DataManager.Instance and InGameGuiManager.Instance to exist already, because both
    /// branches read or write through them.
    /// </summary>
    private void Start()
    {
        DateTime now = DateTime.Now;
        DateTime lastLogin = DataManager.Instance.LastLogin;
        
        // Compares only the local calendar date, not the elapsed time. A last login at 23:59
        // followed by a start at 00:01 resets the missions, while a login 23 hours earlier on the
        // same date does not.
        if (lastLogin.Year != now.Year || lastLogin.Month != now.Month || lastLogin.Day != now.Day)
        {
            DefineMissions();
            SetLoginTrue();
        }
        else
        {
            LoadMissionsFromDevice();
            SetAllValues();
        }
        
        // Written after the branch so that the date test above still sees the previous session's
        // value.
        DataManager.Instance.LastLogin = DateTime.Now;
    }
    
    /// <summary>
    /// Creates one record per MissionType with zero progress. Lookups use Find by type, so this
    /// order only affects the order of the saved JSON array.
    /// </summary>
    private void DefineMissions()
    {
        _missions = new List<Mission>();
        _missions.Add(new Mission(MissionType.Login, 0, false, false));
        _missions.Add(new Mission(MissionType.Buy10Units, 0, false, false));
        _missions.Add(new Mission(MissionType.Buy100Units, 0, false, false));
        _missions.Add(new Mission(MissionType.Kill10Enemies, 0, false, false));
        _missions.Add(new Mission(MissionType.Kill100Enemies, 0, false, false));
        _missions.Add(new Mission(MissionType.Watch1Ad, 0, false, false));
        _missions.Add(new Mission(MissionType.Watch10Ad, 0, false, false));
        _missions.Add(new Mission(MissionType.AllMissionsDone, 0, false, false));
    }

    /// <summary>
    /// Runs once per new day from Start. It sets the login count to 1 and lets the login card
    /// decide completion.
    /// </summary>
    private void SetLoginTrue()
    {
        Mission mission = _missions.Find(x => x.MissionType == MissionType.Login);
        mission.Count = 1;
        bool isDone = InGameGuiManager.Instance.missionCardLogin.GetComponent<MissionPanelCardManager>().SetValue(mission.Count, false);
        
        mission.Done = isDone;
        
        // Signals the button and counts toward AllMissionsDone without checking isDone, so the
        // login mission is treated as complete here.
        InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();

        MissionCompleted();
        
        // Saves immediately, so a same-day restart takes the load branch and finds the login
        // already counted.
        SaveMissionsInDevice();
    }

    /// <summary>
    /// Each purchase feeds both buy missions while the 10-unit one is open, so progress toward 100
    /// starts from the first purchase. For example, the tenth call leaves both counts at 10; once
    /// Buy10Units is Done, later calls go only to Buy100Units.
    /// </summary>
    public void BoughtUnit()
    {
        if (!_missions.Find(x => x.MissionType == MissionType.Buy10Units).Done)
        {
            Mission mission10 = _missions.Find(x => x.MissionType == MissionType.Buy10Units);
            Mission mission100 = _missions.Find(x => x.MissionType == MissionType.Buy100Units);
            mission10.Count += 1;
            mission100.Count += 1;
            bool isDone10 = InGameGuiManager.Instance.missionCardBuy10Units.GetComponent<MissionPanelCardManager>().SetValue(mission10.Count, false);
            // Only refreshes the 100-unit card's display; its result is not stored in Done on this
            // path.
            InGameGuiManager.Instance.missionCardBuy100Units.GetComponent<MissionPanelCardManager>().SetValue(mission100.Count, false);
            mission10.Done = isDone10;
            
            // Only a newly completed mission lights the missions button and counts toward
            // AllMissionsDone.
            if (isDone10)
            {
                InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
                MissionCompleted();
            }
            
            SaveMissionsInDevice();
        }
        else
        {
            // When both buy missions are Done, neither branch runs, so nothing is counted or
            // saved.
            if (!_missions.Find(x => x.MissionType == MissionType.Buy100Units).Done)
            {
                Mission mission100 = _missions.Find(x => x.MissionType == MissionType.Buy100Units);
                mission100.Count += 1;
                bool isDone100 = InGameGuiManager.Instance.missionCardBuy100Units.GetComponent<MissionPanelCardManager>().SetValue(mission100.Count, false);
                mission100.Done = isDone100;
                
                if (isDone100)
                {
                    InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
                    MissionCompleted();
                }
                
                SaveMissionsInDevice();
            }
        }
    }

    /// <summary>
    /// Same two-tier pattern as BoughtUnit: while Kill10Enemies is open, each kill raises both kill
    /// counters; afterwards only Kill100Enemies advances, and once that is Done too, kills are
    /// ignored.
    /// </summary>
    public void KilledEnemy()
    {
        if (!_missions.Find(x => x.MissionType == MissionType.Kill10Enemies).Done)
        {
            Mission mission10 = _missions.Find(x => x.MissionType == MissionType.Kill10Enemies);
            Mission mission100 = _missions.Find(x => x.MissionType == MissionType.Kill100Enemies);
            mission10.Count += 1;
            mission100.Count += 1;
            bool isDone10 = InGameGuiManager.Instance.missionCardKill10Enemies.GetComponent<MissionPanelCardManager>().SetValue(mission10.Count, false);
            InGameGuiManager.Instance.missionCardKill100Enemies.GetComponent<MissionPanelCardManager>().SetValue(mission100.Count, false);
            mission10.Done = isDone10;
            
            if (isDone10)
            {
                InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
                MissionCompleted();
            }
            
            SaveMissionsInDevice();
        }
        else
        {
            if (!_missions.Find(x => x.MissionType == MissionType.Kill100Enemies).Done)
            {
                Mission mission100 = _missions.Find(x => x.MissionType == MissionType.Kill100Enemies);
                mission100.Count += 1;
                bool isDone100 = InGameGuiManager.Instance.missionCardKill100Enemies.GetComponent<MissionPanelCardManager>().SetValue(mission100.Count, false);
                mission100.Done = isDone100;
                
                if (isDone100)
                {
                    InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
                    MissionCompleted();
                }
                
                SaveMissionsInDevice();
            }
        }
    }

    /// <summary>
    /// Same two-tier counting as the other event methods, written with early returns: while
    /// Watch1Ad is open both ad counters rise, then only Watch10Ad advances until it is Done.
    /// </summary>
    public void WatchedAd()
    {
        if (!_missions.Find(x => x.MissionType == MissionType.Watch1Ad).Done)
        {
            Mission mission1 = _missions.Find(x => x.MissionType == MissionType.Watch1Ad);
            Mission mission10 = _missions.Find(x => x.MissionType == MissionType.Watch10Ad);
            mission1.Count += 1;
            mission10.Count += 1;
            bool isDone1 = InGameGuiManager.Instance.missionCardWatch1Ad.GetComponent<MissionPanelCardManager>().SetValue(mission1.Count, false);
            InGameGuiManager.Instance.missionCardWatch10Ad.GetComponent<MissionPanelCardManager>().SetValue(mission10.Count, false);
            mission1.Done = isDone1;
            
            if (isDone1)
            {
                InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
                MissionCompleted();
            }
            
            SaveMissionsInDevice();

            return;
        }
        
        // Skips all work, including the save, once both ad missions are complete.
        if (_missions.Find(x => x.MissionType == MissionType.Watch10Ad).Done)
        {
            return;
        }
        
        Mission mission = _missions.Find(x => x.MissionType == MissionType.Watch10Ad);
        mission.Count += 1;
        bool isDone = InGameGuiManager.Instance.missionCardWatch10Ad.GetComponent<MissionPanelCardManager>().SetValue(mission.Count, false);
        mission.Done = isDone;
            
        if (isDone)
        {
            InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
            MissionCompleted();
        }
            
        SaveMissionsInDevice();
    }
    
    /// <summary>
    /// Called once for each mission that just reached its target. It raises the AllMissionsDone
    /// counter and lets its card decide whether enough missions are complete.
    /// </summary>
    private void MissionCompleted()
    {
        Mission mission = _missions.Find(x => x.MissionType == MissionType.AllMissionsDone);
        mission.Count += 1;
        bool isDone = InGameGuiManager.Instance.missionCardCompleteAll.GetComponent<MissionPanelCardManager>().SetValue(mission.Count, false);
        mission.Done = isDone;
        
        if (isDone)
        {
            // Does not call MissionCompleted again, so the aggregate mission never counts itself.
            InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
        }
        
        SaveMissionsInDevice();
    }

    /// <summary>
    /// Does not check Done or Claimed itself; MissionPanelCardManager.Claim makes those checks
    /// before calling in. Each case launches the reward coroutine from the card's slider position,
    /// marks the mission claimed and saves.
    /// </summary>
    public void Claim(MissionType missionType)
    {
        switch (missionType)
        {
            case MissionType.Login :
                // Rewards per mission: login 50 coins, buy 10 units 100 coins, buy 100 units 10
                // gems, kill 10 enemies 200 coins, kill 100 enemies 10 gems, one ad 500 coins, ten
                // ads 10 gems, all missions 20 gems.
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardLogin.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Coin, 50));
                _missions.Find(x => x.MissionType == MissionType.Login).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Buy10Units :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardBuy10Units.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Coin, 100));
                _missions.Find(x => x.MissionType == MissionType.Buy10Units).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Buy100Units :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardBuy100Units.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Gem, 10));
                _missions.Find(x => x.MissionType == MissionType.Buy100Units).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Kill10Enemies :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardKill10Enemies.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Coin, 200));
                _missions.Find(x => x.MissionType == MissionType.Kill10Enemies).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Kill100Enemies :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardKill100Enemies.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Gem, 10));
                _missions.Find(x => x.MissionType == MissionType.Kill100Enemies).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Watch1Ad :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardWatch1Ad.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Coin, 500));
                _missions.Find(x => x.MissionType == MissionType.Watch1Ad).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.Watch10Ad :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardWatch10Ad.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Gem, 10));
                _missions.Find(x => x.MissionType == MissionType.Watch10Ad).Claimed = true;
                SaveMissionsInDevice();
                break;
            
            case MissionType.AllMissionsDone :
                StartCoroutine(GenerateReward(InGameGuiManager.Instance.missionCardCompleteAll.GetComponent<MissionPanelCardManager>().Slider.GetComponent<RectTransform>().transform.position, CurrencyType.Gem, 20));
                _missions.Find(x => x.MissionType == MissionType.AllMissionsDone).Claimed = true;
                SaveMissionsInDevice();
                break;
        }

        // Only switches the button off. It stays in the ready state while any other Done mission
        // remains unclaimed.
        if (!AnythingToClaim())
        {
            InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().NothingToClaim();
        }
    }
    
    /// <summary>
    /// Rewrites the whole list on every change under one PlayerPrefs key.
    /// </summary>
    private void SaveMissionsInDevice()
    {
        string json = JsonConvert.SerializeObject(_missions);
        
        // Stores the JSON in PlayerPrefs only. Whether it reaches storage at once is up to
        // PlayerPrefs, not this method.
        PlayerPrefs.SetString("missions", json);
    }
    
    /// <summary>
    /// Replaces the list with whatever SaveMissionsInDevice last wrote, and runs only on a same-day
    /// start.
    /// </summary>
    private void LoadMissionsFromDevice()
    {
        string json = PlayerPrefs.GetString("missions");
        
        _missions = JsonConvert.DeserializeObject<List<Mission>>(json);
    }
    
    /// <summary>
    /// True as soon as one mission is both Done and not yet Claimed; an empty list gives false.
    /// </summary>
    private bool AnythingToClaim()
    {
        foreach (var mission in _missions)
        {
            if (mission.Done && !mission.Claimed)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Repaints every card from loaded data. It passes Claimed so that claimed cards show their
    /// greyed, finished state. The Done results that SetValue returns are ignored here because Done
    /// was already loaded.
    /// </summary>
    private void SetAllValues()
    {
        Mission mission = _missions.Find(x => x.MissionType == MissionType.Login);
        InGameGuiManager.Instance.missionCardLogin.GetComponent<MissionPanelCardManager>().SetValue(mission.Count, mission.Claimed);
        
        Mission mission2 = _missions.Find(x => x.MissionType == MissionType.Buy10Units);
        InGameGuiManager.Instance.missionCardBuy10Units.GetComponent<MissionPanelCardManager>().SetValue(mission2.Count, mission2.Claimed);
        
        Mission mission3 = _missions.Find(x => x.MissionType == MissionType.Buy100Units);
        InGameGuiManager.Instance.missionCardBuy100Units.GetComponent<MissionPanelCardManager>().SetValue(mission3.Count, mission3.Claimed);
        
        Mission mission4 = _missions.Find(x => x.MissionType == MissionType.Kill10Enemies);
        InGameGuiManager.Instance.missionCardKill10Enemies.GetComponent<MissionPanelCardManager>().SetValue(mission4.Count, mission4.Claimed);
        
        Mission mission5 = _missions.Find(x => x.MissionType == MissionType.Kill100Enemies);
        InGameGuiManager.Instance.missionCardKill100Enemies.GetComponent<MissionPanelCardManager>().SetValue(mission5.Count, mission5.Claimed);
        
        Mission mission6 = _missions.Find(x => x.MissionType == MissionType.Watch1Ad);
        InGameGuiManager.Instance.missionCardWatch1Ad.GetComponent<MissionPanelCardManager>().SetValue(mission6.Count, mission6.Claimed);
        
        Mission mission7 = _missions.Find(x => x.MissionType == MissionType.Watch10Ad);
        InGameGuiManager.Instance.missionCardWatch10Ad.GetComponent<MissionPanelCardManager>().SetValue(mission7.Count, mission7.Claimed);
        
        Mission mission8 = _missions.Find(x => x.MissionType == MissionType.AllMissionsDone);
        InGameGuiManager.Instance.missionCardCompleteAll.GetComponent<MissionPanelCardManager>().SetValue(mission8.Count, mission8.Claimed);
        
        // Sets the button explicitly in both cases because a reload starts from whatever state the
        // button had before.
        if (AnythingToClaim())
        {
            InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().ReadyToClaim();
        }
        else
        {
            InGameGuiManager.Instance.MissionsButton.GetComponent<MissionButtonManager>().NothingToClaim();
        }
    }
    
    /// <summary>
    /// Spreads each reward out over time near startPos with a random offset of up to 0.6 units on
    /// each axis. One object is spawned every 0.1 seconds, and each object gets its own
    /// HandleCurrency coroutine.
    /// </summary>
    private IEnumerator GenerateReward(Vector3 startPos, CurrencyType currency, int amount)
    {
        int remaining = amount;
        // For coins, each object carries a tenth of the amount. For example, a reward of 100 gives
        // value 10, so the loop below runs ten times and spawns ten coins worth 10 each.
        int value = amount / 10;
        
        switch (currency)
        {
            case CurrencyType.Coin :
                
                while (remaining > 0)
                {
                    // The count goes down by the batch value, not by one, so a coin reward always
                    // produces about ten objects whatever its size.
                    remaining -= value;

                    GameObject coin = Instantiate(GameConstants.Instance.UiCoin,
                        startPos + Vector3.right * Random.Range(-0.6f, 0.6f) +
                        Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);

                    // The coin object carries its share, which UICurrency.Collect presumably adds
                    // when it runs.
                    coin.GetComponent<UICurrency>().value = value;
                    
                    StartCoroutine(HandleCurrency(coin, currency));
                    
                    yield return new WaitForSeconds(0.1f);
                }

                break;
            
            // Gems carry no value field, so one object is spawned for each unit: a reward of 10
            // spawns ten gems over about one second.
            case CurrencyType.Gem :
                
                while (remaining > 0)
                {
                    remaining--;
                    
                    GameObject gem = Instantiate(GameConstants.Instance.Gem, startPos +
                        Vector3.right * Random.Range(-0.6f, 0.6f) +
                        Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);
                    
                    StartCoroutine(HandleCurrency(gem, currency));
                    
                    yield return new WaitForSeconds(0.1f);
                }

                break;
        }
    }
    
    /// <summary>
    /// Moves the spawned object down 0.01 units per frame for 30 frames, 0.3 units in total, then
    /// hands it to its currency component to be collected.
    /// </summary>
    private IEnumerator HandleCurrency(GameObject obj, CurrencyType currency)
    {
        for (int i = 0; i < 30; i++)
        {
            obj.transform.position += Vector3.down * 0.01f;
            yield return new WaitForEndOfFrame();
        }
        
        switch (currency)
        {
            case CurrencyType.Gem :
                obj.GetComponent<HardCurrency>().Collect();
                break;
            
            case CurrencyType.Coin :
                // Collect is called with false on coins.
                obj.GetComponent<UICurrency>().Collect(false);
                break;
        }
    }
}
