/*
 * Shows a title and description, either written at once or typed out with DOTween, with an
 * optional pointer image that blinks forever.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StatusUI : MonoBehaviour
{
    [SerializeField] private Image pointer;
    [SerializeField] private Text title;
    [SerializeField] private Text description;
    private Tweener tweener;
    private string scrambleChars = "!@#$%^&*()_+QWERTYUIOP{}ASDFGHJKL:ZXCVBNM<?>";

    private void Start()
    {
        if (pointer != null)
        {
            pointer.DOFade(0, 0.4f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void Set(string _title, string _description, bool effect = true)
    {
        if (!effect)
        {
            title.text = _title;
            description.text = _description;
        }
        else
        {
            // Only the description tween is tracked, so a new call stops a half-typed description
            // before starting over.
            if (tweener != null && tweener.IsPlaying())
            {
                tweener.Kill();
            }
            
            title.text = string.Empty;
            description.text = string.Empty;
            // Typing time grows with length: 20 characters take 20 times textDuration. The title
            // scrambles in over a fixed 0.25 s using scrambleChars.
            float duration = _description.Length * Constants.Tweening.textDuration;
            tweener = description.DOText(_description.ToUpper(), duration).SetEase(Ease.Linear);
            title.DOText(_title, 0.25f, false, ScrambleMode.Custom, scrambleChars).SetEase(Ease.InQuart);
        }
    }
}
