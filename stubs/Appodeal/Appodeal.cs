// Stand-in for the Appodeal Unity SDK (AppodealAds.Unity.Api.Appodeal): interstitials and rewarded videos
// that load after initialize while online, show on simulated time (only while online) and reload after closing (auto cache).
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int REWARDED_VIDEO = 128;

        const float LoadSeconds = 1f;
        const float RetrySeconds = 10f;
        const float AdSeconds = 3f;

        static int initializedTypes, loadedTypes, loadingTypes;
        static int autoCacheTypes = INTERSTITIAL | REWARDED_VIDEO;
        static bool skipNext;
        static IInterstitialAdListener interstitialListener;
        static IRewardedVideoAdListener rewardedListener;

        static Appodeal()
        {
            EngineHost.OnReset += () =>
            {
                initializedTypes = loadedTypes = loadingTypes = 0;
                autoCacheTypes = INTERSTITIAL | REWARDED_VIDEO;
                skipNext = false;
                interstitialListener = null;
                rewardedListener = null;
            };
        }

        /// <summary>Host hook: the next ad shown closes unfinished (closed(false), no reward).</summary>
        public static void SkipNextAd()
        {
            skipNext = true;
        }

        /// <summary>
        /// The app key and the consent flag are ignored in this stub, whereas the Appodeal SDK uses
        /// the key to identify the app and passes consent on to its ad networks.
        /// </summary>
        public static void initialize(string appKey, int adTypes, bool hasConsent)
        {
            initializedTypes |= adTypes & (INTERSTITIAL | REWARDED_VIDEO);
            Cache(initializedTypes);
        }

        public static void setAutoCache(int adTypes, bool autoCache)
        {
            autoCacheTypes = autoCache ? autoCacheTypes | adTypes : autoCacheTypes & ~adTypes;
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            interstitialListener = listener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedListener = listener;
        }

        // Reports the cache only, whatever the connection (the game checks reachability itself).
        public static bool isLoaded(int adTypes)
        {
            return (loadedTypes & adTypes) == adTypes;
        }

        public static bool canShow(int adTypes)
        {
            return (initializedTypes & adTypes) == adTypes && isLoaded(adTypes);
        }

        /// <summary>
        /// The placement name is ignored here, while the SDK applies that placement's settings
        /// before it shows an ad.
        /// </summary>
        public static bool show(int adTypes, string placement)
        {
            int type = adTypes;
            // Offline a cached ad cannot be served: nothing shows and no callback comes.
            if ((type != INTERSTITIAL && type != REWARDED_VIDEO) || !canShow(type) || !EngineHost.Online)
            {
                return false;
            }
            loadedTypes &= ~type;
            bool skipped = skipNext;
            skipNext = false;
            if (type == INTERSTITIAL)
            {
                interstitialListener?.onInterstitialShown();
            }
            else
            {
                rewardedListener?.onRewardedVideoShown();
            }
            EngineHost.After(AdSeconds, () =>
            {
                if (type == INTERSTITIAL)
                {
                    interstitialListener?.onInterstitialClosed();
                }
                else
                {
                    if (!skipped)
                    {
                        // The reward is always 0 with an empty name in this stub, whereas the SDK
                        // reports the amount and currency set for the placement.
                        rewardedListener?.onRewardedVideoFinished(0, string.Empty);
                    }
                    rewardedListener?.onRewardedVideoClosed(!skipped);
                }
                if ((autoCacheTypes & type) != 0)
                {
                    Cache(type);
                }
            });
            return true;
        }

        /// <summary>
        /// This call and the three after it do nothing in this stub, while the SDK turns off the
        /// named ad network or the named permission check.
        /// </summary>
        public static void disableNetwork(string network)
        {
        }

        public static void disableLocationPermissionCheck()
        {
        }

        public static void disableWriteExternalStoragePermissionCheck()
        {
        }

        public static void setChildDirectedTreatment(bool value)
        {
        }

        public static void onResume()
        {
        }

        static void Cache(int adTypes)
        {
            foreach (int type in new[] { INTERSTITIAL, REWARDED_VIDEO })
            {
                if ((adTypes & type) != 0 && ((loadedTypes | loadingTypes) & type) == 0)
                {
                    loadingTypes |= type;
                    EngineHost.After(LoadSeconds, () => FinishLoad(type));
                }
            }
        }

        static void FinishLoad(int type)
        {
            loadingTypes &= ~type;
            bool failed = !EngineHost.Online;
            if (!failed)
            {
                loadedTypes |= type;
            }
            else if ((autoCacheTypes & type) != 0)
            {
                loadingTypes |= type;
                EngineHost.After(RetrySeconds, () => FinishLoad(type));
            }
            if (type == INTERSTITIAL)
            {
                if (failed) interstitialListener?.onInterstitialFailedToLoad();
                else interstitialListener?.onInterstitialLoaded(false);
            }
            else
            {
                if (failed) rewardedListener?.onRewardedVideoFailedToLoad();
                else rewardedListener?.onRewardedVideoLoaded(false);
            }
        }
    }
}
