using UnityEngine;
using System.Collections;
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using Firebase.DynamicLinks;

public class AdManager : MonoBehaviour, IInterstitialAdListener, IRewardedVideoAdListener
{
    #region Ad Provider Constants

    public static readonly string adcolony = "adcolony";
    public static readonly string admob = "admob";
    public static readonly string amazon_ads = "amazon_ads";
    public static readonly string applovin = "applovin";
    public static readonly string appnext = "appnext";
    public static readonly string avocarrot = "avocarrot";
    public static readonly string chartboost = "chartboost";
    public static readonly string facebook = "facebook";
    public static readonly string flurry = "flurry";
    public static readonly string inmobi = "inmobi";
    public static readonly string inner_active = "inner-active";
    public static readonly string ironsource = "ironsource";
    public static readonly string mobvista = "mobvista";
    public static readonly string mailru = "mailru";
    public static readonly string mmedia = "mmedia";
    public static readonly string mopub = "mopub";
    public static readonly string ogury = "ogury";
    public static readonly string openx = "openx";
    public static readonly string pubnative = "pubnative";
    public static readonly string smaato = "smaato";
    public static readonly string startapp = "startapp";
    public static readonly string tapjoy = "tapjoy";
    public static readonly string unity_ads = "unity_ads";
    public static readonly string vungle = "vungle";
    public static readonly string yandex = "yandex";

    #endregion

    #region Tag Constants

    public static readonly string PLACEMENT_SOLDEREX_QuitInter = "SOLDEREX-QuitInter";
    public static readonly string PLACEMENT_SOLDEREX_PTC = "SOLDEREX-PTC";
    public static readonly string PLACEMENT_SOLDEREX_RestartInter = "SOLDEREX-RestartInter";

    public static readonly string PLACEMENT_CTC_QuitInter = "CTC-QuitInter";
    public static readonly string PLACEMENT_CTC_RestartInter = "CTC-RestartInter";
    public static readonly string PLACEMENT_CTC_PTC = "CTC-PTC";

    public static readonly string PLACEMENT_MT_QuitInter = "MT-QuitInter";
    public static readonly string PLACEMENT_MT_RestartInter = "MT-RestartInter";
    public static readonly string PLACEMENT_MT_PTC = "MT-PTC";

    public static readonly string PLACEMENT_Home = "Home";
    public static readonly string PLACEMENT_VICTORY = "Victory";

    #endregion

    #region Messages

    public const string MESSAGE_AD_NOT_LOADED_TITLE = "NO CONNECTION";
    public const string MESSAGE_AD_NOT_LOADED_DESCRIPTION = "PLEASE RECONNECT AND TRY AGAIN";

    #endregion

    #region Ad IDS

    const string IOS_APP_KEY = "YOUR_IOS_APPODEAL_APP_KEY";
    const string ANDROID_APP_KEY = "YOUR_ANDROID_APPODEAL_APP_KEY";

    #endregion

    #region Callbacks

    private Action rewardedVideoSuccessCallback = null;
    private Action rewardedVideoFailureCallback = null;

    private Action interstitialSuccessCallback = null;
    private Action interstitialFailureCallback = null;

    #endregion

    #region Interstitials

    private const int PLAYER_ATTEMPTS_BETWEEN_INTERSTITIAL = 1;
    [HideInInspector]
    public int playerAttempts = 0;

    #endregion

    #region Placement Types

    public enum PlacementType
    {
        Quit,
        Restart,
        Revive
    }

    #endregion

    float CALLBACK_DELAY = 0.01f;

    bool isAdLoading = false;
    bool isFinished = false;
    IEnumerator timeoutCoroutine;

    #region Initialization

    void Start()
    {
        DisableNetworks();

        Appodeal.setChildDirectedTreatment(true);
        Appodeal.setAutoCache(Appodeal.INTERSTITIAL, true);
        Appodeal.setAutoCache(Appodeal.REWARDED_VIDEO, true);
        Appodeal.disableLocationPermissionCheck();
        Appodeal.disableWriteExternalStoragePermissionCheck();
        Appodeal.initialize(GetAppKey(), Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO, GameManager.instance.playerProfile.isPersonalizedAdsAllowed);

        Appodeal.setRewardedVideoCallbacks(this);
        Appodeal.setInterstitialCallbacks(this);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            Appodeal.onResume();
        }
    }

    #endregion

    #region Appodeal Interstitial Callbacks

    public void onInterstitialLoaded(bool isPrecache)
    {
        // Called when interstitial is loaded
    }

    public void onInterstitialFailedToLoad()
    {
        // Called when interstitial is failed to load
        ClearAd();
    }

    public void onInterstitialShown()
    {
        // Called when interstitial is shown
        isAdLoading = false;
    }

    public void onInterstitialClosed()
    {
        // Called when interstitial is closed
        ClearAd();

        GameManager.instance.helper.InvokeAfterWait(CALLBACK_DELAY, interstitialSuccessCallback);
    }

    public void onInterstitialClicked()
    {
        // Called when interstitial is clicked
    }

    #endregion

    #region Appodeal Rewarded Video Callbacks

    public void onRewardedVideoFailedToLoad()
    {
        // Called when rewarded video is failed to load
        ClearAd();
    }

    public void onRewardedVideoShown()
    {
        // Called when video is shown
        isAdLoading = false;
        isFinished = false;
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
        // Called when video is finished and user should be rewarded with value
        isFinished = true;
    }

    public void onRewardedVideoClosed(bool finished)
    {
        // Called when rewarded video is closed
        ClearAd();

        if (finished)
        {
            GameManager.instance.helper.InvokeAfterWait(CALLBACK_DELAY, rewardedVideoSuccessCallback);
        }
        else
        {
            GameManager.instance.helper.InvokeAfterWait(CALLBACK_DELAY, rewardedVideoFailureCallback);
        }
    }

    public void onInterstitialExpired()
    {
        // Called when interstitial is expired
    }

    public void onRewardedVideoLoaded(bool precache)
    {
        // Called when rewarded video is loaded
    }

    public void onRewardedVideoExpired()
    {
        // Called when rewarded video is expired
    }

    #endregion

    #region Properitary Functions

    bool ShowAd(int _adType, string _placement)
    {
        if (Appodeal.canShow(_adType) && Appodeal.isLoaded(_adType))
        {
            timeoutCoroutine = SetTimeoutCoroutine(_adType);
            StartCoroutine(timeoutCoroutine);
            Appodeal.show(_adType, _placement);
            UIHelper.instance.EnableLoading();
            GameManager.instance.analytics.LogAdView(_placement);
            return true;
        }
        return false;
    }

    IEnumerator SetTimeoutCoroutine(int _adType)
    {
        isAdLoading = true;

        float duration = 10f;
        if (_adType == Appodeal.INTERSTITIAL)
        {
            duration = 8f;
        }

        yield return new WaitForSeconds(duration);

        if (isAdLoading)
        {
            if (UIHelper.instance != null)
            {
                UIHelper.instance.DisableLoading();
            }

            if (_adType == Appodeal.INTERSTITIAL)
            {
                // An ad that still shows after the timeout must not also report success.
                interstitialSuccessCallback = null;
                if (interstitialFailureCallback != null)
                {
                    interstitialFailureCallback();
                }
            }
            else if (_adType == Appodeal.REWARDED_VIDEO)
            {
                rewardedVideoSuccessCallback = null;
                UIHelper.instance.Notify("IT SEEMS WE COULDN'T SERVE YOUR AD. SORRY ABOUT THAT. PLEASE CHECK YOUR CONNECTION.", "CONNECTION ISSUE", () => 
                {
                    if (rewardedVideoFailureCallback != null)
                    {
                        rewardedVideoFailureCallback();
                    }
                });
            }
        }
    }
    #endregion

    #region Properitary Helper Functions

    void DisableNetworks()
    {
        Appodeal.disableNetwork(amazon_ads);
        Appodeal.disableNetwork(facebook);
        Appodeal.disableNetwork(ironsource);
        Appodeal.disableNetwork(openx);
        Appodeal.disableNetwork(smaato);
        Appodeal.disableNetwork(yandex);
    }

    void ClearAd()
    {
        if (UIHelper.instance != null)
        {
            UIHelper.instance.DisableLoading();
        }

        if (timeoutCoroutine != null)
        {
            StopCoroutine(timeoutCoroutine);
        }
    }

    #endregion

    #region Public Functions

    string DEBUG_GET_KEY()
    {
        return "YOUR_DEBUG_APPODEAL_APP_KEY";
    }

    string GetAppKey()
    {
#if UNITY_IOS
        return IOS_APP_KEY;
#else
        return ANDROID_APP_KEY;
#endif
    }

    public void ShowInterstitial(Action _successCallback, Action _failureCallback, string _placement)
    {
        interstitialSuccessCallback = _successCallback;
        interstitialFailureCallback = _failureCallback;

        if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
        {
            if (!GameManager.instance.playerProfile.isPersonlizedAdsPopupShown)
            {
                UIHelper.instance.OpenAdPrivacy(() =>
                {
                    if (!ShowAd(Appodeal.INTERSTITIAL, _placement))
                    {
                        if (_failureCallback != null)
                        {
                            _failureCallback();
                        }
                    }
                });
            }
            else
            {
                if (!ShowAd(Appodeal.INTERSTITIAL, _placement))
                {
                    if (_failureCallback != null)
                    {
                        _failureCallback();
                    }
                }
            }
        }
        else
        {
            if (_failureCallback != null)
            {
                _failureCallback();
            }
        }
    }

    public void ShowRewardedVideo(Action _successCallback, Action _failureCallback, string _placement)
    {
        rewardedVideoSuccessCallback = _successCallback;
        rewardedVideoFailureCallback = _failureCallback;

        if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
        {
            if (!GameManager.instance.playerProfile.isPersonlizedAdsPopupShown)
            {
                UIHelper.instance.OpenAdPrivacy(() =>
                {
                    if (!ShowAd(Appodeal.REWARDED_VIDEO, _placement))
                    {
                        if (_failureCallback != null)
                        {
                            _failureCallback();
                        }
                    }
                });
            }
            else
            {
                if (!ShowAd(Appodeal.REWARDED_VIDEO, _placement))
                {
                    if (_failureCallback != null)
                    {
                        _failureCallback();
                    }
                }
            }
        }
        else
        {
            if (_failureCallback != null)
            {
                _failureCallback();
            }
        }
    }

    public void ShowInterstitialIfReady(Action _successCallback, Action _failureCallback, string _placement)
    {
        if (playerAttempts >= PLAYER_ATTEMPTS_BETWEEN_INTERSTITIAL)
        {
            ShowInterstitial(_successCallback, _failureCallback, _placement);
            playerAttempts = 0;
        }
        else
        {
            if (_failureCallback != null)
            {
                _failureCallback();
            }
        }
    }

    public void MadeAttempt()
    {
        playerAttempts++;
    }

    public bool IsRewardedVideoLoaded()
    {
        return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Application.internetReachability != NetworkReachability.NotReachable;
    }

    public string GetGamePlacement(PlacementType placementType)
    {
        if (GameManager.instance.gameType == GameManager.GameType.CloseTheCircuit)
        {
            switch (placementType)
            {
                case PlacementType.Quit:
                    return PLACEMENT_CTC_QuitInter;
                case PlacementType.Restart:
                    return PLACEMENT_CTC_RestartInter;
                case PlacementType.Revive:
                    return PLACEMENT_CTC_PTC;
                default:
                    break;
            }
        }
        else if (GameManager.instance.gameType == GameManager.GameType.UnlockTheLock)
        {
            switch (placementType)
            {
                case PlacementType.Quit:
                    return PLACEMENT_SOLDEREX_QuitInter;
                case PlacementType.Restart:
                    return PLACEMENT_SOLDEREX_RestartInter;
                case PlacementType.Revive:
                    return PLACEMENT_SOLDEREX_PTC;
                default:
                    break;
            }
        }
        else if (GameManager.instance.gameType == GameManager.GameType.MemoryTracer)
        {
            switch (placementType)
            {
                case PlacementType.Quit:
                    return PLACEMENT_MT_QuitInter;
                case PlacementType.Restart:
                    return PLACEMENT_MT_RestartInter;
                case PlacementType.Revive:
                    return PLACEMENT_MT_PTC;
                default:
                    break;
            }
        }

        Debug.LogError("Invalid Placement");
        return string.Empty;
    }

    #endregion
}
