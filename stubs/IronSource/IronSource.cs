// Stand-in for the ironSource mediation SDK (not available here): a rewarded video is always ready
// and plays to its end at once; nothing is downloaded or displayed.
using System;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
}

public class IronSourcePlacement
{
    private readonly string _placementName;
    private readonly string _rewardName;
    private readonly int _rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        _placementName = placementName;
        _rewardName = rewardName;
        _rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return _placementName;
    }

    public string getRewardName()
    {
        return _rewardName;
    }

    public int getRewardAmount()
    {
        return _rewardAmount;
    }

    public override string ToString()
    {
        return _placementName + " : " + _rewardName + " : " + _rewardAmount;
    }
}

public class IronSourceError
{
    private readonly int _code;
    private readonly string _description;

    public IronSourceError(int code, string description)
    {
        _code = code;
        _description = description;
    }

    public int getCode()
    {
        return _code;
    }

    public string getDescription()
    {
        return _description;
    }

    public override string ToString()
    {
        return _code + " : " + _description;
    }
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

    internal static void FireRewardedVideoAdOpened()
    {
        Fire(onRewardedVideoAdOpenedEvent);
    }

    internal static void FireRewardedVideoAdClosed()
    {
        Fire(onRewardedVideoAdClosedEvent);
    }

    internal static void FireRewardedVideoAvailabilityChanged(bool available)
    {
        Fire(onRewardedVideoAvailabilityChangedEvent, available);
    }

    internal static void FireRewardedVideoAdStarted()
    {
        Fire(onRewardedVideoAdStartedEvent);
    }

    internal static void FireRewardedVideoAdEnded()
    {
        Fire(onRewardedVideoAdEndedEvent);
    }

    internal static void FireRewardedVideoAdRewarded(IronSourcePlacement placement)
    {
        Fire(onRewardedVideoAdRewardedEvent, placement);
    }

    internal static void FireRewardedVideoAdShowFailed(IronSourceError error)
    {
        Fire(onRewardedVideoAdShowFailedEvent, error);
    }

    // Each handler is called on its own; a handler whose target is a destroyed engine object
    // (one left behind by an earlier scene) is skipped.
    private static void Fire(Action handlers)
    {
        if (handlers == null)
        {
            return;
        }

        foreach (var d in handlers.GetInvocationList())
        {
            if (d.Target is UnityEngine.Object o && o == null)
            {
                continue;
            }
            ((Action)d).Invoke();
        }
    }

    private static void Fire<T>(Action<T> handlers, T argument)
    {
        if (handlers == null)
        {
            return;
        }

        foreach (var d in handlers.GetInvocationList())
        {
            if (d.Target is UnityEngine.Object o && o == null)
            {
                continue;
            }
            ((Action<T>)d).Invoke(argument);
        }
    }
}

public class IronSource
{
    private static readonly IronSource _agent = new IronSource();

    /// <summary>Test hook: while set, showRewardedVideo fires the show-failed event instead of playing.</summary>
    public static bool NoNetwork;

    public static IronSource Agent
    {
        get { return _agent; }
    }

    private IronSource()
    {
    }

    public void init(string appKey, params string[] adUnits)
    {
        Console.WriteLine("[IronSource] init " + appKey + " (" + string.Join(", ", adUnits ?? new string[0]) + ")");
    }

    /// <summary>
    /// Plays the rewarded video to its end: opened, started, ended, rewarded, closed, in that
    /// order. Under the NoNetwork test hook it fires show-failed with an error instead.
    /// </summary>
    public void showRewardedVideo()
    {
        if (NoNetwork)
        {
            Console.WriteLine("[IronSource] showRewardedVideo: no network");
            IronSourceEvents.FireRewardedVideoAdShowFailed(new IronSourceError(520, "No internet connection"));
            return;
        }

        Console.WriteLine("[IronSource] showRewardedVideo: played to the end");
        IronSourceEvents.FireRewardedVideoAdOpened();
        IronSourceEvents.FireRewardedVideoAdStarted();
        IronSourceEvents.FireRewardedVideoAdEnded();
        IronSourceEvents.FireRewardedVideoAdRewarded(new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", 1));
        IronSourceEvents.FireRewardedVideoAdClosed();
    }

    public void validateIntegration()
    {
        Console.WriteLine("[IronSource] validateIntegration");
    }

    public void onApplicationPause(bool isPaused)
    {
        Console.WriteLine("[IronSource] onApplicationPause " + isPaused);
    }
}
