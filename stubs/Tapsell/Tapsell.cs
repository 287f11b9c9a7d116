// Stand-in for the Tapsell ads SDK (not available here): a requested ad arrives on the next frame and
// every shown ad plays to its end; nothing is downloaded or displayed.
using System;

namespace TapsellSDK
{
    public class TapsellAd
    {
        private static int _nextId = 1;

        public string adId;
        public string zoneId;

        public TapsellAd(string zoneId)
        {
            this.zoneId = zoneId;
            adId = "stand-in-ad-" + _nextId++;
        }
    }

    public class TapsellError
    {
        public string message;
    }

    public class TapsellShowOptions
    {
        public const int ROTATION_UNLOCKED = 3;

        public bool backDisabled = false;
        public bool immersiveMode = false;
        public int rotationMode = ROTATION_UNLOCKED;
        public bool showDialog = false;
    }

    public class TapsellAdFinishedResult
    {
        public bool completed;
    }

    public static class Tapsell
    {
        private static Action<TapsellAdFinishedResult> _rewardListener;

        /// <summary>Test hook: while set, RequestAd answers onNoNetwork(zoneId).</summary>
        public static bool NoNetwork;

        /// <summary>Test hook: while set (and NoNetwork is not), RequestAd answers onNoAdAvailable(zoneId).</summary>
        public static bool NoAd;

        public static void Initialize(string appKey)
        {
            Console.WriteLine("[Tapsell] Initialize " + appKey);
        }

        /// <summary>
        /// Answers on the next frame, as from the network: onNoNetwork or onNoAdAvailable under the
        /// test hooks, otherwise onAdAvailable with a new ad. The ad never expires, so onExpiring is
        /// never called.
        /// </summary>
        public static void RequestAd(string zoneId, bool cached,
            Action<TapsellAd> onAdAvailable,
            Action<string> onNoAdAvailable,
            Action<TapsellError> onError,
            Action<string> onNoNetwork,
            Action<TapsellAd> onExpiring)
        {
            UnityEngine.EngineHost.NextFrame(() =>
            {
                if (NoNetwork)
                {
                    Console.WriteLine("[Tapsell] RequestAd " + zoneId + ": no network");
                    onNoNetwork?.Invoke(zoneId);
                    return;
                }

                if (NoAd)
                {
                    Console.WriteLine("[Tapsell] RequestAd " + zoneId + ": no ad available");
                    onNoAdAvailable?.Invoke(zoneId);
                    return;
                }

                var ad = new TapsellAd(zoneId);
                Console.WriteLine("[Tapsell] RequestAd " + zoneId + ": ad available (" + ad.adId + ")");
                onAdAvailable?.Invoke(ad);
            });
        }

        /// <summary>
        /// Plays the ad to its end: writes one line and, on the next frame (after ShowAd has
        /// returned, as from the ad's own screen), tells the reward listener (the one set last)
        /// that the view was completed.
        /// </summary>
        public static void ShowAd(TapsellAd ad, TapsellShowOptions showOptions)
        {
            Console.WriteLine("[Tapsell] ShowAd " + ad.adId + " (zone " + ad.zoneId + "): played to the end");
            UnityEngine.EngineHost.NextFrame(() => _rewardListener?.Invoke(new TapsellAdFinishedResult { completed = true }));
        }

        public static void SetRewardListener(Action<TapsellAdFinishedResult> listener)
        {
            _rewardListener = listener;
        }
    }
}
