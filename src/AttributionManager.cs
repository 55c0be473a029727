using UnityEngine;
using UnityEngine.SceneManagement;

public class AttributionManager : MonoBehaviour
{
    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        #if UNITY_IOS
          AppsFlyer.setAppID ("{BUNDLE-ID}");
          AppsFlyer.init ("{YOUR_APP_FLYER_KEY}");
        #else
          AppsFlyer.setAppID("com.example.app");
          AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY" , "AppsFlyerTrackerCallbacks");
        #endif

        AppsFlyer.trackAppLaunch();
    }
}
