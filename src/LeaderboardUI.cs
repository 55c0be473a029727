/*
 * Shows the leaderboard page and fills it with rows from the social manager in batches of 20 as
 * the player scrolls. OnEnable clears old rows, scrolls to the top, resets the position to 1 and
 * restarts InitCoroutine. That coroutine waits for any fetch in progress, requests entries, waits
 * for the result, chooses between the score list and a status message, and loads the first batch.
 * Update loads further batches when the list is scrolled past its bottom, throttled in time and
 * capped at MAX_ENTRIES. currentPosition is shared by LoadEntries and Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LeaderboardUI : MonoBehaviour 
{
	[SerializeField] private GameObject playerEntryPrefab;
	[SerializeField] private GameObject content;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private GameObject scoreGroup;

	[SerializeField] private StatusUI statusGroup;

	private const string LOADING_STATUS = "LOADING...";
	private const string LEADERBOARD_EMPTY_STATUS = "LOOKS LIKE NO ONE IS HERE";
	private const string IOS_AUTHENTICATION_FAIL_STATUS = "YOU MUST BE LOGGED INTO GAMECENTER";
	private const string ANDROID_AUTHENTICATION_FAIL_STATUS = "YOU MUST BE LOGGED INTO GOOGLE PLAY GAMES";

	/// <summary>
	/// 1-based rank of the next row to create; the matching entry is entries[currentPosition - 1].
	/// </summary>
	private int currentPosition;

	/// <summary>
	/// Running score for DEBUG_GetEntries, lowered for each generated entry and clamped at zero.
	/// </summary>
	private int DEBUG_SCORE;
	private const float TIME_BETWEEN_LOADS = 1.5f;
	/// <summary>
	/// Time.time of the last LoadEntries call, used with TIME_BETWEEN_LOADS to throttle scroll
	/// loading.
	/// </summary>
	private float timeAtLoad;

	private List<Leaderboards.LeaderboardEntry> entries;

	/// <summary>
	/// Kept so a re-enable can stop the previous run before starting a new one, and two runs never
	/// both append rows.
	/// </summary>
	private IEnumerator initCoroutine;

	private void OnEnable()
	{
		transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);

		// Destroy all child objects
		Transform[] childList = content.GetComponentsInChildren<Transform>();
		
		// GetComponentsInChildren also returns content itself, which is skipped. Deeper
		// descendants are included too, but they are destroyed with their row anyway.
		for (int i = 0; i < childList.Length; i++)
		{
			if (childList[i] != content.transform)
			{
				Destroy(childList[i].gameObject);
			}
		}

		// Vector2.one puts the vertical scroll at its top.
		scrollRect.normalizedPosition = Vector2.one;
		currentPosition = 1;
		if (initCoroutine != null)
		{
			StopCoroutine(initCoroutine);
		}
		initCoroutine = InitCoroutine();
		StartCoroutine(initCoroutine);
	}

	IEnumerator InitCoroutine()
	{
		statusGroup.gameObject.SetActive(true);
		scoreGroup.gameObject.SetActive(false);
		statusGroup.Set("SYSTEM_INITIALZING", LOADING_STATUS, true);

		bool _showLeaderboard = true;
		string _statusText = String.Empty;

		// An unauthenticated user still goes through the fetch below; the flag only keeps the
		// score list hidden and sets the message.
		if (!Social.Active.localUser.authenticated)
		{
			_showLeaderboard = false;
			_statusText = ANDROID_AUTHENTICATION_FAIL_STATUS;
		}

		// Waits for an earlier fetch to finish so a new request is not started on top of it.
		yield return new WaitUntil(() => { return !GameManager.instance.socialManager.isLeaderboardFetchInProgress; });

		GameManager.instance.socialManager.GetLeaderboardEntriesAndroid();

		yield return new WaitUntil(() => { return GameManager.instance.socialManager.isLeaderboardResultReady; });

		entries = GameManager.instance.socialManager.leaderboardEntries;

		// The empty-list message only applies when the list would otherwise be shown, so the
		// sign-in message takes precedence.
		if (entries.Count == 0 && _showLeaderboard)
		{
			_showLeaderboard = false;
			_statusText = LEADERBOARD_EMPTY_STATUS;
		}

		scoreGroup.gameObject.SetActive(_showLeaderboard);
		statusGroup.gameObject.SetActive(!_showLeaderboard);
		statusGroup.Set("SYSTEM_OFFLINE", _statusText, true);

		// Rows are created even when the score group stays hidden.
		LoadEntries(20);
	}

	public void OnClickSignIn()
	{
		GameManager.instance.socialManager.Authenticate();
	}

	public void OnClickSignOut()
	{
		if (Social.localUser.authenticated)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
		}
	}

	//DEBUG
	public void DEBUG_OnClickLeaderboard()
	{
		Debug.Log("DEBUG_SHOW_LEADERBOARD_UI");
		Social.ShowLeaderboardUI();
	}

	private void Update()
	{
		if (scrollRect.gameObject.activeInHierarchy)
		{
			// A y below 0 means the content has been dragged past its bottom edge.
			if (scrollRect.normalizedPosition.y < 0)
			{
				// For example, if the last load was at t = 10, the next is allowed after t = 11.5.
				// Loading stops once currentPosition reaches 100.
				if (Time.time > timeAtLoad + TIME_BETWEEN_LOADS && currentPosition < Leaderboards.MAX_ENTRIES)
				{
					LoadEntries(20);
				}
			}
		}
	}

	void LoadEntries(int n)
	{
		// Turns a count into an exclusive end index. With currentPosition 21 and n 20, the loop
		// runs i = 20..39, which covers ranks 21 to 40.
		n += currentPosition - 1;

		for (int i = currentPosition - 1; i < n; i++)
		{
			// Stops when the fetched list runs out, so currentPosition stays at Count + 1.
			if (i == entries.Count)
			{
				break; //no more left;
			}

			LeaderboardPlayerEntryUI entry = Instantiate(playerEntryPrefab, content.transform).GetComponent<LeaderboardPlayerEntryUI>();
			entry.Set(entries[i].rank, entries[i].playerName, entries[i].score, entries[i].isPlayer);
			// Sets each row to the content's width so it fills the list horizontally.
			entry.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, content.GetComponent<RectTransform>().rect.width);

			currentPosition ++;
		}

		// Updated even when no row was created, so the throttle restarts after every call.
		timeAtLoad = Time.time;
	}

	/// <summary>
	/// Hides the page and clears its rows; OnEnable clears them again on the next open.
	/// </summary>
	public void Close()
	{
		gameObject.SetActive(false);

		// Destroy all child objects
		Transform[] childList = content.GetComponentsInChildren<Transform>();

		for (int i = 0; i < childList.Length; i++)
		{
			if (childList[i] != content.transform)
			{
				Destroy(childList[i].gameObject);
			}
		}
	}
		
	/// <summary>
	/// Replaces entries with n generated rows ranked from currentPosition upward, with
	/// non-increasing scores.
	/// </summary>
	public List<Leaderboards.LeaderboardEntry> DEBUG_GetEntries(int n)
	{
		entries = new List<Leaderboards.LeaderboardEntry>();
		
		for (int i = 0; i < n; i++)
		{
			Leaderboards.LeaderboardEntry entry = new Leaderboards.LeaderboardEntry();
			entry.rank = currentPosition + i;
			entry.playerName = "ninja" + UnityEngine.Random.Range(0, 9999);
			DEBUG_SCORE -= UnityEngine.Random.Range(50, 500);
			DEBUG_SCORE = Mathf.Clamp(DEBUG_SCORE, 0, Int32.MaxValue);
			entry.score = DEBUG_SCORE;
			entries.Add(entry);
		}
		
		return entries;
	}

	/// <summary>
	/// Replaces entries with ten fixed rows ranked 1 to 10 with descending scores.
	/// </summary>
	public List<Leaderboards.LeaderboardEntry> DEBUG_GetCustomEntries()
	{
		entries = new List<Leaderboards.LeaderboardEntry>();
		
		Leaderboards.LeaderboardEntry entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 1;
		entry.playerName = "Sample Player One";
		entry.score = 20000;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 2;
		entry.playerName = "Sample Player Two";
		entry.score = 18500;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 3;
		entry.playerName = "ThreatLvlMidnite";
		entry.score = 16200;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 4;
		entry.playerName = "kingme";
		entry.score = 12100;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 5;
		entry.playerName = "xxBURGERSxx";
		entry.score = 9800;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 6;
		entry.playerName = "CyberKid 7";
		entry.score = 9200;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 7;
		entry.playerName = "ninjazz";
		entry.score = 8700;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 8;
		entry.playerName = "Agent Zero";
		entry.score = 6400;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 9;
		entry.playerName = "spyninjalife";
		entry.score = 5800;
		entries.Add(entry);
		
		entry = new Leaderboards.LeaderboardEntry();
		entry.rank = 10;
		entry.playerName = "Operation X";
		entry.score = 3600;
		entries.Add(entry);
		
		return entries;
	}
}
