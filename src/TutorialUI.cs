/*
 * Drives a tutorial overlay: a message panel that types its text out and can sit at the top,
 * center or bottom of the screen, a pulsing hand pointer, and copies of scene objects placed under
 * a separate root. Callers poll two public flags. isMessageComplete is set when the typing tween
 * finishes, and isActionComplete is set when a highlighted Button copy is tapped; nothing here
 * resets either flag. Copies from HighlightObject pile up until ClearHighlightedObjects destroys
 * them. CloseMessage hides the panel, the raycast blocker and the hand together.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
	[SerializeField]
	private GameObject raycastBlocker;
	[SerializeField]
	private GameObject transparentBlocker;
	[SerializeField]
	private GameObject messagePanel;
	[SerializeField]
	private GameObject highlightedObjectsRoot;
	[SerializeField]
	private Text message;
	[SerializeField]
	private Text tapToContinueLabel;
	public GameObject hand;
	[SerializeField]
	private Text handLabel;

	public enum PanelLocation
	{
		top,
		center,
		bottom
	}

	[HideInInspector]
	public bool isActionComplete;
	[HideInInspector]
	public bool isMessageComplete;
	/// <summary>
	/// Copies created by HighlightObject; this list owns them, and ClearHighlightedObjects destroys
	/// them.
	/// </summary>
	private List<GameObject> highlightedObjects = new List<GameObject>();

	/// <summary>
	/// The current typing tween, kept so that a later SetMessage can kill it before it retypes.
	/// </summary>
	private Tweener messageTweener;

	private void Start()
	{
		StartHandScaleTweening();

		// An endless yoyo between normal scale and 1.25x, 0.4 s each way; it keeps running while
		// the label is hidden.
		tapToContinueLabel.transform.DOScale(1.25f, 0.4f).SetLoops(-1, LoopType.Yoyo);
	}

	public void StartHandScaleTweening()
	{
		// Scale is reset to one first, so the yoyo toward 0.75 always starts from full size.
		hand.transform.localScale = Vector3.one;
		hand.transform.DOScale(0.75f, 0.55f).SetLoops(-1, LoopType.Yoyo);
	}

	public void HighlightObject(GameObject obj, bool pulse = true)
	{
		// The copy is parented to highlightedObjectsRoot and then given the source's world
		// position and local scale, so it sits over the original.
		GameObject newObj = Instantiate(obj, highlightedObjectsRoot.transform);
		newObj.transform.position = obj.transform.position;
		newObj.transform.localScale = obj.transform.localScale;

		Button button = newObj.GetComponentInChildren<Button>();

		// Only when pulse is set does a Button in the copy get the pointing hand and set
		// isActionComplete on tap. Otherwise the copy is for display only.
		if (button != null && pulse)
		{
			hand.SetActive(true);
			SetHandLabel("TAP HERE");

			hand.transform.position = button.transform.position;

			// The listener goes on the copy's button only, so tapping the original does not set
			// the flag.
			button.onClick.AddListener(() =>
			{
				isActionComplete = true;
			});
		}

		highlightedObjects.Add(newObj);
	}

	public void ClearHighlightedObjects()
	{
		for (int i = 0; i < highlightedObjects.Count; i++)
		{
			Destroy(highlightedObjects[i]);
		}

		highlightedObjects.Clear();
	}

	public void SetTransparentBlocker(bool _isActive)
	{
		transparentBlocker.SetActive(_isActive);
	}

	public void SetMessage(string _message, bool isTapToContinue = true, bool activeBlocker = true, bool activateTransparentBlocker = false)
	{
		if (activeBlocker)
		{
			raycastBlocker.SetActive(true);
		}

		// raycastBlocker is only ever switched on here, but the transparent blocker is always set
		// to the flag, so a call with the default hides it.
		transparentBlocker.SetActive(activateTransparentBlocker);

		AudioManager.instance.PlaySoundEffect("Notification");

		messagePanel.SetActive(true);

		// Killing without completing skips the old tween's OnComplete, so an interrupted message
		// never sets isMessageComplete.
		if (messageTweener != null && messageTweener.IsPlaying())
		{
			messageTweener.Kill(false);
		}

		message.text = string.Empty;

		// Typing time grows with length; for example, a textDuration of 0.1 and a 40-character
		// message give 0.1 × 40 × 0.5 = 2 s.
		float typingDuration = Constants.Tweening.textDuration * _message.Length * 0.5f;

		messageTweener = message.DOText(_message, typingDuration)
		.SetEase(Ease.Linear)
		.OnComplete(() =>
		{
			isMessageComplete = true;
			tapToContinueLabel.gameObject.SetActive(isTapToContinue);
		});

		// Hidden at once; the completion callback shows it again only if isTapToContinue is true.
		tapToContinueLabel.gameObject.SetActive(false);
	}

	public void CloseMessage()
	{
		raycastBlocker.SetActive(false);
		messagePanel.SetActive(false);

		hand.SetActive(false);
	}

	public void SetHandLabel(string text)
	{
		handLabel.text = text;
	}

	public void SetMessagePanelLocation(PanelLocation location)
	{
		RectTransform rt = messagePanel.GetComponent<RectTransform>();

		// Anchors move to the midpoint of the chosen edge and the offset is measured from there:
		// 375 units down from the top, zero at the center, or 300 up from the bottom.
		switch (location)
		{
			case PanelLocation.top:

				rt.anchorMax = new Vector2(0.5f, 1.0f);
				rt.anchorMin = new Vector2(0.5f, 1.0f);
				rt.anchoredPosition = Vector3.down * 375f;

				break;

			case PanelLocation.center:

				rt.anchorMax = new Vector2(0.5f, 0.5f);
				rt.anchorMin = new Vector2(0.5f, 0.5f);
				rt.anchoredPosition = Vector3.zero;

				break;

			case PanelLocation.bottom:

				rt.anchorMax = new Vector2(0.5f, 0.0f);
				rt.anchorMin = new Vector2(0.5f, 0.0f);
				rt.anchoredPosition = Vector3.up * 300;

				break;

			default:
				break;
		}
	}
}
