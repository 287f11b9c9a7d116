// Stand-in for the Tapsell ads SDK (not available here): an ad is always ready and every shown ad
// plays to its end at once; nothing is downloaded or displayed.
using System;

namespace TapsellSDK
{
    public class TapsellAd
    {
        private static int _nextId = 1;

        public string adId;
        public string zoneId;

        public TapsellAd()
        {
        }

        public TapsellAd(string zoneId)
        {
            this.zoneId = zoneId;
            adId = "stand-in-ad-" + _nextId++;
        }
    }

    public class TapsellError
    {
        public string zoneId;
        public string message;

        public TapsellError()
        {
        }

        public TapsellError(string zoneId, string message)
        {
            this.zoneId = zoneId;
            this.message = message;
        }
    }

    public class TapsellShowOptions
    {
        public const int ROTATION_LOCKED_PORTRAIT = 1;
        public const int ROTATION_LOCKED_LANDSCAPE = 2;
        public const int ROTATION_UNLOCKED = 3;

        public bool backDisabled = false;
        public bool immersiveMode = false;
        public int rotationMode = ROTATION_UNLOCKED;
        public bool showDialog = false;
    }

    public class TapsellAdFinishedResult
    {
        public string adId;
        public string zoneId;
        public bool completed;
        public bool rewarded;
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
        /// Answers synchronously: onNoNetwork or onNoAdAvailable under the test hooks, otherwise
        /// onAdAvailable with a new ad. The ad never expires, so onExpiring is never called.
        /// </summary>
        public static void RequestAd(string zoneId, bool cached,
            Action<TapsellAd> onAdAvailable,
            Action<string> onNoAdAvailable,
            Action<TapsellError> onError,
            Action<string> onNoNetwork,
            Action<TapsellAd> onExpiring)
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
        }

        /// <summary>
        /// Plays the ad to its end: writes one line and tells the reward listener that the view
        /// was completed. A listener whose target is a destroyed engine object is not called.
        /// </summary>
        public static void ShowAd(TapsellAd ad, TapsellShowOptions showOptions)
        {
            if (ad == null)
            {
                Console.WriteLine("[Tapsell] ShowAd: no ad to show");
                return;
            }

            Console.WriteLine("[Tapsell] ShowAd " + ad.adId + " (zone " + ad.zoneId + "): played to the end");
            var result = new TapsellAdFinishedResult
            {
                adId = ad.adId,
                zoneId = ad.zoneId,
                completed = true,
                rewarded = true
            };

            var listener = _rewardListener;
            if (listener == null)
            {
                return;
            }

            foreach (var d in listener.GetInvocationList())
            {
                if (d.Target is UnityEngine.Object o && o == null)
                {
                    continue;
                }
                ((Action<TapsellAdFinishedResult>)d).Invoke(result);
            }
        }

        public static void SetRewardListener(Action<TapsellAdFinishedResult> listener)
        {
            _rewardListener = listener;
        }
    }
}
