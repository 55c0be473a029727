// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): the host delivers a push with Deliver(text).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public sealed class FirebaseNotification
    {
        public string Body { get; internal set; }
    }

    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; internal set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage msg)
        {
            Message = msg;
        }

        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        static FirebaseMessaging()
        {
            EngineHost.OnReset += () => MessageReceived = null;
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Host call: a hacker-update push arrives; the text is the notification body and Data["hackerUpdate"].</summary>
        public static void Deliver(string text)
        {
            var message = new FirebaseMessage { Notification = new FirebaseNotification { Body = text } };
            message.Data["hackerUpdate"] = text;
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }
    }
}
