using System;
using UnityEngine;
using Firebase.Messaging;

/// <summary>
/// Keeps the latest hacker update sent by push message. Sits on the GameManager object.
/// </summary>
public class LocalPushNotifications : MonoBehaviour
{
    /// <summary>
    /// Raised after a new hacker update has been saved to the profile.
    /// </summary>
    public event Action hackerMessageUpdated;

    private void Start()
    {
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    private void OnDestroy()
    {
        FirebaseMessaging.MessageReceived -= OnMessageReceived;
    }

    /// <summary>
    /// The update is the message's "hackerUpdate" data, else its notification text. It replaces
    /// the previous one in the profile and PlayerPrefs.
    /// </summary>
    private void OnMessageReceived(object sender, MessageReceivedEventArgs args)
    {
        string text = null;

        if (args.Message.Data == null || !args.Message.Data.TryGetValue("hackerUpdate", out text))
        {
            if (args.Message.Notification != null)
            {
                text = args.Message.Notification.Body;
            }
        }

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        GameManager.instance.playerProfile.hackerUpdate = text;
        PlayerPrefs.SetString("hackerUpdate", text);

        if (hackerMessageUpdated != null)
        {
            hackerMessageUpdated();
        }
    }
}
