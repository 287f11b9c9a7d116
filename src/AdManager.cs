/*
 * Runs the rewarded-ad cycle behind the in-game ad button, drawing ads from Tapsell and
 * ironSource. Start sets up both networks, marks the button available and keeps a Tapsell ad
 * requested, and ActivateAd shows an ad only while the status is Available. A completed reward
 * from either network activates the chosen power-up, sets the status to Active and starts
 * AdTimeManager. AdTimeManager counts down the power-up and then a cooldown before making a new
 * power-up available. The _useIronSrc and _noNetwork flags, set by the Tapsell request callbacks,
 * decide which network ShowAd uses or whether it shows a no-internet error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TapsellSDK;
using UnityEngine.UI;
using UPersian.Utils;

public class AdManager : MonoBehaviour
{
    public static AdManager Instance;
    private TapsellAd _ad;
    private bool _useIronSrc;
    
    public enum Status
    {
        Available,
        Active,
        UnAvailable
    }

    /// <summary>
    /// Available lets ActivateAd show an ad. Active covers the power-up countdown and UnAvailable
    /// the cooldown, and taps are ignored during both.
    /// </summary>
    private Status _status;
    /// <summary>
    /// Set true only by the Tapsell no-network callback; while it is true, ShowAd shows an error
    /// popup instead of any ad.
    /// </summary>
    private bool _noNetwork;

    public Status Stat
    {
        get => _status;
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
    }

    private void Start()
    {
        Tapsell.Initialize("YOUR_TAPSELL_APP_KEY");
        RequestAd();
        // Only a fully watched Tapsell ad grants the reward; RewardedVideoAdRewardedEvent runs the
        // same steps for ironSource.
        Tapsell.SetRewardListener((result) =>
        {
            if (result.completed)
            {
                PowerUpManager.Instance.ActivatePowerUp();
                _status = Status.Active;
                AdButtonManager.Instance.UnAvailable();
                // The coroutine is started by name, so renaming AdTimeManager would leave this
                // call finding no coroutine.
                StartCoroutine("AdTimeManager");
                MissionManager.Instance.WatchedAd();
            }
        });
        
        IronSource.Agent.init ("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO);
        
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        
        // The button is offered as soon as the game starts, whether or not an ad has loaded yet.
        AdAvailable();
        
        IronSource.Agent.validateIntegration();
    }

    /// <summary>
    /// Asks Tapsell for an ad and records the outcome in the flags. An ad clears _useIronSrc, while
    /// no ad or an error sets it. No network sets both flags, and the last callback clears
    /// _noNetwork and requests again.
    /// </summary>
    private void RequestAd()
    {
        Tapsell.RequestAd("YOUR_TAPSELL_ZONE_ID", false,
            (result) =>
            {
                // An ad that arrives while the power-up or cooldown timer runs leaves the status to
                // AdAvailable at the timer's end.
                if (_status != Status.Active && _status != Status.UnAvailable) _status = Status.Available;
                _noNetwork = false;
                _useIronSrc = false;
                _ad = result;
            },
            (zoneId) =>
            {
                _noNetwork = false;
                _useIronSrc = true;
            }, (error) =>
            {
                Debug.Log(error.message);
                _noNetwork = false;
                _useIronSrc = true;
            },
            (zoneId) =>
            {
                _noNetwork = true;
                _useIronSrc = true;
            },
            (TapsellAd result) =>
            {
                _noNetwork = false;
                RequestAd();
            });
    }

    /// <summary>
    /// Picks a network by the flags. With a Tapsell ad in hand, Random.Range(0, 100) returns 0 to
    /// 99 and only 51 to 99 go to Tapsell, so Tapsell gets 49 of 100 tries and ironSource gets 51.
    /// </summary>
    private void ShowAd()
    {
        if (!_noNetwork)
        {
            // Until the first Tapsell ad has arrived there is none to show, so ironSource shows one.
            if (_useIronSrc || _ad == null)
            {
                IronSource.Agent.showRewardedVideo();
            }
            else
            {
                var i = UnityEngine.Random.Range(0, 100);
                if (i > 50)
                {
                    var showOptions = new TapsellShowOptions();
                    showOptions.backDisabled = false;
                    showOptions.immersiveMode = true;
                    showOptions.rotationMode = TapsellShowOptions.ROTATION_UNLOCKED;
                    showOptions.showDialog = true;

                    Tapsell.ShowAd(_ad, showOptions);
                    // A shown Tapsell ad is spent, so another is requested at once.
                    RequestAd();
                }
                else
                {
                    IronSource.Agent.showRewardedVideo();
                }
            }
        }
        else
        {
            // Replaces any earlier error popup so that repeated taps don't stack copies on the
            // canvas.
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }

            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.NoInternetError, InGameGuiManager.Instance.Canvas.transform, true);
        }
    }
    
    /// <summary>
    /// Runs about 120 seconds of power-up and then 180 seconds of cooldown, updating the timer once
    /// a second. Get3Gem skips the first stage and goes straight to the cooldown.
    /// </summary>
    private IEnumerator AdTimeManager()
    {
        InGameGuiManager.Instance.AdButton.GetComponent<AdButtonManager>().ShowTimer();
        
        if (PowerUpManager.Instance.ActivePowerUp != PowerUpManager.PowerUpType.Get3Gem)
        {
            var t = 0;
            while (t < 120)
            {
                t++;
                
                // Shows the time left as m:ss. At t = 1, 119 seconds remain, so m = 1 and s = 59,
                // giving 1:59; at t = 111, s = 9 is padded to 0:09.
                var m = (120 - t)/60; 
                var s = (120 - t)%60;
                
                AdButtonManager.Instance.AdTimer.text = s < 10 ? $"{m}:0{s}" : $"{m}:{s}";
                yield return new WaitForSeconds(1f);
            }
        }
        
        // The power-up ends before the cooldown starts, and the button shows as unavailable
        // throughout.
        PowerUpManager.Instance.DeActivePowerUp();
        AdUnAvailable();
        
        var d = 0;
        while (d < 180)
        {
            d++;
            // Same m:ss format, starting at 2:59 and reaching 0:00 on the last tick.
            var m = (180-d)/60; 
            var s = (180-d)%60;
            if (s < 10)
            {
                InGameGuiManager.Instance.AdButton.GetComponent<AdButtonManager>().AdTimer.text = $"{m}:0{s}";
            }
            else
            {
                InGameGuiManager.Instance.AdButton.GetComponent<AdButtonManager>().AdTimer.text = $"{m}:{s}";
            }
            yield return new WaitForSeconds(1f);
        }
        // A fresh ad is requested before the button returns, and AdAvailable then picks the next
        // power-up.
        RequestAd();
        AdAvailable();
    }

    /// <summary>
    /// Chooses the next power-up first, because the label below is picked from ActivePowerUp. A
    /// type not in the switch leaves the previous label in place.
    /// </summary>
    private void AdAvailable()
    {
        PowerUpManager.Instance.ChoosePowerUp();
        _status = Status.Available;
        AdButtonManager.Instance.Available();
        switch (PowerUpManager.Instance.ActivePowerUp)
        {
            case PowerUpManager.PowerUpType.Get3Gem:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("3 الماس");
                break;
            case PowerUpManager.PowerUpType.StrongPlayers:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("قدرت بیشتر");
                break;
            case PowerUpManager.PowerUpType.WeakEnemies:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("دشمن ضعیف");
                break;
            case PowerUpManager.PowerUpType.DoubleCoinDrop:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("سکه 2 برابر");
                break;
            case PowerUpManager.PowerUpType.HalfPriceUnits:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("نصف قیمت");
                break;
            case PowerUpManager.PowerUpType.HalfEnemyHp:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("دشمن مردنی");
                break;
            case PowerUpManager.PowerUpType.DoublePlayerHp:
                AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("جون بیشتر");
                break;
        }
        // Collapses the timer area, which also clears its text.
        AdButtonManager.Instance.HideTimer();
    }

    private void AdUnAvailable()
    {
        _status = Status.UnAvailable;
        AdButtonManager.Instance.UnAvailable();
        AdButtonManager.Instance.AdStatus.text = UPersianUtils.RtlFix("ناموجود");
    }

    /// <summary>
    /// Called by the button; it does nothing while a power-up or cooldown is running.
    /// </summary>
    public void ActivateAd()
    {
        if (_status == Status.Available)
        {
            ShowAd();   
        }
    }

    private void OnApplicationPause(bool isPaused) 
    {
        // Forwards pause and resume to ironSource, as its SDK requires.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    private void RewardedVideoAdOpenedEvent() 
    {
    
    }
    
    private void RewardedVideoAdClosedEvent() 
    {

    }
    
    private void RewardedVideoAvailabilityChangedEvent(bool available)
    {

    }
    
    private void RewardedVideoAdStartedEvent() 
    {

    }

    private void RewardedVideoAdEndedEvent() 
    {

    }

    /// <summary>
    /// ironSource's reward path, running the same steps as the completed Tapsell callback.
    /// </summary>
    private void RewardedVideoAdRewardedEvent(IronSourcePlacement placement) 
    {
        PowerUpManager.Instance.ActivatePowerUp();
        _status = Status.Active;
        InGameGuiManager.Instance.AdButton.GetComponent<AdButtonManager>().UnAvailable();
        StartCoroutine("AdTimeManager");
        MissionManager.Instance.WatchedAd();
    }
    
    private void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {

    }
}
