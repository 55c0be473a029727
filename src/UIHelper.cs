/*
 * Persistent singleton for shared UI: notify and confirm dialogs with stored callbacks, a loading
 * spinner, an "unlocks at rank" toast, an ad-personalization prompt, and currency icons that fly
 * to a counting label. The first instance survives scene loads and registers OnSceneLoaded, which
 * finishes any running toast fade; any later instance destroys its own GameObject. Each dialog
 * keeps a single callback slot, so opening it again before it closes replaces the earlier
 * callback. The currency animation blocks input through inputBlocker until its last icon lands.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIHelper : MonoBehaviour
{
	public enum CurrencyType
	{
		bits,
		shards
	}

	public enum PanelLocation
	{
		top,
		center,
		bottom
	}

	public GameObject inputBlocker;

	[SerializeField]
	private GameObject loading;
	public VideoUI videoUI;
	public static UIHelper instance;
	public RatingUI rating;

	[SerializeField]
	private RectTransform unlocksAt;

	public TutorialUI tutorialUI;

	[Header("Notify Group")]
	[SerializeField] private GameObject notifyGroup;
	[SerializeField] private Text notifyText;
	[SerializeField] private Text notifyTitle;

	/// <summary>
	/// Run by CloseNotify after the group is hidden; each Notify call overwrites it, with null when
	/// no callback is passed.
	/// </summary>
	private System.Action onNotifyClosed;

	[Header("Confirm Group")]
	[SerializeField] private GameObject confirmGroup;
	[SerializeField] private Text confirmMessage;
	[SerializeField] private Text confirmTitle;

	/// <summary>
	/// Set by Confirm and not cleared on close, so they stay until the next Confirm.
	/// </summary>
	private System.Action onConfirmYes;
	private System.Action onConfirmNo;

	[Header("Personalized Ads")]
	[SerializeField] private GameObject adPrivacyGroup;
	private System.Action onAdPrivacyComplete;

	const string AD_PRIVACY_TITLE = "Personalize Your Ad Experience";
	const string AD_PRIVACY_YES = "Great. We Hope you enjoy your personalized ad experience.";
	const string AD_PRIVACY_NO = "We won't collect your data for personalized advertising in the app.";

	[Header("Currency Icons")]
	[SerializeField] private Sprite bitIcon;
	[SerializeField] private Sprite shardIcon;
	/// <summary>
	/// Icons reused by CurrencyAnimation; the array length caps how many fly in one animation.
	/// </summary>
	[SerializeField] private RectTransform[] currencyIcons;
	[SerializeField] private Image rewardIcon;
	[SerializeField] private Sprite bitPackIcon;
	[SerializeField] private Sprite shardPackIcon;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(instance);

			SceneManager.sceneLoaded += OnSceneLoaded;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// DOKill(true) completes the fade, so its OnComplete restores alpha and hides the toast
		// instead of leaving it half faded.
		unlocksAt.GetComponent<CanvasGroup>().DOKill(true);
	}

	public void CurrencyAnimation(Vector3 from,
								  Vector3 to,
								  CurrencyType type,
								  int start,
								  int end,
								  Text text,
								  float startDelay = 0.8f)
	{
		const float duration = 0.35f;
		const float shakeDuration = 0.35f;

		const float iconSpawnDelay = 0.1f;
		// The amount spent or gained
		int difference = end - start;

		// The amount of icons to spawn
		int countClamped = Mathf.Clamp(difference, 0, currencyIcons.Length);

		for (int i = 0; i < countClamped; i++)
		{
			if (type == CurrencyType.bits)
			{
				currencyIcons[i].GetComponent<Image>().sprite = bitIcon;
			}
			else
			{
				currencyIcons[i].GetComponent<Image>().sprite = shardIcon;
			}
		}

		// With no gain, nothing animates and the final value is shown directly.
		if (countClamped == 0)
		{
			text.text = end.ToString("N0");
			return;
		}

		float spawnDelay = startDelay;

		inputBlocker.SetActive(true);

		// Integer division: 30 over 10 icons adds 3 per hit, but 25 over 10 adds 2, reaching only
		// 120 of 125, so the last icon writes end itself.
		int incrementPerHit = difference / countClamped;
		int textValue = start;

		for (int i = 0; i < countClamped; i++)
		{
			// Each icon starts at from and leaves 0.1 s after the one before it, with the first
			// one waiting startDelay.
			currencyIcons[i].transform.position = from;

			// A per-iteration copy, so each closure captures its own index rather than the shared
			// loop variable.
			int iconIndex = i;

			currencyIcons[i].transform.DOMove(to, duration)
						   .SetEase(Ease.Linear)
						   .SetDelay(spawnDelay)
						   .OnStart(() =>
			{
				// The first icon starts the counting sound; the last one stops it.
				if (iconIndex == 0)
				{
					AudioManager.instance.PlaySoundEffect("Counting");
				}

				currencyIcons[iconIndex].gameObject.SetActive(true);

				rewardIcon.transform.DOShakePosition(0.05f, 25f, 10, 90, false, true);
			})
						   .OnComplete(() =>
			{
				// Update text
				textValue += incrementPerHit;
				text.text = textValue.ToString("N0");

				// Deactivate
				currencyIcons[iconIndex].transform.DOShakePosition(shakeDuration, 10f, 10, 90, false, true)
								 .OnComplete(() =>
				{
					currencyIcons[iconIndex].gameObject.SetActive(false);

					// Only the last icon's shake unblocks input, writes the exact end value and
					// stops the sound. All icons share one duration and their delays are
					// staggered, so it finishes last.
					if (iconIndex == countClamped - 1)
					{
						inputBlocker.SetActive(false);

						text.text = end.ToString("N0");
						AudioManager.instance.StopSoundEffect("Counting");
					}
				});
			});

			spawnDelay += iconSpawnDelay;
		}
	}

	public void ActivateRewardIcon(CurrencyType type)
	{
		const float duration = 0.75f;

		rewardIcon.sprite = type == CurrencyType.bits ? bitPackIcon : shardPackIcon;
		rewardIcon.gameObject.SetActive(true);

		// From() animates from zero scale and 1800° (five turns) back to the current values over
		// 0.75 s.
		rewardIcon.transform.DOScale(Vector3.zero, duration).From();
		rewardIcon.transform.DORotate(Vector3.forward * 1800f, duration, RotateMode.FastBeyond360).From();
	}

	public IEnumerator DeactivateRewardIconCoroutine()
	{
		const float duration = 0.3f;

		// Spawn tweens are killed and the transform reset, so the shrink starts from full size and
		// nothing fights it.
		rewardIcon.transform.DOKill();

		rewardIcon.transform.localScale = Vector3.one;
		rewardIcon.transform.rotation = Quaternion.identity;

		rewardIcon.transform.DOScale(Vector3.zero, duration);

		yield return new WaitForSeconds(duration);

		// Full scale is restored after the shrink, so the next ActivateRewardIcon's From tweens
		// end at normal size.
		rewardIcon.transform.localScale = Vector3.one;
		rewardIcon.transform.rotation = Quaternion.identity;

		rewardIcon.gameObject.SetActive(false);
	}


	public void Notify(string message, string title = "Notify", System.Action onClosed = null)
	{
		onNotifyClosed = onClosed;

		notifyGroup.SetActive(true);

		// From() fades the group in from transparent to its current alpha.
		notifyGroup.GetComponent<CanvasGroup>().DOFade(0f, Constants.Tweening.fadeDuration).From();

		notifyText.text = message;

		notifyTitle.text = title;

		AudioManager.instance.PlaySoundEffect("Notification");
	}

	public void CloseNotify()
	{
		AudioManager.instance.PlaySoundEffect("Click");

		notifyGroup.SetActive(false);
		if (onNotifyClosed != null)
		{
			onNotifyClosed();
		}
	}

	public void Confirm(string msg, string title, System.Action yesCallback, System.Action noCallback = null, bool ignoreTimescale = false)
	{
		confirmGroup.SetActive(true);

		AudioManager.instance.PlaySoundEffect("Notification");

		// SetUpdate(ignoreTimescale) lets the fade run even when the timescale is zero, for
		// example while paused.
		confirmGroup.GetComponent<CanvasGroup>().DOFade(0f, Constants.Tweening.fadeDuration).From().SetUpdate(ignoreTimescale);

		confirmMessage.text = msg.ToUpper();
		confirmTitle.text = title.ToUpper();

		onConfirmNo = noCallback;
		onConfirmYes = yesCallback;
	}

	public void CloseConfirm()
	{
		// Only hides the group; the Yes and No handlers call this after running their callback.
		confirmGroup.SetActive(false);
		AudioManager.instance.PlaySoundEffect("Click");
	}

	public void EnableLoading()
	{
		loading.SetActive(true);
		loading.transform.Find("Icon").localScale = Vector3.one;
		// Relative incremental loops turn the icon one full turn every 2 s, with each loop
		// continuing from where the last ended; DisableLoading completes and kills this tween.
		loading.transform.Find("Icon").DORotate(Vector3.forward * 360f, 2.0f, RotateMode.FastBeyond360)
						.SetLoops(-1, LoopType.Incremental)
						.SetRelative()
						.SetEase(Ease.Linear);
	}

	public void DisableLoading()
	{
		loading.transform.Find("Icon").DOKill(true);
		loading.SetActive(false);
	}

	public void OnClickConfirmYes()
	{
		if (onConfirmYes != null)
		{
			onConfirmYes();
		}

		CloseConfirm();
	}

	public void OnClickConfirmNo()
	{
		if (onConfirmNo != null)
		{
			onConfirmNo();
		}

		CloseConfirm();
	}

	public void SetUnlocksAt(PanelLocation location, int rank)
	{
		// A toast that is already showing has its fade completed first, which resets alpha and
		// hides it, before it is shown again with the new rank.
		if (unlocksAt.gameObject.activeInHierarchy)
		{
			unlocksAt.GetComponent<CanvasGroup>().DOKill(true);
		}

		unlocksAt.gameObject.SetActive(true);

		unlocksAt.GetComponentInChildren<Text>().text = "UNLOCKS AT RANK " + rank;

		switch (location)
		{
			case PanelLocation.top:

				unlocksAt.anchorMax = new Vector2(0.5f, 1.0f);
				unlocksAt.anchorMin = new Vector2(0.5f, 1.0f);
				unlocksAt.anchoredPosition = Vector3.down * 300;

				break;

			case PanelLocation.center:

				unlocksAt.anchorMax = new Vector2(0.5f, 0.5f);
				unlocksAt.anchorMin = new Vector2(0.5f, 0.5f);
				unlocksAt.anchoredPosition = Vector3.zero;

				break;

			case PanelLocation.bottom:

				unlocksAt.anchorMax = new Vector2(0.5f, 0.0f);
				unlocksAt.anchorMin = new Vector2(0.5f, 0.0f);
				unlocksAt.anchoredPosition = Vector3.up * 300;

				break;

			default:
				break;
		}

		// The toast stays opaque for 2 s and fades over 1 s, then alpha is restored and it is
		// hidden, so the next call starts opaque.
		unlocksAt.GetComponent<CanvasGroup>().DOFade(0f, 1.0f)
											  .SetDelay(2.0f)
											  .OnComplete(() =>
		{
			unlocksAt.GetComponent<CanvasGroup>().alpha = 1f;
			unlocksAt.gameObject.SetActive(false);
		});
	}

	public void OpenAdPrivacy(System.Action onComplete)
	{
		// The popup is recorded as shown, in both the profile and PlayerPrefs, the first time it
		// opens.
		if (!GameManager.instance.playerProfile.isPersonlizedAdsPopupShown)
		{
			GameManager.instance.playerProfile.isPersonlizedAdsPopupShown = true;
			PlayerPrefsX.SetBool("isPersonlizedAdsPopupShown", true);
		}

		adPrivacyGroup.SetActive(true);

		adPrivacyGroup.GetComponent<CanvasGroup>().DOFade(0f, Constants.Tweening.fadeDuration).From();

		onAdPrivacyComplete = onComplete;
	}

	public void OnClickAdPrivacyLearnMore()
	{
		Application.OpenURL("https://www.appodeal.com/privacy-policy");
		AudioManager.instance.PlaySoundEffect("Click");
	}

	public void OnClickAdPrivacyYes()
	{
		GameManager.instance.playerProfile.isPersonalizedAdsAllowed = true;
		PlayerPrefsX.SetBool("isPersonalizedAdsAllowed", true);

		adPrivacyGroup.SetActive(false);

		// Consent is stored before the follow-up notice, and onAdPrivacyComplete runs only when
		// that notice is closed.
		Notify(AD_PRIVACY_YES,
			   AD_PRIVACY_TITLE,
			   onAdPrivacyComplete);

		AudioManager.instance.PlaySoundEffect("Click");
	}

	public void OnClickAdPrivacyNo()
	{
		GameManager.instance.playerProfile.isPersonalizedAdsAllowed = false;
		PlayerPrefsX.SetBool("isPersonalizedAdsAllowed", false);

		adPrivacyGroup.SetActive(false);

		Notify(AD_PRIVACY_NO,
			   AD_PRIVACY_TITLE,
			   onAdPrivacyComplete);

		AudioManager.instance.PlaySoundEffect("Click");
	}

	/// <summary>
	/// Counts the label from start to end over countDuration in unscaled time, so the count also
	/// runs while paused.
	/// </summary>
	public IEnumerator CountTo(int start, int end, Text text)
	{
		float timeElapsed = 0f;

		while (timeElapsed < Constants.Tweening.countDuration)
		{
			// Ends early if the label is destroyed during the count.
			if (text == null)
			{
				yield break;
			}

			float progress = timeElapsed / Constants.Tweening.countDuration;

			// The cast truncates; for example, start 0 and end 10 at progress 0.55 lerp to 5.5 and
			// show 5.
			text.text = ((int)Mathf.Lerp(start, end, progress)).ToString("N0");

			yield return null;

			timeElapsed += Time.unscaledDeltaTime;
		}

		// The loop exits before progress reaches 1, so the exact end value is written here.
		if (text != null)
		{
			text.text = end.ToString("N0");
		}
	}
}
