/*
 * Wraps the IronSource ads SDK for rewarded videos, interstitials and a top banner, and reports
 * rewarded results back to game code. Init starts the SDK, preloads an interstitial and, for users
 * without noAds, requests a banner; Start subscribes the handlers below to the SDK's static
 * events. A caller sets the static onRewardAds callback and then calls ShowRewardedAd. The SDK
 * events later invoke that callback with true when the reward is granted, or with false on close
 * or show failure. Banner load failures schedule a retry after 180 seconds, and each closed
 * interstitial requests the next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.adjust.sdk;
public class AdsManager : MonoBehaviour
{
    private const string IRONSOURCE_APP_KEY = "YOUR_IRONSOURCE_APP_KEY";

    private PlayManager.STATE prevState = PlayManager.STATE.NO_PLAY;
    /// <summary>
    /// Set true once a banner has loaded, and only Start sets it back to false; _CheckBanner uses
    /// it to skip a retry when a banner arrived during the wait.
    /// </summary>
    private bool isBanner = false;
    private static AdsManager _instance;
    /// <summary>
    /// Single pending listener for the current rewarded video. The rewarded and show-failed
    /// handlers clear it after invoking it, so on those paths it fires once.
    /// </summary>
    public static System.Action<bool> onRewardAds = null;

    /// <summary>
    /// Creates a host object on first access; AddComponent runs Awake at once, which assigns
    /// _instance, so the new component is returned in the same call.
    /// </summary>
    public static AdsManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("AdsManager");
                go.AddComponent<AdsManager>();
            }

            return _instance;
        }
    }

    void Awake()
    {
        // Keeps the manager alive across scene loads; any later Awake on another copy would
        // overwrite _instance.
        DontDestroyOnLoad(this);
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        isBanner = false;

        //Add Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        //Add Interstitial Events
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
        //Add Banner Events
        IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
        IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
    }

    #region RewardedVideoAdEvents
    void RewardedVideoAdOpenedEvent()
    {
        EFDebug.Log("RewardedVideoAdOpenedEvent()");
    }
    void RewardedVideoAdClosedEvent()
    {
        // Closing reports false but leaves the callback set. If the rewarded event has already
        // run, the callback is null by now and nothing is called.
        if(onRewardAds != null)
            onRewardAds(false);

        EFDebug.Log("RewardedVideoAdClosedEvent()");
    }
    void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        EFDebug.Log("RewardedVideoAdRewardedEvent() : " + available);
    }
    void RewardedVideoAdStartedEvent()
    {
        EFDebug.Log("RewardedVideoAdStartedEvent()");
    }
    void RewardedVideoAdEndedEvent()
    {
        EFDebug.Log("RewardedVideoAdEndedEvent()");
    }
    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        // Reports success and clears the callback, so a later close event does not report again.
        if (onRewardAds != null)
        {
            onRewardAds(true);
            onRewardAds = null;
        }
            

        EFDebug.Log("RewardedVideoAdRewardedEvent() : " + placement.ToString());
    }
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        // A failed show reports false, drops the callback and tells the player that no ad is
        // available.
        if (onRewardAds != null)
        {
            onRewardAds(false);
            onRewardAds = null;
        }
        PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
        EFDebug.Log("RewardedVideoAdShowFailedEvent() : " + error.ToString());
    }
    #endregion
    #region InterstitialAdEvents
    void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        EFDebug.Log("InterstitialAdLoadFailedEvent : " + error.ToString());        
    }
    void InterstitialAdShowSucceededEvent()
    {
        EFDebug.Log("InterstitialAdShowSucceededEvent()");
    }
    void InterstitialAdShowFailedEvent(IronSourceError error)
    {
        EFDebug.Log("InterstitialAdShowFailedEvent : " + error.ToString());
    }
    void InterstitialAdClickedEvent()
    {
        EFDebug.Log("InterstitialAdClickedEvent : ");
    }
    void InterstitialAdClosedEvent()
    {
        // Requests the next interstitial as soon as one closes, so ShowInterstitialAd is likely to
        // find one ready.
        IronSource.Agent.loadInterstitial();
        EFDebug.Log("InterstitialAdClosedEvent()");
    }

    void InterstitialAdReadyEvent()
    {
        EFDebug.Log("InterstitialAdReadyEvent()");
    }
    void InterstitialAdOpenedEvent()
    {
        EFDebug.Log("InterstitialAdOpenedEvent()");
    }
    #endregion
    #region BannerAdEvents

    void BannerAdLoadedEvent()
    {
        EFDebug.Log("BannerAdLoadedEvent()");
        // Marks the banner as loaded before showing it, which stops pending _CheckBanner retries
        // from requesting another one.
        isBanner = true;
        IronSource.Agent.displayBanner();
    }

    void BannerAdLoadFailedEvent(IronSourceError error)
    {
        EFDebug.Log("BannerAdLoadFailedEvent1 : " + error.getDescription());
        EFDebug.Log("BannerAdLoadFailedEvent2 : " + error.ToString());

        // Each failure starts its own coroutine, so several failures queue several delayed
        // retries.
        StartCoroutine(_CheckBanner());
    }
    void BannerAdClickedEvent()
    {

    }
    void BannerAdScreenPresentedEvent()
    {

    }
    void BannerAdScreenDismissedEvent()
    {

    }
    void BannerAdLeftApplicationEvent()
    {

    }
    #endregion
    /// <summary>
    /// Must run after TotalManager has user data, because the noAds flag decides whether a banner
    /// is requested. All three ad units are registered in one init call.
    /// </summary>
    public void Init()
    {
        //iron source init
        IronSource.Agent.init(IRONSOURCE_APP_KEY, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.BANNER);
        IronSource.Agent.loadInterstitial();

        if (TotalManager.instance.userData.noAds == false) // 광고제거 구입안했을때 배너 호출
            IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.TOP);
    }

    /// <summary>
    /// Waits 180 seconds, then asks for a banner again only if ads are still allowed and no banner
    /// has loaded in the meantime; a new failure schedules the next wait.
    /// </summary>
    IEnumerator _CheckBanner()
    {
        yield return new WaitForSeconds(180f);
        if(!TotalManager.instance.userData.noAds && !isBanner)
            IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.TOP);
    }

    private void OnApplicationPause(bool isPaused)
    {
        EFDebug.Log("OnApplicationPause()" + isPaused);
        // Forwards the app's pause state to the SDK.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    /// <summary>
    /// trackingTag is used as the Adjust event token, and the event is sent only when an ad is
    /// actually shown.
    /// </summary>
    public void ShowRewardedAd(string trackingTag)
    {
        bool readyAd = ReadyRewardAd();
        EFDebug.Log("ShowRewardedAd() : " + readyAd);

        if (readyAd)
        {
            PlayManager.protectADThisTurn = true;
            IronSource.Agent.showRewardedVideo();

            AdjustEvent reward = new AdjustEvent(trackingTag);
            Adjust.trackEvent(reward);
        }            
        else
        {
            // With no ad ready, the callback is dropped without being invoked, so callers get no
            // false result on this path; the player sees the NO_ADS popup instead.
            if (onRewardAds != null)
                onRewardAds = null;

            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
        }
            
    }
    public bool ReadyRewardAd()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }

    public void ShowInterstitialAd()
    {
        // Users who bought noAds never see interstitials.
        if (TotalManager.instance.userData.noAds == true)
        {
            return;
        }

        bool readyAd = IronSource.Agent.isInterstitialReady();

        EFDebug.Log("ShowInterstitialAd : " + readyAd);

        // When nothing is ready, a load is requested instead, so a later call may succeed; this
        // call shows nothing.
        if (readyAd)
            IronSource.Agent.showInterstitial();
        else
            IronSource.Agent.loadInterstitial();
    }

    public void HideBanner()
    {
        // Only hides the banner; isBanner stays true, so _CheckBanner will not load a new one.
        IronSource.Agent.hideBanner();
    }
}
