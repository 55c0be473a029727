/*
 * Starts Firebase by checking and fixing its dependencies asynchronously. On success it stores the
 * default app, sets isFirebaseReady, raises firebaseInit and subscribes to incoming dynamic links.
 * When a received link has a non-empty URL, the URL is stored on the player profile, saved to
 * PlayerPrefs under "deepLink" and set as an analytics user property.
 */
using UnityEngine;
using Firebase.DynamicLinks;
using Firebase.Analytics;
using Firebase.Messaging;
using Firebase;
using System;

public class FirebaseManager : MonoBehaviour
{
    FirebaseApp app;
    /// <summary>
    /// Becomes true only after the dependency check reports Available, and is set false on failure.
    /// </summary>
    [HideInInspector] public bool isFirebaseReady = false;

    public event Action firebaseInit;

    void Awake()
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                app = FirebaseApp.DefaultInstance;
                isFirebaseReady = true;
                // A handler added after this point is never called, so late subscribers need to
                // read isFirebaseReady instead.
                if(firebaseInit != null)
                {
                    firebaseInit();
                }
                // The link handler is hooked only after a successful check, so links are not
                // handled when the dependencies fail.
                Init();
            }
            else
            {
                Debug.LogError(String.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                isFirebaseReady = false;
            }
              
        });
    }

    void Init()
    {
        DynamicLinks.DynamicLinkReceived += OnDynamicLink;
    }

    void OnDynamicLink(object sender, EventArgs args)
    {
        var dynamicLinkEventArgs = args as ReceivedDynamicLinkEventArgs;

        if (!string.IsNullOrEmpty(dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString))
        {

            GameManager.instance.playerProfile.deepLink = dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString;
            // Saved to PlayerPrefs so the link persists outside the profile object.
            PlayerPrefs.SetString("deepLink", GameManager.instance.playerProfile.deepLink);            
            FirebaseAnalytics.SetUserProperty("DeepLink", GameManager.instance.playerProfile.deepLink);
   
        }
    }


}
