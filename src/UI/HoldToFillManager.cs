/*
 * Runs the hold-to-fill purchase: while a card is held it highlights every free tile and ramps up
 * a hold sound, and once the hold time is reached it buys one unit per highlighted tile.
 * BuyButtonCard.OnMouseDrag calls InstantiateHighlights, then SetHoldingTime each frame, then
 * Fill, and Released ends the effects. Released leaves _selectedTiles intact, so Fill can call it
 * first and still use the tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace UI
{
public class HoldToFillManager : MonoBehaviourSingleton<HoldToFillManager>
{
    List<GameObject> _selectedTiles = new List<GameObject>();
    List<ParticleSystem> _highlights = new List<ParticleSystem>();
    List<ParticleSystem> _sparks = new List<ParticleSystem>();

    /// <summary>
    /// Seconds a card must be held; compared with the time the card accumulates.
    /// </summary>
    public float totalHoldTimeToFill = 2f;

    [SerializeField] private AudioSource holdSound;

    public bool SetHoldingTime(float time)
    {
        if (time < totalHoldTimeToFill)
        {
            // Volume rises linearly: 0.5 s of 2 s gives 0.25.
            holdSound.volume = time / totalHoldTimeToFill;
            return false;
        }

        return true;
    }

    public void Fill(int level, GameConstants.UnitTypes unitType, int price)
    {
        Released();

        if (_selectedTiles.Count == 0)
        {
            if (GameManager.Instance.lastErrorMessage != null)
                Destroy(GameManager.Instance.lastErrorMessage);
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoSpaceText,
                InGameGuiManager.Instance.Canvas.transform);
            return;
        }

        // The coin check covers every tile at once. Example: 4 tiles at 30 need 120 coins; with
        // 100 coins nothing is bought and the no-money message appears.
        int totalPrice = _selectedTiles.Count * price;
        if (DataManager.Instance.Coin >= totalPrice)
        {
            foreach (var tile in _selectedTiles)
            {
                // Each selected tile leads to one AddUnit call; coins are deducted per success, so
                // failed placements are not charged.
                if (GameManager.Instance.AddUnit(unitType, level))
                {
                    MissionManager.Instance.BoughtUnit();
                    DataManager.Instance.Coin -= price;


                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coin",
                        price, "Unit",
                        "AddLvl" + (level) + (unitType == GameConstants.UnitTypes.Archer ? "Unit" : "UnitShield"));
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

    public void InstantiateHighlights()
    {
        _selectedTiles = new List<GameObject>();
        foreach (var tile in GameManager.Instance.Tiles)
        {
            // Tiles named "Pit" never qualify; other tiles qualify only when empty and not locked.
            if (tile.name == "Pit") continue;
            var m = tile.GetComponent<TileManager>();
            if (m.Empty && !m.IsLock())
                _selectedTiles.Add(tile);
        }


        _highlights = new List<ParticleSystem>();
        _sparks = new List<ParticleSystem>();
        foreach (var tile in _selectedTiles)
        {
            var h = Instantiate(GameConstants.Instance.holdTileHighlightParticle, tile.transform.position, Quaternion.identity);
            _highlights.Add(h.GetComponent<ParticleSystem>());
            h = Instantiate(GameConstants.Instance.holdTileSparkParticle, tile.transform.position, Quaternion.identity);
            _sparks.Add(h.GetComponent<ParticleSystem>());
        }
    }

    private void DeleteParticles()
    {
        foreach (var h in _highlights)
        {
            var main = h.main;
            // Turning off looping lets each effect finish its current cycle instead of stopping
            // abruptly; the lists are then replaced, so later calls don't touch these systems.
            main.loop = false;
        }
        _highlights = new List<ParticleSystem>();
        foreach (var h in _sparks)
        {
            var main = h.main;
            main.loop = false;
        }
        _sparks = new List<ParticleSystem>();
    }
    
    public void Released()
    {
        holdSound.volume = 0;
        DeleteParticles();
    }
}
}
