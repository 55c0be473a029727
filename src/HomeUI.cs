/*
 * Drives the home menu, where the player picks one of three mini-game tiles and then launches it.
 * The only record of the current pick is which "selected" highlight object is active, and
 * OnClickPlay reads those highlights to choose a scene. Each time the menu is enabled it punches
 * its scale, refreshes the hacker update panel, preselects the unlock-the-lock tile without a
 * sound, starts the tutorial if enabled, and shows the close-the-circuit lock for low ranks. Start
 * subscribes to hacker message updates and OnDestroy removes that handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class HomeUI : MonoBehaviour
{
	[SerializeField] private StatusUI miniGameDescription;
	[SerializeField] private StatusUI hackerUpdates;

	/// <summary>
	/// Exactly one of these three highlights is active after any selection method runs.
	/// </summary>
	[SerializeField] private GameObject closeTheCircuitSelected;
	[SerializeField] private GameObject unlockTheLockSelected;
	[SerializeField] private GameObject lockedGameSelected;

	[SerializeField] private Button playButton;

	/// <summary>
	/// Only a visual lock; the rank check that actually blocks launching is repeated in
	/// OnClickPlay.
	/// </summary>
	[SerializeField] private GameObject ctcLock;

	[SerializeField] private IntelUI intelUI;

	[SerializeField] private Transform intelRings;

	public const string closeTheCircuitTitle = "Hack Project Zorgo";
	public const string unlockTheLockTitle = "Destroy the Virus";
	private const string lockedGameTitle = "Coming Soon";

	private const string hackerUpdateTitle = "SPY NINJA NETWORK:";
	private const string defaultHackerUpdateDescription = "Get points with each Tool to help us take down Project Zorgo!";

	private string closeTheCircuitDescription = "Build circuits into Project Zorgo's computers to access their secret information";
	private string lockedGameDescription = "Stay tuned! More Spy Ninja Tools are under construction!";
	private string unlockTheLockDescription = "Project Zorgo is putting viruses in the Spy Ninja Network! They are trying to stop us from communicating with you.";

	private void OnEnable()
	{
		transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);

		SetHackerUpdates();

		// Passing false keeps the click sound from playing just because the menu opened.
		UnlockTheLock(false);

		if (GameManager.instance.tutorial.enabled)
		{
			GameManager.instance.tutorial.LoadTutorial();
		}

		// Recomputed on every enable, so a rank gained elsewhere shows up the next time the menu
		// opens.
		ctcLock.SetActive(GameManager.instance.playerProfile.GetRank().rank < Tutorial.CTC_UNLOCK_RANK);
	}

	private void Start()
	{
		// Subscribed once per object lifetime rather than per enable; the matching removal in
		// OnDestroy stops a destroyed menu from being called.
		GameManager.instance.notifications.hackerMessageUpdated += SetHackerUpdates;

		// Loops of -1 repeat forever, and each incremental loop adds another 360 degrees over 2
		// seconds at linear ease, so the rings spin at a steady rate.
		intelRings.DORotate(Vector3.forward * 360f, 2f, RotateMode.WorldAxisAdd).SetLoops(-1, LoopType.Incremental).SetRelative().SetEase(Ease.Linear);
	}

	private void OnDestroy()
	{
		GameManager.instance.notifications.hackerMessageUpdated -= SetHackerUpdates;
	}

	private void SetHackerUpdates()
	{
		string text = GameManager.instance.playerProfile.hackerUpdate;

		// Only an exact empty string is replaced; a null update is not equal to string.Empty and
		// is passed through unchanged.
		if (text == string.Empty)
		{
			text = defaultHackerUpdateDescription;
		}

		hackerUpdates.Set(hackerUpdateTitle, text, true);
	}

	public void OnClickUnlockTheLock()
	{
		UnlockTheLock();
	}

	/// <summary>
	/// playSFX defaults to true for button clicks; OnEnable passes false.
	/// </summary>
	private void UnlockTheLock(bool playSFX = true)
	{
		closeTheCircuitSelected.SetActive(false);
		lockedGameSelected.SetActive(false);
		unlockTheLockSelected.SetActive(true);

		miniGameDescription.Set(unlockTheLockTitle.ToUpper(), unlockTheLockDescription.ToUpper(), false);

		playButton.interactable = true;

		if (playSFX) AudioManager.instance.PlaySoundEffect("Click");
	}

	public void OnClickCloseTheCircuit()
	{
		closeTheCircuitSelected.SetActive(true);
		unlockTheLockSelected.SetActive(false);
		lockedGameSelected.gameObject.SetActive(false);

		miniGameDescription.Set(closeTheCircuitTitle.ToUpper(), closeTheCircuitDescription.ToUpper(), false);

		playButton.interactable = true;

		AudioManager.instance.PlaySoundEffect("Click");
	}

	public void OnClickLockedGame()
	{
		closeTheCircuitSelected.SetActive(false);
		unlockTheLockSelected.SetActive(false);
		lockedGameSelected.gameObject.SetActive(true);

		miniGameDescription.Set(lockedGameTitle.ToUpper(), lockedGameDescription.ToUpper(), false);

		// The locked tile cannot be launched, and if Play is still reached, the else branch of
		// OnClickPlay plays the error sound.
		playButton.interactable = false;

		AudioManager.instance.PlaySoundEffect("Click");
	}

	public void OnClickIntelButton()
	{
		intelUI.OpenIntel();

		AudioManager.instance.PlaySoundEffect("ElectronicClick");
	}

	public void OnClickPlay()
	{
		// activeInHierarchy is also false when a parent is inactive, so a highlight under an
		// inactive parent counts as not selected.
		if (closeTheCircuitSelected.activeInHierarchy)
		{
			// Below the unlock rank, an unlocks-at panel is shown at the bottom and the error
			// sound plays instead of loading the scene.
			if (GameManager.instance.playerProfile.GetRank().rank < Tutorial.CTC_UNLOCK_RANK) 
			{
				UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.bottom, Tutorial.CTC_UNLOCK_RANK);
				AudioManager.instance.PlaySoundEffect("Error");
				return;
			}

			AudioManager.instance.PlaySoundEffect("ElectronicClick");
			SceneManager.LoadScene("CloseTheCircuit");
		}
		else if (unlockTheLockSelected.activeInHierarchy)
		{
			SceneManager.LoadScene("UnlockTheLock");
			AudioManager.instance.PlaySoundEffect("ElectronicClick");
		}
		else
		{
			AudioManager.instance.PlaySoundEffect("Error");
		}
	}
}
