/*
 * Wraps the AdMob plugin and TalkingData analytics in one component, which Initialize attaches to
 * the "Stage Camera" object. On Start it takes a channel name from the bundle identifier,
 * registers ad event handlers, preloads an interstitial and a rewarded video, shows the home
 * banner, opens an analytics session and sets up a persistent player account. Callers show
 * full-screen or video ads with a callback that receives true or false. Both ad kinds share one
 * stored callback field, so each close event invokes whichever callback was stored last. Focus
 * changes end and restart the analytics session.
 */
using UnityEngine;
using admob;
using System;
using System.Collections.Generic;

public class Admanager : MonoBehaviour
{

    public static Admanager Instance;
    private TDGAAccount _account;

    string _bannerID = "YOUR_ADMOB_BANNER_UNIT_ID";
    string _interstitialID = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
    string _rewardedVideoID = "YOUR_ADMOB_REWARDED_VIDEO_UNIT_ID";
    string _talkingDataID = "YOUR_TALKINGDATA_APP_ID";
    private Admob ad = null;

    /// <summary>
    /// Set by ShowVideoAd or ShowFullScreenAd only when an ad is actually shown, and invoked on
    /// that ad's close event.
    /// </summary>
    private Action<bool> _viewOkCallBack;
    /// <summary>
    /// Cleared before each rewarded video and set by the onRewarded event, so the close callback
    /// reports whether the reward was earned.
    /// </summary>
    bool _rewarded;
    string _channelID = string.Empty;
    /// <summary>
    /// Calls after an instance exists do nothing. Instance is assigned here before Unity runs
    /// Start, which InitAdmob relies on when it calls Instance.ShowBannerAd.
    /// </summary>
    public static void Initialize()
    {
        if (Instance != null)
            return;
        GameObject control = GameObject.Find("Stage Camera");
        Instance = control.AddComponent<Admanager>();
    }
    void Start()
    {
        // The channel must be known before StartSession, which passes it to TalkingData.
        GetChannelID();
        // 初始化 Admob 广告 ID
        InitAdmob();
        StartSession();

        SetAccount();
    }

    private void GetChannelID()
    {
        // Keeps the text after the last dot, so an identifier ending in ".google" yields "google".
        // With no dot, LastIndexOf returns -1 and the whole identifier is kept.
        var index = Application.bundleIdentifier.LastIndexOf(".");
        _channelID = Application.bundleIdentifier.Substring(index + 1);
    }

    void OnApplicationFocus(bool focus)
    {
        // Losing focus ends the analytics session; regaining it starts a new one with the same app
        // id and channel.
        if (!focus)
        {
            StopSession();
        }
        else
        {
            StartSession();
        }
    }
    void InitAdmob()
    {
        ad = Admob.Instance();
        ad.bannerEventHandler += OnBannerEvent;
        ad.interstitialEventHandler += OnInterstitialEvent;
        ad.rewardedVideoEventHandler += OnRewardedVideoEvent;
        ad.nativeBannerEventHandler += OnNativeBannerEvent;

        ad.initAdmob(_bannerID, _interstitialID);
        LoadAd();
        Instance.ShowBannerAd(ADType.Home);
    }

    public bool IsOfficial()
    {
        return _channelID == "official";
    }
    public bool IsGooglePlay()
    {
        return _channelID == "google";
    }
    public bool IsAppStore()
    {
        return _channelID == "ios";
    }



    void OnInterstitialEvent(string eventName, string msg)
    {

        // Interstitials carry no reward, so closing one always reports true.
        if (eventName == AdmobEvent.onAdClosed && _viewOkCallBack != null)
        {
            _viewOkCallBack(true);
        }
    }

    void OnBannerEvent(string eventName, string msg)
    {
        Debug.Log("handler onAdmobBannerEvent---" + eventName + "   " + msg);
    }

    void OnRewardedVideoEvent(string eventName, string msg)
    {
        if (eventName == AdmobEvent.onRewarded)
        {
            _rewarded = true;
        }
        // A close with no onRewarded since the last ShowVideoAd reports false.
        if (eventName == AdmobEvent.onAdClosed && _viewOkCallBack != null)
        {
            _viewOkCallBack(_rewarded);
        }
        Debug.Log("handler onRewardedVideoEvent---" + eventName + "   " + msg);
    }

    void OnNativeBannerEvent(string eventName, string msg)
    {
        Debug.Log("handler onAdmobNativeBannerEvent---" + eventName + "   " + msg);
    }

    void OnDestroy()
    {
        Instance = null;
        ad.bannerEventHandler -= OnBannerEvent;
        ad.interstitialEventHandler -= OnInterstitialEvent;
        ad.rewardedVideoEventHandler -= OnRewardedVideoEvent;
        ad.nativeBannerEventHandler -= OnNativeBannerEvent;
    }


    public void ShowVideoAd(Action<bool> callBack)
    {
        // When no video is loaded, a new load is requested and the callback gets false at once;
        // the stored callback is left as it was.
        if (ad.isRewardedVideoReady())
        {
            _rewarded = false;
            ad.showRewardedVideo();
            _viewOkCallBack = callBack;
        }
        else
        {
            ad.loadRewardedVideo(_rewardedVideoID);
            if (callBack != null)
            {
                callBack.Invoke(false);
            }
        }
    }

    public void ShowBannerAd(int id)
    {
        // Home gets a standard banner; every other id gets a medium rectangle, both at the bottom
        // centre.
        if (id == ADType.Home)
        {
            ad.showBannerRelative(AdSize.Banner, AdPosition.BOTTOM_CENTER, 0, "defaultBanner");
        }
        else
        {
            ad.showBannerRelative(AdSize.MediumRectangle, AdPosition.BOTTOM_CENTER, 0, "defaultBanner");
        }
        
    }
    private void LoadAd()
    {
        ad.loadInterstitial();
        ad.loadRewardedVideo(_rewardedVideoID);
    }
    public void ShowFullScreenAd(Action<bool> callBack = null)
    {
        if (ad.isInterstitialReady())
        {
            ad.showInterstitial();
            _viewOkCallBack = callBack;
        }
        else
        {
            ad.loadInterstitial();
            if (callBack != null)
                callBack.Invoke(false);
        }
    }

    /// <summary>
    /// The id is ignored: all banners are removed.
    /// </summary>
    public void HideBannerAd(int id)
    {
        ad.removeAllBanner();
    }

    public void StartSession()
    {
        TalkingDataGA.OnStart(_talkingDataID, _channelID);

    }

    public static void StopSession()
    {
        TalkingDataGA.OnEnd();
    }

    public static void LogEvent(string eventID, Dictionary<string, object> content)
    {
        TalkingDataGA.OnEvent(eventID, content);
    }

    public void SetAccount()
    {
        Dictionary<string, string> customData = new Dictionary<string, string>();
        // The key is created once and kept in PlayerPrefs, so the same account id is reused across
        // launches. It also serves as the account name, and the other profile fields are fixed
        // values.
        var key = PlayerPrefs.GetString("accountkey");
        if (string.IsNullOrEmpty(key))
        {
            key = System.Guid.NewGuid().ToString();
            PlayerPrefs.SetString("accountkey", key);
        }
        _account = TDGAAccount.SetAccount(key);
        _account.SetAccountType(AccountType.REGISTERED);
        _account.SetAccountName(key);
        _account.SetAge(25);
        _account.SetGameServer("1");
        _account.SetGender(Gender.UNKNOW);
        _account.SetLevel(1);
    }


    /// <summary>
    /// StartLevel, FinishLevel and FailLevel pass the level name straight to TalkingData mission
    /// tracking, so the begin call and its outcome should use the same name.
    /// </summary>
    public static void StartLevel(string levelName)
    {
        TDGAMission.OnBegin(levelName);
    }

    public static void FinishLevel(string levelName)
    {
        TDGAMission.OnCompleted(levelName);
    }

    public static void FailLevel(string levelName, string reason)
    {
        TDGAMission.OnFailed(levelName, reason);
    }
}
