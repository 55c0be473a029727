/*
 * Swaps a tab's sprite between selected and normal and tweens its scale and height over 0.25
 * seconds, relative to its position at Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HomeTabUI : MonoBehaviour
{
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Image image;

    private RectTransform rt;
    private Vector3 startPos;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        // Both tweens use this base, so repeated selects never drift upward.
        startPos = rt.anchoredPosition;
    }

    public void Select()
    {
        image.sprite = selectedSprite;
        transform.DOScale(1.25f, 0.25f);
        rt.DOAnchorPosY(startPos.y + 20f, 0.25f);
    }

    public void Unselect()
    {
        image.sprite = normalSprite;
        transform.DOScale(1f, 0.25f);
        rt.DOAnchorPos(startPos, 0.25f);
    }
}
