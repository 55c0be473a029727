// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks): the host delivers a link with Deliver(url).
using System;
using UnityEngine;

namespace Firebase.DynamicLinks
{
    public sealed class ReceivedDynamicLink
    {
        public Uri Url { get; internal set; }
    }

    public sealed class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink { get; internal set; }
    }

    public static class DynamicLinks
    {
        static DynamicLinks()
        {
            EngineHost.OnReset += () => DynamicLinkReceived = null;
        }

        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;

        /// <summary>Host call: the app receives this link now (only current subscribers see it).</summary>
        public static void Deliver(string url)
        {
            var link = new ReceivedDynamicLink { Url = new Uri(url, UriKind.RelativeOrAbsolute) };
            DynamicLinkReceived?.Invoke(null, new ReceivedDynamicLinkEventArgs { ReceivedDynamicLink = link });
        }
    }
}
