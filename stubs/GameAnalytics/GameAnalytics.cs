// Stand-in for the GameAnalytics SDK (not available here): each call writes one line to the log; nothing is sent.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType
    {
        Undefined,
        Source,
        Sink
    }

    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Console.WriteLine("[GameAnalytics] Initialize");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Console.WriteLine("[GameAnalytics] Progression " + progressionStatus + " " + progression01);
        }

        public static void NewDesignEvent(string eventName)
        {
            Console.WriteLine("[GameAnalytics] Design " + eventName);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            // Currency and item type go unchecked; the GameAnalytics SDK drops a resource event
            // whose currency or item type was not declared in its settings.
            Console.WriteLine("[GameAnalytics] Resource " + flowType + " " + currency + " "
                + amount.ToString(CultureInfo.InvariantCulture) + " " + itemType + " " + itemId);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Console.WriteLine("[GameAnalytics] Business " + currency + " "
                + amount.ToString(CultureInfo.InvariantCulture) + " " + itemType + " " + itemId + " " + cartType);
        }

        public static void SetCustomDimension01(string customDimension)
        {
            Console.WriteLine("[GameAnalytics] CustomDimension01 " + customDimension);
        }
    }
}
