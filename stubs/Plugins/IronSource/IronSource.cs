// Stand-in for the ironSource ads SDK, not the real SDK: no ads are shown and nothing goes to a network.
// After init a rewarded video is available, loadInterstitial makes an interstitial ready and
// loadBanner loads a banner; the events are raised through IronSourceEvents on the frame loop
// (Engine.Post). showRewardedVideo raises opened, started, ended, rewarded and closed in that order.
// Test switch: IronSource.AdsAvailable = false makes every ad unavailable (loads fail, shows fail).
using System;
using UnityEngine;

public class IronSource
{
    /// <summary>For tests and the example: false makes every ad unavailable.</summary>
    public static bool AdsAvailable = true;

    public static IronSource Agent { get; } = new IronSource();

    // What has happened, for tests to read.
    public static bool BannerVisible { get; private set; }
    public static int RewardedVideosShown { get; private set; }
    public static int InterstitialsShown { get; private set; }

    bool initialised, interstitialReady;

    /// <summary>
    /// appKey and adUnits are ignored, so the availability event is raised even when rewarded video
    /// is not among the ad units; the SDK initialises only the units it is given.
    /// </summary>
    public void init(string appKey, params string[] adUnits)
    {
        initialised = true;
        bool available = AdsAvailable;
        Engine.Post(() => IronSourceEvents.onRewardedVideoAvailabilityChangedEvent(available));
    }

    public bool isRewardedVideoAvailable() { return initialised && AdsAvailable; }

    public void showRewardedVideo()
    {
        if (!isRewardedVideoAvailable())
        {
            Engine.Post(() => IronSourceEvents.onRewardedVideoAdShowFailedEvent(new IronSourceError(509, "No ads to show")));
            return;
        }
        RewardedVideosShown++;
        // All five events run in one frame callback in a fixed order; from the SDK they arrive
        // separately as the ad plays, and the rewarded and closed events may come in either order.
        Engine.Post(() =>
        {
            IronSourceEvents.onRewardedVideoAdOpenedEvent();
            IronSourceEvents.onRewardedVideoAdStartedEvent();
            IronSourceEvents.onRewardedVideoAdEndedEvent();
            IronSourceEvents.onRewardedVideoAdRewardedEvent(new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", 1));
            IronSourceEvents.onRewardedVideoAdClosedEvent();
        });
    }

    public void loadInterstitial()
    {
        Engine.Post(() =>
        {
            interstitialReady = initialised && AdsAvailable;
            if (interstitialReady) IronSourceEvents.onInterstitialAdReadyEvent();
            else IronSourceEvents.onInterstitialAdLoadFailedEvent(new IronSourceError(509, "No ads to show"));
        });
    }

    public bool isInterstitialReady() { return interstitialReady && AdsAvailable; }

    public void showInterstitial()
    {
        if (!isInterstitialReady())
        {
            Engine.Post(() => IronSourceEvents.onInterstitialAdShowFailedEvent(new IronSourceError(509, "No ads to show")));
            return;
        }
        interstitialReady = false;
        InterstitialsShown++;
        Engine.Post(() =>
        {
            IronSourceEvents.onInterstitialAdOpenedEvent();
            IronSourceEvents.onInterstitialAdShowSucceededEvent();
            IronSourceEvents.onInterstitialAdClosedEvent();
        });
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        Engine.Post(() =>
        {
            if (initialised && AdsAvailable) IronSourceEvents.onBannerAdLoadedEvent();
            else IronSourceEvents.onBannerAdLoadFailedEvent(new IronSourceError(606, "No fill"));
        });
    }

    public void displayBanner() { BannerVisible = true; }

    public void hideBanner() { BannerVisible = false; }

    /// <summary>
    /// Empty in this stub; the SDK uses it to track the app's pause state.
    /// </summary>
    public void onApplicationPause(bool isPaused) { }
}

public static class IronSourceEvents
{
    public static Action onRewardedVideoAdOpenedEvent = delegate { };
    public static Action onRewardedVideoAdClosedEvent = delegate { };
    public static Action<bool> onRewardedVideoAvailabilityChangedEvent = delegate { };
    public static Action onRewardedVideoAdStartedEvent = delegate { };
    public static Action onRewardedVideoAdEndedEvent = delegate { };
    public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent = delegate { };
    public static Action<IronSourceError> onRewardedVideoAdShowFailedEvent = delegate { };
    public static Action onInterstitialAdReadyEvent = delegate { };
    public static Action<IronSourceError> onInterstitialAdLoadFailedEvent = delegate { };
    public static Action onInterstitialAdShowSucceededEvent = delegate { };
    public static Action<IronSourceError> onInterstitialAdShowFailedEvent = delegate { };
    /// <summary>
    /// Nothing in this stub raises the click event, which the SDK raises when the player taps the
    /// ad.
    /// </summary>
    public static Action onInterstitialAdClickedEvent = delegate { };
    public static Action onInterstitialAdOpenedEvent = delegate { };
    public static Action onInterstitialAdClosedEvent = delegate { };
    public static Action onBannerAdLoadedEvent = delegate { };
    public static Action<IronSourceError> onBannerAdLoadFailedEvent = delegate { };
    public static Action onBannerAdClickedEvent = delegate { };
    public static Action onBannerAdScreenPresentedEvent = delegate { };
    public static Action onBannerAdScreenDismissedEvent = delegate { };
    public static Action onBannerAdLeftApplicationEvent = delegate { };
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize();
}

public enum IronSourceBannerPosition { TOP }

public class IronSourcePlacement
{
    readonly string name, rewardName;
    readonly int rewardAmount;

    public IronSourcePlacement(string name, string rewardName, int rewardAmount)
    {
        this.name = name;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public override string ToString() { return name + " : " + rewardName + " : " + rewardAmount; }
}

public class IronSourceError
{
    readonly int code;
    readonly string description;

    public IronSourceError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public string getDescription() { return description; }

    public override string ToString() { return code + " : " + description; }
}
