// Stand-in for the AppsFlyer Unity SDK (AppsFlyer static class): attribution start-up and events are printed.
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public static class AppsFlyer
{
    static string devKey, appId;

    public static void setAppsFlyerKey(string key)
    {
        devKey = key;
    }

    public static void setAppID(string appleAppId)
    {
        appId = appleAppId;
    }

    public static void init(string key, string callbackObject = null)
    {
        devKey = key;
    }

    public static void trackAppLaunch()
    {
        Console.WriteLine("AppsFlyer app launch: " + appId);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        // Only prints the event to the console, where the AppsFlyer SDK would report it to
        // AppsFlyer.
        Console.WriteLine("AppsFlyer event: " + EventText.Format(eventName, eventValues));
    }
}
