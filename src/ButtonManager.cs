/*
 * Routes UI button presses to panel toggles, gem purchases, audio toggles, ads and stage control,
 * and tracks the one open panel in _activePanel so Escape can close it. Each Open method shows a
 * panel on InGameGuiManager, sets its shared panelActive flag and records the panel. The matching
 * Deactive method hides the panel and resets both. Tutorial lock flags gate many of these actions.
 * Gem purchases deduct gems, save them on the device and the server, log analytics events, and
 * start coroutines that spawn and animate currency pickups.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityLib;
using ArabicSupport;
using Fennera;
using OneSignalSDK;
using System.Collections.Generic;
using DG.Tweening;

public class ButtonManager : MonoBehaviourSingleton<ButtonManager>
{
    /// <summary>
    /// Chooses which prefab GenerateReward spawns and which collect call HandleCurrency makes; only
    /// those two coroutines use it.
    /// </summary>
    private enum CurrencyType
    {
        Gem,
        Coin
    }

    /// <summary>
    /// Names the panel Escape should close. Only one panel is tracked, so opening a panel
    /// overwrites whatever was recorded before.
    /// </summary>
    public enum ActivePanel
    {
        None,
        LeaderBoard,
        Shop,
        Settings,
        Credits,
        ConfirmPanel,
        EditNamePanel,
        MissionsPanel,
        PurchaseButtonPanel,
        ExitConfirmPanel
    }
    private ActivePanel _activePanel = ActivePanel.None;
    /// <summary>
    /// Lets other scripts read or overwrite the tracked panel directly, without touching
    /// panelActive or any panel's visibility.
    /// </summary>
    public ActivePanel ActivePanelValue
    {
        get
        {
            return _activePanel;
        }
        set
        {
            _activePanel = value;
        }
    }
    #region Logic
    /// <summary>
    /// Polls each frame for Escape being released. Escape is ignored during the tutorial, and also
    /// while the exit confirmation is showing, so a second press neither closes nor reopens it.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            //Tuto
            if (Tutorial.TutorialManager.Instance.TutorialActive)
                return;

            if (_activePanel != ActivePanel.ExitConfirmPanel)
            {
                DeactiveActivePanelOnBackPressed();
            }
        }
    }
    #region Deactives
    /// <summary>
    /// Closes whichever panel is tracked; with nothing open, Escape instead asks whether to quit.
    /// ExitConfirmPanel has no case because Update never calls this while it is tracked.
    /// </summary>
    private void DeactiveActivePanelOnBackPressed()
    {
        switch (_activePanel)
        {
            case ActivePanel.Credits:
                DeactiveCredits();
                break;

            case ActivePanel.None:
                OpenExitConfirmPanel();
                break;

            case ActivePanel.Settings:
                DeactiveSettings();
                break;

            case ActivePanel.Shop:
                DeactiveShop();
                break;

            case ActivePanel.ConfirmPanel:
                DeactiveConfirmPanel();
                break;

            case ActivePanel.LeaderBoard:
                DeactiveLeaderBoard();
                break;

            case ActivePanel.MissionsPanel:
                DeactiveMissionsPanel();
                break;

            case ActivePanel.EditNamePanel:
                DeactiveEditNamePanel();
                break;

            case ActivePanel.PurchaseButtonPanel:
                DeactivePurchaseButtonPanel();
                break;
        }
    }
    /// <summary>
    /// Hides the quit prompt and clears both the tracked panel and the shared panelActive flag, the
    /// same reset each Deactive method performs.
    /// </summary>
    public void DeactiveExitConfirmPanel()
    {
        InGameGuiManager.Instance.ExitConfirmPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveLeaderBoard()
    {
        InGameGuiManager.Instance.LeaderBoardPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveCredits()
    {
        InGameGuiManager.Instance.CreditsPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    /// <summary>
    /// Returns early while the tutorial locks UI buttons, which also stops Escape from closing this
    /// panel during that time.
    /// </summary>
    public void DeactivePurchaseButtonPanel()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.PurchaseButtonPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveSettings()
    {
        InGameGuiManager.Instance.SettingsPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        // Undoes the pause set by OpenSettings; this method is the only place here that restores
        // timeScale to 1.
        Time.timeScale = 1;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveConfirmPanel()
    {
        InGameGuiManager.Instance.ConfirmGoToShopPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveEditNamePanel()
    {
        InGameGuiManager.Instance.EditNamePanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveMissionsPanel()
    {
        // Same tutorial lock as the purchase panel, so Escape cannot close missions while UI
        // buttons are locked.
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.MissionsPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    public void DeactiveShop()
    {
        InGameGuiManager.Instance.ShopPanel.SetActive(false);
        InGameGuiManager.Instance.panelActive = false;
        _activePanel = ActivePanel.None;
    }
    #endregion
    #region Opens
    /// <summary>
    /// Opens the shop and covers it with the wait screen. The snap to the gem section runs inside
    /// the Load callback, so it happens only after loading completes, and the wait screen is
    /// removed at the same point.
    /// </summary>
    public void OpenShopAndScrollToGem()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.ShopPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.Shop;

        UI.WaitScreen.Instance.Active();
        UI.ShopVisualHandler.Instance.Load(() =>
        {
            UI.ShopVisualHandler.Instance.SnapToGemSection();
            UI.WaitScreen.Instance.Deactive();
        });
    }
    /// <summary>
    /// Same sequence as OpenShopAndScrollToGem, but snaps to the coin section.
    /// </summary>
    public void OpenShopAndScrollToCoin()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.ShopPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.Shop;

        UI.WaitScreen.Instance.Active();
        UI.ShopVisualHandler.Instance.Load(() =>
        {
            UI.ShopVisualHandler.Instance.SnapToCoinSection();
            UI.WaitScreen.Instance.Deactive();
        });
    }
    public void EditNameDone()
    {
        // Reads the text typed into NamePanel's InputField; an empty entry is stored as it is.
        string newName = InGameGuiManager.Instance.NamePanel.GetComponent<InputField>().text;
        DataManager.Instance.UserName = newName;
        // Mirrors the new name into the settings label so the settings panel shows it without
        // reopening.
        InGameGuiManager.Instance.NameInSettings.text = newName;
        DeactiveEditNamePanel();
    }
    public void OpenExitConfirmPanel()
    {
        InGameGuiManager.Instance.ExitConfirmPanel.SetActive(true);
        // Recording ExitConfirmPanel makes Update ignore further Escape presses until
        // DeactiveExitConfirmPanel runs.
        _activePanel = ActivePanel.ExitConfirmPanel;
        InGameGuiManager.Instance.panelActive = true;
    }
    public void ExitApp()
    {
        Application.Quit();
    }
    public void OpenMissionsPanel()
    {
        // Gated by LockMissions rather than LockUiButtons, so the tutorial can block missions
        // separately from other buttons.
        if (Tutorial.TutorialManager.Instance.LockMissions)
            return;

        InGameGuiManager.Instance.MissionsPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.MissionsPanel;
    }
    public void OpenNamePanel()
    {
        InGameGuiManager.Instance.EditNamePanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.EditNamePanel;
    }
    public void OpenLeaderBoard()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.LeaderBoardPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        // Both leaderboard lists are refilled each time the panel opens.
        LeaderBoardManager.FillLeaderBoard();
        LeaderBoardManager.FillMyLeaderBoard();
        _activePanel = ActivePanel.LeaderBoard;
    }
    public void OpenConfirmPanel()
    {
        InGameGuiManager.Instance.ConfirmGoToShopPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.ConfirmPanel;
    }
    public void OpenSettings()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        InGameGuiManager.Instance.SettingsPanel.SetActive(true);
        // Refreshes the name label from stored data each time settings open.
        InGameGuiManager.Instance.NameInSettings.text = DataManager.Instance.UserName;
        InGameGuiManager.Instance.panelActive = true;

        _activePanel = ActivePanel.Settings;
        // Pauses scaled time while settings are open; coroutines waiting on WaitForSeconds, such
        // as GenerateReward, stall until DeactiveSettings sets timeScale back to 1.
        Time.timeScale = 0;
    }
    public void OpenCredits()
    {
        InGameGuiManager.Instance.CreditsPanel.SetActive(true);
        InGameGuiManager.Instance.panelActive = true;
        _activePanel = ActivePanel.Credits;
    }
    #endregion
    /// <summary>
    /// Opens external pages in the browser or store; these buttons have no tutorial lock.
    /// </summary>
    public void Instagram()
    {
        Application.OpenURL("https://instagram.com/sample_team_page");
    }
    public void PaperWar()
    {
        Application.OpenURL("market://details?id=com.Fennera.paperWar");
    }
    public void Telegram()
    {
        Application.OpenURL("https://t.me/FenneraStudio");
    }
    /// <summary>
    /// Trades 10 gems for 2000 coins. The gems are subtracted first, then saved on the device and
    /// sent to the server. The coins arrive as ten pickups of 200 each through GenerateReward, and
    /// analytics records the gem sink and coin source under the same item id.
    /// </summary>
    public void BuyCoin1()
    {
        if (DataManager.Instance.Gem >= 10)
        {
            DataManager.Instance.Gem -= 10;
            StartCoroutine(GenerateReward(Vector3.zero, CurrencyType.Coin, 2000));
            DataManager.Instance.SaveGemInDevice();
            DataManager.Instance.UpdateServerGem();
            
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gem", 10, "Coin1", "BuyCoin1");
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", 2000, "Coin1", "BuyCoin1");
        }
        else
        {
            // Destroys the previous error message before spawning a new one, so only the latest
            // no-gem notice stays on the canvas.
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoGemText, InGameGuiManager.Instance.Canvas.transform);
        }
    }
    /// <summary>
    /// Same flow as BuyCoin1 at 100 gems for 200000 coins, spawned as ten pickups of 20000.
    /// </summary>
    public void BuyCoin2()
    {
        if (DataManager.Instance.Gem >= 100)
        {
            DataManager.Instance.Gem -= 100;
            StartCoroutine(GenerateReward(Vector3.zero, CurrencyType.Coin, 200000));
            DataManager.Instance.SaveGemInDevice();
            DataManager.Instance.UpdateServerGem();

            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gem", 100, "Coin2", "BuyCoin2");
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", 200000, "Coin2", "BuyCoin2");
        }
        else
        {
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoGemText, InGameGuiManager.Instance.Canvas.transform);
        }
    }
    /// <summary>
    /// Same flow at 1000 gems for 20000000 coins, spawned as ten pickups of 2000000.
    /// </summary>
    public void BuyCoin3()
    {
        if (DataManager.Instance.Gem >= 1000)
        {
            DataManager.Instance.Gem -= 1000;
            StartCoroutine(GenerateReward(Vector3.zero, CurrencyType.Coin, 20000000));
            DataManager.Instance.SaveGemInDevice();
            DataManager.Instance.UpdateServerGem();

            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gem", 1000, "Coin3", "BuyCoin3");
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", 20000000, "Coin3", "BuyCoin3");
        }
        else
        {
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoGemText, InGameGuiManager.Instance.Canvas.transform);
        }
    }
    /// <summary>
    /// Buys the item shown in the purchase panel when its price is at most the gem balance, so an
    /// exact match succeeds. Names containing BuyButton go to BuyButtonsManager, and an item named
    /// exactly Tile is bought here. Any other name only closes the panel. If gems are short, the
    /// panel closes and the go-to-shop prompt opens.
    /// </summary>
    public void PurchasePanelDone()
    {
        if (InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Price <= DataManager.Instance.Gem)
        {
            if (InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item.name.Contains("BuyButton"))
            {
                UI.BuyButtonsManager.Instance.BuyButton();
            }
            else if (InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item.name == "Tile")
            {
                // The tile's level doubles as its index into GameManager.Tiles, so it must be in
                // range.
                DataManager.Instance.UserItems.Add(InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item);
                DataManager.Instance.SaveItemsInDevice();
                GameManager.Instance.Tiles[InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item.level].GetComponent<TileManager>().BuyDone();

                DataManager.Instance.Gem -= InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Price;

                // The label groups five levels per column: if level is an int, level 7 gives
                // BuyTile7Col2 because 7 / 5 + 1 = 2.
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gem", InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Price, "Tile", "BuyTile" + InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item.level + "Col" + (InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().Item.level / 5 + 1));

                DataManager.Instance.SaveGemInDevice();
                DataManager.Instance.UpdateServerItems();
                DataManager.Instance.UpdateServerGem();
            }
            // Hides the panel directly rather than through DeactivePurchaseButtonPanel, so the
            // tutorial lock cannot keep it open after a purchase.
            InGameGuiManager.Instance.PurchaseButtonPanel.SetActive(false);
            InGameGuiManager.Instance.panelActive = false;
            _activePanel = ActivePanel.None;
        }
        else
        {
            DeactivePurchaseButtonPanel();
            OpenConfirmPanel();
        }
    }
    public void SwitchMusic()
    {
        // The slider calls AdjustMusicVolume, which sets the music's AudioSource and saves the value.
        var slider = InGameGuiManager.Instance.MusicSlider.GetComponent<Slider>();
        // A value of 0.0001 counts as muted. Muting sets exactly that value, so the next press
        // restores full volume 1 and turns the button white again.
        if (slider.value <= 0.0001f)
        {
            InGameGuiManager.Instance.MusicSwitchButton.GetComponent<Image>().color = Color.white;
            slider.value = 1f;
        }
        else
        {
            InGameGuiManager.Instance.MusicSwitchButton.GetComponent<Image>().color = Color.black;
            slider.value = 0.0001f;
        }
    }
    /// <summary>
    /// Toggles effects from SFXManager.Mute and keeps the button colour, the effects slider and the
    /// saved sfx and sfxVolume preferences in step. Muting uses 0.0001 rather than 0, matching the
    /// music toggle.
    /// </summary>
    public void SwitchSfx()
    {
        if (SFXManager.Instance.Mute)
        {
            InGameGuiManager.Instance.SfxSwitchButton.GetComponent<Image>().color = Color.white;
            PlayerPrefs.SetInt("sfx", 1);
            SFXManager.Instance.Mute = false;
            SFXManager.Instance.SetVolume(1f);
            InGameGuiManager.Instance.SfxSlider.GetComponent<Slider>().value = 1f;
            PlayerPrefs.SetFloat("sfxVolume", 1f);
        }
        else
        {
            InGameGuiManager.Instance.SfxSwitchButton.GetComponent<Image>().color = Color.black;
            PlayerPrefs.SetInt("sfx", 0);
            SFXManager.Instance.SetVolume(0.0001f);
            SFXManager.Instance.Mute = true;
            InGameGuiManager.Instance.SfxSlider.GetComponent<Slider>().value = 0.0001f;
            PlayerPrefs.SetFloat("sfxVolume", 0.0001f);
        }
    }
    public void AdjustMusicVolume()
    {
        float value = InGameGuiManager.Instance.MusicSlider.GetComponent<Slider>().value;
        // Looks up the object named BGMusic on every change; if no such object exists, the
        // GetComponent call throws.
        GameObject.Find("BGMusic").GetComponent<AudioSource>().volume = value;
        DataManager.Instance.MusicValue = value;
        DataManager.Instance.SaveMusicInDevice();
    }
    public void ShowAd()
    {
        if (Tutorial.TutorialManager.Instance.LockUiButtons)
            return;

        // Hands off to AdManager unless the tutorial locks UI buttons.
        AdManager.Instance.ActivateAd();
    }
    public void StartStage()
    {
        // Starting and forfeiting a stage share the LockStartStage gate.
        if (Tutorial.TutorialManager.Instance.LockStartStage)
            return;

        GameManager.Instance.StartStage();
    }
    public void ForfeitStage()
    {
        if (Tutorial.TutorialManager.Instance.LockStartStage)
            return;

        GameManager.Instance.ForfeitStage();
    }
    #endregion
    /// <summary>
    /// Spawns currency pickups near startPos, 0.1 s apart. For coins, amount is split into pickups
    /// of amount / 10, so 2000 gives ten pickups of 200 and the loop ends when remaining reaches 0.
    /// For gems, one pickup is spawned per unit. Each pickup gets its own HandleCurrency coroutine.
    /// </summary>
    private IEnumerator GenerateReward(Vector3 startPos, CurrencyType currency, int amount)
    {
        int remaining = amount;
        int value = amount / 10;

        switch (currency)
        {
            case CurrencyType.Coin:
                while (remaining > 0)
                {
                    remaining -= value;
                    // A random offset of up to 0.6 units on each axis keeps the pickups from
                    // stacking.
                    var obj = Instantiate(GameConstants.Instance.UiCoin, startPos + Vector3.right * Random.Range(-0.6f, 0.6f) + Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);
                    // Each coin pickup carries its share of the amount, here 200 when 2000 is
                    // rewarded.
                    obj.GetComponent<UICurrency>().value = value;
                    StartCoroutine(HandleCurrency(obj, currency));
                    yield return new WaitForSeconds(0.1f);
                }
                break;
            case CurrencyType.Gem:
                while (remaining > 0)
                {
                    remaining--;
                    var obj = Instantiate(GameConstants.Instance.Gem, startPos + Vector3.right * Random.Range(-0.6f, 0.6f) + Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);
                    StartCoroutine(HandleCurrency(obj, currency));
                    yield return new WaitForSeconds(0.1f);
                }
                break;
        }
    }
    /// <summary>
    /// Moves the pickup down 0.01 units per frame for 30 frames, 0.3 units in total, then triggers
    /// its collect behaviour. Gem pickups need a HardCurrency component and coin pickups a
    /// UICurrency component.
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
            case CurrencyType.Gem:
                obj.GetComponent<HardCurrency>().Collect();
                break;
            case CurrencyType.Coin:
                obj.GetComponent<UICurrency>().Collect(true);
                break;
        }
    }
}
