using UnityEngine;

/// <summary>
/// Stacks the active children from the top down (children anchored and pivoted at the top). A
/// child is as tall as its tallest active part, so an entry whose expanded part is shown pushes
/// the ones below it down. The group's own height is set to fit them, for its ScrollRect.
/// </summary>
public class CustomVerticalLayoutGroup : MonoBehaviour
{
    [SerializeField] private float spacing;

    public void UpdateLayout()
    {
        float y = 0;
        bool first = true;

        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }

            if (!first)
            {
                y += spacing;
            }
            first = false;

            RectTransform rect = child.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -y);
            y += GetHeight(rect);
        }

        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
    }

    private float GetHeight(RectTransform rect)
    {
        float height = rect.rect.height;

        foreach (Transform part in rect)
        {
            if (part.gameObject.activeSelf)
            {
                height = Mathf.Max(height, part.GetComponent<RectTransform>().rect.height);
            }
        }

        return height;
    }
}
