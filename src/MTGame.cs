/*
 * Builds a sequence of colored triggers for a mini game. On Start it sets the game manager's
 * current game type, starts either the tutorial or the main coroutine depending on the manager's
 * tutorial flag, and attaches the restart and continue handlers to the UI events. Setup fills a
 * new sequence with random trigger colors and then initializes scoring.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MTGame : MonoBehaviour {
	/// <summary>
	/// Number of random entries Setup puts in a new sequence.
	/// </summary>
	const int INITIAL_SEQUENCE_LENGTH = 3;

	[Header ("UI Elements")]
	[SerializeField]
	GameUI gameUI;

	[SerializeField]
	MiniGameScoring scoring;

	[SerializeField]
	Image greenTrigger;
	[SerializeField]
	Image yellowTrigger;
	[SerializeField]
	Image blueTrigger;
	[SerializeField]
	Image redTrigger;

	GameState gameState = GameState.none;

	public enum TriggerType {
		Green,
		Yellow,
		Blue,
		Red
	}

	/// <summary>
	/// Null until Setup runs, so AddToSequence must only be called after it.
	/// </summary>
	List<TriggerType> sequence;

	void Start () {
		GameManager.instance.gameType = GameManager.GameType.UnlockTheLock;
		if (GameManager.instance.isGameTutorial) {
			StartCoroutine (TutorialCoroutine ());
		} else {
			StartCoroutine (GameCoroutine ());
		}
		gameUI.onRestart += RestartLevel;
		gameUI.onContinue += ResumeLevel;
	}

	void Setup () {
		sequence = new List<TriggerType> ();
		for (int x = 0; x < INITIAL_SEQUENCE_LENGTH; ++x) {
			AddToSequence ();
		}
		scoring.Init ();
	}

	void AddToSequence () {
		// The integer Range excludes its maximum, so with four enum names this picks 0 to 3, one
		// value per TriggerType.
		sequence.Add ((TriggerType) UnityEngine.Random.Range (0, System.Enum.GetNames (typeof (TriggerType)).Length));
	}

	IEnumerator WatchSequenceCoroutine () {
		yield return null;
	}

	IEnumerator InputSequenceCoroutine () {
		yield return null;
	}

	void RestartLevel () {
		Debug.LogError ("Not Implemented");
	}

	void ResumeLevel () {
		Debug.LogError ("Not Implemented");
	}

	IEnumerator TutorialCoroutine () {
		yield return null;
		Debug.LogError ("Not Implemented");

	}

	IEnumerator GameCoroutine () {
		yield return null;
		Debug.LogError ("Not Implemented");
	}

	#region Trigger Clicks

	public void OnClickGreenTrigger () {
	}

	public void OnClickYelloTrigger () {
	}

	public void OnClickBlueTrigger () {
	}

	public void OnClickRedTrigger () {
	}

	#endregion

	enum GameState {
		none,
		pass,
		fail,
		restart
	}
}
