// Stand-in for the ironSource mediation SDK (not available here): a rewarded video is always ready
// and plays to its end at once; nothing is downloaded or displayed.
using System;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
}

public class IronSourcePlacement
{
}

public class IronSourceError
{
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    /// <summary>Opened, started, ended, rewarded, closed, in that order.</summary>
    internal static void PlayRewardedVideo()
    {
        Fire(onRewardedVideoAdOpenedEvent);
        Fire(onRewardedVideoAdStartedEvent);
        Fire(onRewardedVideoAdEndedEvent);
        Fire(onRewardedVideoAdRewardedEvent, new IronSourcePlacement());
        Fire(onRewardedVideoAdClosedEvent);
    }

    internal static void FailRewardedVideo() => Fire(onRewardedVideoAdShowFailedEvent, new IronSourceError());

    // Each handler is called on its own; a handler whose target is a destroyed engine object
    // (one left behind by an earlier scene) is skipped.
    private static void Fire(Delegate handlers, params object[] args)
    {
        foreach (var d in handlers?.GetInvocationList() ?? new Delegate[0])
        {
            if (d.Target is UnityEngine.Object o && o == null) continue;
            d.DynamicInvoke(args);
        }
    }
}

public class IronSource
{
    /// <summary>Test hook: while set, showRewardedVideo fires the show-failed event instead of playing.</summary>
    public static bool NoNetwork;

    public static IronSource Agent { get; } = new IronSource();

    private IronSource()
    {
    }

    public void init(string appKey, params string[] adUnits)
    {
        Console.WriteLine("[IronSource] init " + appKey + " (" + string.Join(", ", adUnits) + ")");
    }

    public void showRewardedVideo()
    {
        Console.WriteLine("[IronSource] showRewardedVideo: " + (NoNetwork ? "no network" : "played to the end"));
        if (NoNetwork) IronSourceEvents.FailRewardedVideo();
        else IronSourceEvents.PlayRewardedVideo();
    }

    public void validateIntegration()
    {
        Console.WriteLine("[IronSource] validateIntegration");
    }

    public void onApplicationPause(bool isPaused)
    {
    }
}
