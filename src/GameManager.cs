/*
 * Runs the core loop of a tile-placement battle. The player places units on ground tiles in edit
 * mode, then starts a stage. Enemies then spawn over time until none are left, which is a win, or
 * until the end checker reports a collision, which is a loss. Placed units are persisted in
 * DataManager as UnitInfoHolder records keyed by each tile's index in _tiles, and every reset
 * rebuilds the board from those records through AddUnit. AddUnit only works in edit mode, so each
 * path that rebuilds units switches gameState back first. ArrangeEnemies turns the stage number
 * into per-level enemy counts, which the spawn coroutine then uses up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    public enum GameStatus
    {
        InHome,
        InEditMode,
        InBattleMode
    }


    /// <summary>
    /// Drives the whole flow: FixedUpdate checks results only in InBattleMode, while AddUnit and
    /// StartStage act only in InEditMode.
    /// </summary>
    public GameStatus gameState;

    /// <summary>
    /// Global access point, set by the first instance that wakes; later instances destroy their own
    /// GameObject.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// Position in this list is the TileIndex stored in saved unit records, so child order under
    /// groundTiles must stay stable between sessions.
    /// </summary>
    private List<GameObject> _tiles = new List<GameObject>();
    [SerializeField] private GameObject groundTiles;
    private List<GameObject> _spawnPoints = new List<GameObject>();
    [SerializeField] private GameObject spawnPointsParent;
    private EndChecker _endChecker;
    private List<GameObject> _coins = new List<GameObject>();
    private List<GameObject> _players;
    /// <summary>
    /// Remaining enemies to spawn, indexed by enemy level. Filled by ArrangeEnemies and decremented
    /// by the spawn coroutine.
    /// </summary>
    private List<int> enemyInfos;
    private List<GameObject> _enemies;
    /// <summary>
    /// Stays false while the spawn coroutine is running, so an empty enemy list between spawns is
    /// not taken as a win.
    /// </summary>
    private bool _spawnFinished;
    public Utils utils;
    /// <summary>
    /// Shared with GiftCodeManager so that a new error popup replaces the previous one instead of
    /// stacking.
    /// </summary>
    public GameObject lastErrorMessage;
    public List<GameObject> Players
    {
        get => _players;
        set
        {
            _players = value;
            print("players set to " + _players);
        }
    }

    public List<GameObject> Enemies
    {
        get => _enemies;
        set => _enemies = value;
    }

    public List<GameObject> Tiles
    {
        get => _tiles;
    }

    public List<GameObject> Coins
    {
        get => _coins;
        set => _coins = value;
    }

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

        DontDestroyOnLoad(gameObject);
        // Kept on the same object, so a Utils component is expected next to this one.
        utils = GetComponent<Utils>();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!Application.genuine)
        {
            Application.Quit();
        }

        // Set before BattleSceneLoadData, because the AddUnit calls it makes return early unless
        // the game is in edit mode.
        gameState = GameStatus.InEditMode;
        _players = new List<GameObject>();

        // Tiles must be loaded before saved units are placed, since AddUnit looks tiles up by
        // index in _tiles.
        LoadTiles();
        LoadSpawnPoints();
        LoadButtons();
        BattleSceneLoadData();
    }

    // Update is called once per frame
    void Update()
    {
        // Every frame, the HUD texts are rewritten from DataManager's current coin, gem and stage
        // values.
        InGameGuiManager.Instance.MoneyText.GetComponent<Text>().text = DataManager.Instance.Coin.ToString();
        InGameGuiManager.Instance.MidBattleCoin.GetComponent<Text>().text = DataManager.Instance.Coin.ToString();
        InGameGuiManager.Instance.GemText.GetComponent<Text>().text = DataManager.Instance.Gem.ToString();
        InGameGuiManager.Instance.StageText.GetComponent<Text>().text = DataManager.Instance.Stage.ToString();
    }

    private void FixedUpdate()
    {
        if (gameState != GameStatus.InBattleMode) return;
        // The win check runs first, so if both conditions hold in the same step, the stage counts
        // as complete.
        if (CheckStageComplete())
        {
            StageComplete();
        }
        else if (CheckStageFail())
        {
            StageFailed();
        }
    }

    private void StageComplete()
    {
        SFXManager.Instance.Victory();
        // The stage reward is a single gem created at the stage label, carrying HardCurrency's
        // default value of 1, and flown to the gem counter.
        Instantiate(GameConstants.Instance.Gem,
            InGameGuiManager.Instance.StageText.GetComponent<RectTransform>().transform.position,
            Quaternion.identity).GetComponent<HardCurrency>().Collect();

        UI.CanvasComponentsManager.Instance.EditMode();
        _enemies = new List<GameObject>();
        Instantiate(GameConstants.Instance.StageCompleteText, InGameGuiManager.Instance.Canvas.transform);
        // Set before the respawn loop below, because AddUnit ignores calls made outside edit mode.
        gameState = GameStatus.InEditMode;

        // Respawn the dead units; the remaining ones win
        var i = 0;
        var unitInfoHolders = new List<UnitInfoHolder>();
        // The index advances only for survivors; removing a dead unit shifts the next one into
        // slot i, so i is not incremented in that branch.
        while (i < _players.Count)
        {
            var unit = _players[i];
            var unitController = unit.GetComponent<UnitBase>();
            if (unitController.state != UnitBase.Status.Dead)
            {
                // Surviving units are given infinite health before Won() is called.
                unitController.Health = Double.PositiveInfinity;
                unitController.Won();
                i++;
            }
            else
            {
                _players.Remove(unit);
                // The dead unit's tile is freed first so it is open again when the unit is
                // re-added on it.
                unitController.Tile.GetComponent<TileManager>().Empty = true;
                unitController.Tile.GetComponent<TileManager>().UnitOnIt = null;

                var info = new UnitInfoHolder
                {
                    Type = unitController.Type,
                    Level = unitController.Level,
                    TileIndex = _tiles.IndexOf(unitController.Tile)
                };
                unitInfoHolders.Add(info);

                Destroy(unit);
            }
        }

        foreach (var unit in unitInfoHolders)
        {
            // Dead units are restored at the same level and tile. save is false because the record
            // in DataManager.Units already exists.
            AddUnit(unit.Type, unit.Level, unit.TileIndex, false);
        }
        
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Stage" + DataManager.Instance.Stage);
        
        // Incremented after the analytics event, so the event reports the stage that was just
        // completed.
        DataManager.Instance.Stage += 1;
    }

    private void StageFailed()
    {
        SFXManager.Instance.Defeat();
        UI.CanvasComponentsManager.Instance.EditMode();
        // The collision flag is cleared so the loss is not reported again when the next battle
        // begins.
        _endChecker.collided = false;
        gameState = GameStatus.InEditMode;
        Instantiate(GameConstants.Instance.StageFailedText, InGameGuiManager.Instance.Canvas.transform);
        // Every tile except those named Pit is marked free; Pit tiles never hold units.
        foreach (var tile in _tiles)
        {
            if (tile.name != "Pit")
            {
                tile.GetComponent<TileManager>().Empty = true;
                tile.GetComponent<TileManager>().UnitOnIt = null;
            }
        }

        foreach (var unit in _players)
        {
            Destroy(unit);
        }

        foreach (var enemy in _enemies)
        {
            Destroy(enemy);
        }

        _players = new List<GameObject>();
        _enemies = new List<GameObject>();

        // The board goes back to the saved layout, so units lost during the battle come back as
        // they were before it.
        foreach (var unitInfoHolder in DataManager.Instance.Units)
        {
            AddUnit(unitInfoHolder.Type, unitInfoHolder.Level, unitInfoHolder.TileIndex, false);
        }
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Stage" + DataManager.Instance.Stage);
    }

    private bool CheckStageComplete()
    {
        return _enemies.Count == 0 && gameState == GameStatus.InBattleMode && _spawnFinished;
    }

    private bool CheckStageFail()
    {
        return _endChecker.collided;
    }

    public void StartStage()
    {
        // Starting is refused while any player unit is being dragged, and outside edit mode.
        if (_players.Any(x => x.GetComponent<UnitBase>()._dragging)) return;
        if (gameState != GameStatus.InEditMode) return;
        
        
        UI.CanvasComponentsManager.Instance.BattleMode();
        _endChecker.collided = false;

        // Deck, coins, gems and items are pushed to the server each time a battle starts.
        DataManager.Instance.UpdateServerDeck();
        DataManager.Instance.UpdateServerCoin();
        DataManager.Instance.UpdateServerGem();
        DataManager.Instance.UpdateServerItems();

        gameState = GameStatus.InBattleMode;
        // Counts must be set up before SpawnEnemies. SpawnEnemies clears _spawnFinished right
        // away, before any FixedUpdate can see an empty enemy list and declare a win.
        ArrangeEnemies();
        SpawnEnemies();
        
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Stage" + DataManager.Instance.Stage);

    }

    /// <summary>
    /// Same reset as StageFailed, but without the defeat sound or message, and only while a battle
    /// is running. It is still logged as a failed progression.
    /// </summary>
    public void ForfeitStage()
    {
        if (gameState != GameStatus.InBattleMode) return;
        UI.CanvasComponentsManager.Instance.EditMode();
        _endChecker.collided = false;
        gameState = GameStatus.InEditMode;
        foreach (var tile in _tiles)
        {
            if (tile.name != "Pit")
            {
                tile.GetComponent<TileManager>().Empty = true;
                tile.GetComponent<TileManager>().UnitOnIt = null;
            }
        }

        foreach (var unit in _players)
        {
            Destroy(unit);
        }

        foreach (var enemy in _enemies)
        {
            Destroy(enemy);
        }

        _players = new List<GameObject>();
        _enemies = new List<GameObject>();

        foreach (var unitInfoHolder in DataManager.Instance.Units)
        {
            AddUnit(unitInfoHolder.Type, unitInfoHolder.Level, unitInfoHolder.TileIndex, false);
        }
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Stage" + DataManager.Instance.Stage);
    }


    public bool AddUnit(GameConstants.UnitTypes type, int level)
    {
        if (gameState != GameStatus.InEditMode) return false;
        // Picks the first tile in _tiles order that is not a Pit, is empty and is not locked.
        var emptyTile = (from t in _tiles where (t.gameObject.name != "Pit") && t.GetComponent<TileManager>().Empty && !t.GetComponent<TileManager>().IsLock() select t).FirstOrDefault();

        if (emptyTile != null)
        {
            AddUnit(type, level, emptyTile, true);
            return true;
        }

        // If no tile is free, the previous popup is removed before the no-space message is shown.
        if (lastErrorMessage != null)
        {
            Destroy(lastErrorMessage);
        }
        lastErrorMessage = Instantiate(GameConstants.Instance.NoSpaceText, InGameGuiManager.Instance.Canvas.transform);
        return false;
    }

    /// <summary>
    /// Used when restoring saved units: it turns a stored tile index back into the tile object.
    /// </summary>
    public void AddUnit(GameConstants.UnitTypes type, int level, int tileIndex, bool save)
    {
        if (gameState != GameStatus.InEditMode) return;
        var toAdd = _tiles[tileIndex];
        AddUnit(type, level, toAdd, save);
    }

    public void AddUnit(GameConstants.UnitTypes type, int level, GameObject tile, bool save)
        
    {
        if (gameState != GameStatus.InEditMode) return;
        GameObject newUnit = null;
        switch (type)
        {
            case GameConstants.UnitTypes.Archer:
                // Archer levels wrap around the prefab list. With 5 prefabs, level 8 uses prefab
                // index 7 % 5 = 2. The other types index the prefab list directly with level - 1.
                newUnit = Instantiate(
                    GameConstants.Instance.Players[0].Units[(level - 1) % GameConstants.Instance.Players[0].Units.Count]);
                break;
            case GameConstants.UnitTypes.Shield:
                newUnit = Instantiate(GameConstants.Instance.Players[1].Units[level - 1]);
                break;
            case GameConstants.UnitTypes.Sleepy:
                newUnit = Instantiate(GameConstants.Instance.Players[2].Units[level - 1]);
                break;
            case GameConstants.UnitTypes.GroundSpike:
                newUnit = Instantiate(GameConstants.Instance.Players[3].Units[level - 1]);
                break;
        }

        var particles = Instantiate(GameConstants.Instance.SpawnParticles);
        // Spawn particles appear slightly above the tile and pushed 10 units along Vector3.back.
        particles.transform.position = tile.transform.position + Vector3.back * 10 + Vector3.up * 0.5f;
        particles.GetComponent<ParticleSystem>().Play();

        newUnit.GetComponent<UnitBase>().Tile = tile;
        tile.GetComponent<TileManager>().Empty = false;
        tile.GetComponent<TileManager>().UnitOnIt = newUnit;
        // The unit is lifted by its own vertical shift and moved 2 units along Vector3.back.
        newUnit.transform.position = tile.transform.position +
                                     Vector3.up * newUnit.GetComponent<UnitBase>().GetVerticalShift +
                                     Vector3.back * 2;

        newUnit.transform.localScale = Vector3.one * 0.6f;

        // The unit is told which tile it occupies, after its Tile field and the tile's occupancy
        // have been set.
        newUnit.GetComponent<UnitBase>().GoToTile(tile);


        // Levels past the Archer prefab count get stats scaled from the last Archer prefab. With 5
        // prefabs and level 8, attack and base health are that prefab's values times 2^(7 % 5) =
        // 4. The check uses the Archer list whatever the unit type.
        if (level - 1 >= GameConstants.Instance.Players[0].Units.Count)
        {
            var unitcontroller = newUnit.GetComponent<UnitBase>();
            unitcontroller.Level = level;
            unitcontroller.AttackPower = GameConstants.Instance.Players[0].Units[
                                             GameConstants.Instance.Players[0].Units.Count - 1]
                                             .GetComponent<UnitBase>().AttackPower *
                                         Mathf.Pow(2,
                                             (level - 1) % GameConstants.Instance.Players[0].Units.Count);
            unitcontroller.BaseHealth = GameConstants.Instance.Players[0].Units[
                                            GameConstants.Instance.Players[0].Units.Count - 1]
                                            .GetComponent<UnitBase>().BaseHealth *
                                        Mathf.Pow(2, (level - 1) % GameConstants.Instance.Players[0].Units.Count);
            unitcontroller.Health = float.MaxValue;
        }

        _players.Add(newUnit);

        // Units restored from saved data skip saving; only new placements are written back.
        if (!save) return;

        SaveAddedUnit(newUnit);
    }

    /// <summary>
    /// Builds a record from the unit's type, level and tile index, appends it to DataManager.Units,
    /// saves to the device and pushes the deck to the server.
    /// </summary>
    public void SaveAddedUnit(GameObject unit)
    {
        var newUnitController = unit.GetComponent<UnitBase>();
        var info = new UnitInfoHolder();
        switch (newUnitController.Type)
        {
            case GameConstants.UnitTypes.Archer:
                info.Type = GameConstants.UnitTypes.Archer;
                break;
            case GameConstants.UnitTypes.Shield:
                info.Type = GameConstants.UnitTypes.Shield;
                break;
            case GameConstants.UnitTypes.Sleepy:
                info.Type = GameConstants.UnitTypes.Sleepy;
                break;
            case GameConstants.UnitTypes.GroundSpike:
                info.Type = GameConstants.UnitTypes.GroundSpike;
                break;
        }

        info.Level = newUnitController.Level;
        info.TileIndex = _tiles.IndexOf(newUnitController.Tile);

        DataManager.Instance.Units.Add(info);
        DataManager.Instance.SaveUnitsInDevice();
        DataManager.Instance.UpdateServerDeck();
    }


    /// <summary>
    /// Moves a unit's saved record from one tile index to another by removing a record built with
    /// the old index and adding one with the new index. Only the device copy is saved here.
    /// </summary>
    public void SaveTileChangeForUnit(GameObject unit, int previousTileIndex, int newTileIndex)
    {
        var controller = unit.GetComponent<UnitBase>();
        var info = new UnitInfoHolder();

        info.Level = controller.Level;
        info.Type = controller.Type;
        info.TileIndex = previousTileIndex;

        DataManager.Instance.Units.Remove(info);

        info.TileIndex = newTileIndex;

        DataManager.Instance.Units.Add(info);
        DataManager.Instance.SaveUnitsInDevice();
    }

    /// <summary>
    /// Removes the saved record matching this unit's type, level and current tile index, then saves
    /// to the device.
    /// </summary>
    public void SaveUnitRemove(GameObject unit)
    {
        var controller = unit.GetComponent<UnitBase>();
        var info = new UnitInfoHolder();

        info.Level = controller.Level;
        info.Type = controller.Type;
        info.TileIndex = _tiles.IndexOf(controller.Tile);

        DataManager.Instance.Units.Remove(info);

        DataManager.Instance.SaveUnitsInDevice();
    }

    private void SpawnEnemies()
    {
        _spawnFinished = false;
        // The coroutine is started by name. Its code up to the first yield runs at once, so the
        // first enemy appears in this same call.
        StartCoroutine("EnemySpawnTimedWithInfo");
    }

    private IEnumerator EnemySpawnTimedWithInfo()
    {
        // The loop runs once per enemy. With enemyInfos of [5, 0, 5], it spawns 10 enemies.
        var total = enemyInfos.Sum();
        for (var i = 0; i < total; i++)
        {
            // Leaving battle mode stops further spawns, but _spawnFinished is still set to true
            // after the loop.
            if (gameState != GameStatus.InBattleMode) break;
            var spawnPos = _spawnPoints[0];
            // Stage 1 always uses spawn point 2. Stage 2 sends its three enemies to points 1, 2
            // and 3 in turn. Later stages pick a random point, since the integer Random.Range
            // excludes its upper bound.
            if (DataManager.Instance.Stage == 1 || DataManager.Instance.Stage == 2)
            {
                if (DataManager.Instance.Stage == 1)
                {
                    spawnPos = _spawnPoints[2];
                }
                else
                {
                    switch (i)
                    {
                        case 0:
                            spawnPos = _spawnPoints[1];
                            break;
                        case 1:
                            spawnPos = _spawnPoints[2];
                            break;
                        case 2:
                            spawnPos = _spawnPoints[3];
                            break;
                    }
                }
            }
            else
            {
                spawnPos = _spawnPoints[Random.Range(0, _spawnPoints.Count)];
            }

            // random adad entekhab she
            var unexhaustedEnemies = new List<int>();

            // Only levels with enemies left can be picked. This list is never empty inside the
            // loop, because total equals the sum of the counts.
            for (var j = 0; j < enemyInfos.Count; j++)
            {
                if (enemyInfos[j] != 0)
                    unexhaustedEnemies.Add(j);
            }

            var index = unexhaustedEnemies[Random.Range(0, unexhaustedEnemies.Count)];

            var normalEnemy = true;

            // Indices within the enemy prefab list spawn the prefab unchanged; higher indices
            // reuse a prefab and scale its stats.
            if (index < GameConstants.Instance.Enemies[0].Units.Count)
            {
                normalEnemy = true;
            }
            else
            {
                normalEnemy = false;
            }

            GameObject newEnemy;
            if (normalEnemy)
            {
                newEnemy = Instantiate(GameConstants.Instance.Enemies[0].Units[index],
                    spawnPos.transform.position + Vector3.down * 0.7f +
                    Vector3.up * Random.Range(-0.1f, 0.2f),
                    new Quaternion(0, 0, 0, 0));
            }
            else
            {
                // Worked example with 5 prefabs and index 7: prefab 7 % 5 = 2, level 8, and attack
                // and base health equal to the last prefab's values times 2^2 = 4. The reward is
                // the last prefab's reward times 2 * floor((7 - 5) / 2) + 1 = 3.
                newEnemy = Instantiate(
                    GameConstants.Instance.Enemies[0].Units[index % GameConstants.Instance.Enemies[0].Units.Count],
                    spawnPos.transform.position + Vector3.down * 0.7f +
                    Vector3.up * Random.Range(-0.1f, 0.2f),
                    new Quaternion(0, 0, 0, 0));
                var enemyController = newEnemy.GetComponent<EnemyBase>();
                enemyController.Level = index + 1;
                enemyController.AttackPower = GameConstants.Instance.Enemies[0].Units[
                                                  GameConstants.Instance.Enemies[0].Units.Count - 1]
                                                  .GetComponent<EnemyBase>().AttackPower *
                                              Mathf.Pow(2, index % GameConstants.Instance.Enemies[0].Units.Count);
                enemyController.BaseHealth = GameConstants.Instance.Enemies[0].Units[
                                                 GameConstants.Instance.Enemies[0].Units.Count - 1]
                                                 .GetComponent<EnemyBase>().BaseHealth *
                                             Mathf.Pow(2, index % GameConstants.Instance.Enemies[0].Units.Count);
                enemyController.Health = float.MaxValue;
                enemyController.Reward = GameConstants.Instance.Enemies[0].Units[
                    GameConstants.Instance.Enemies[0].Units.Count - 1].GetComponent<EnemyBase>().Reward;
                enemyController.Reward *= (2 * Mathf.FloorToInt((index - GameConstants.Instance.Enemies[0].Units.Count) / 2f)) + 1;
            }


            newEnemy.transform.position += Vector3.up * 0.5f;
            _enemies.Add(newEnemy);
            // The spawned level's remaining count goes down by one, so each level yields exactly
            // its counted number of enemies.
            enemyInfos[index]--;

            // Enemies are spaced 0.4 seconds apart.
            yield return new WaitForSeconds(0.4f);
        }

        _spawnFinished = true;
        yield return null;
    }


    /// <summary>
    /// Caches the end checker and rebuilds the player units from saved records without saving them
    /// again. The lists are recreated, so any earlier references are dropped.
    /// </summary>
    public void BattleSceneLoadData()
    {
        _endChecker = EndChecker.Instance;
        _players = new List<GameObject>();
        _enemies = new List<GameObject>();
        foreach (var x in DataManager.Instance.Units)
        {
            AddUnit(x.Type, x.Level, x.TileIndex, false);
        }
    }

    public void LoadTiles()
    {
        _tiles.Clear();
        for (var i = 0; i < groundTiles.transform.childCount; i++)
        {
            _tiles.Add(groundTiles.transform.GetChild(i).gameObject);
            // Tiles from the eleventh child on start locked, except Pit tiles. Owned items whose
            // names contain "Tile" then unlock the tile whose index equals the item's level.
            if (i >= 10 && _tiles[i].name != "Pit")
            {
                _tiles[i].GetComponent<TileManager>().Lock();
            }
        }

        _tiles.OrderBy(x => x.transform.position.x).ThenBy(y => y.transform.position.y);
        var unlockedTiles = DataManager.Instance.UserItems.FindAll(x => x.name.Contains("Tile"));
        foreach (var unlockedTile in unlockedTiles)
        {
            _tiles[unlockedTile.level].GetComponent<TileManager>().Unlock();
        }
    }

    public void LoadButtons()
    {
        UI.BuyButtonsManager.Instance.InitCards();
    }

    public void LoadSpawnPoints()
    {
        _spawnPoints.Clear();
        for (var i = 0; i < spawnPointsParent.transform.childCount; i++)
        {
            _spawnPoints.Add(spawnPointsParent.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Turns the stage number into an enemy bitmask. Stages 1 and 2 ignore the mask and get a
    /// single level-0 entry of 1 or 3 enemies.
    /// </summary>
    void ArrangeEnemies()
    {
        enemyInfos = new List<int>();
        var stage = DataManager.Instance.Stage;
        long enemies = 0;
        if (stage <= GameConstants.Instance.EnemyLevelsList.Count)
        {
            enemies = GameConstants.Instance.EnemyLevelsList[stage - 1];
        }
        else
        {
            // Past the end of the list, each further stage adds 511 to the last entry. With a list
            // of 10 entries, stage 12 gets last + 2 * 511.
            enemies = (GameConstants.Instance.EnemyLevelsList[GameConstants.Instance.EnemyLevelsList.Count - 1] + (stage - GameConstants.Instance.EnemyLevelsList.Count) * 511);
        }


        // Each set bit in the mask becomes a level with 5 enemies. With enemies = 11, binary 1011,
        // the bits are [true, true, false, true], which gives enemyInfos = [5, 5, 0, 5].
        var enemyCounts = ComputeSoldiers(enemies);
        if (stage > 2)
        {
            foreach (var enemyCount in enemyCounts)
            {
                enemyInfos.Add(enemyCount ? 5 : 0);
            }
        }
        else
        {
            enemyInfos.Add(stage == 1 ? 1 : 3);
        }
    }

    /// <summary>
    /// Returns the binary digits of n, least significant first, as booleans. The remainder of each
    /// halving is checked against 1. For n = 0, the result is a single false.
    /// </summary>
    List<bool> ComputeSoldiers(long n)
    {
        List<bool> bits = new List<bool>();
        var prev = n;
        var curr = n;
        while (true)
        {
            curr /= 2;
            bits.Add(((prev - (2 * curr)) == 1));
            if (curr == 0)
            {
                break;
            }

            prev = curr;
        }

        return bits;
    }
}
