// Stand-in for Unity's uGUI (UnityEngine.UI: Graphic, Text, Image, RawImage, Selectable, Button, Toggle,
// ScrollRect, GridLayoutGroup) and UnityEngine.Canvas, CanvasGroup, RectOffset. Nothing is drawn; the
// grid layout really positions its children.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
            // Only reruns the enabled grid layouts; Unity rebuilds every pending layout and
            // graphic.
            UI.GridLayoutGroup.LayoutAll();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool ignoreParentGroups;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal
        {
            get { return left + right; }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float fill = 1f;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>False when this or a parent CanvasGroup (up to one ignoring its parents) refuses interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Keeps the normalized scroll position (0..1 on each axis, beyond while over-scrolled).</summary>
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        /// <summary>
        /// Only stores the value and raises onValueChanged; unlike Unity, the content is never
        /// moved, and the value is not derived from the content's bounds.
        /// </summary>
        Vector2 position = Vector2.up;

        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                if (position == value)
                {
                    return;
                }
                position = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    /// <summary>Lays its active children out row by row from the top-left corner, each sized to cellSize.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        static readonly List<GridLayoutGroup> enabledGroups = new List<GridLayoutGroup>();

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;

        static GridLayoutGroup()
        {
            EngineHost.OnReset += enabledGroups.Clear;
        }

        internal static void LayoutAll()
        {
            foreach (GridLayoutGroup grid in enabledGroups.ToArray())
            {
                if (grid != null && grid.isActiveAndEnabled)
                {
                    grid.Layout();
                }
            }
        }

        void OnEnable()
        {
            enabledGroups.Add(this);
        }

        void OnDisable()
        {
            enabledGroups.Remove(this);
        }

        void LateUpdate()
        {
            Layout();
        }

        void Layout()
        {
            List<RectTransform> children = new List<RectTransform>();
            foreach (Transform child in transform)
            {
                RectTransform rt = child as RectTransform;
                if (rt != null && child.gameObject.activeSelf)
                {
                    children.Add(rt);
                }
            }
            int columns = Columns(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                int col = i % columns, row = i / columns;
                children[i].sizeDelta = cellSize;
                // The offset is stored straight into localPosition and the child's anchors are
                // left unchanged, so cells sit relative to the grid's own position, unlike Unity,
                // which anchors each child to the grid's top-left corner. It also ignores
                // childAlignment, startCorner and startAxis, and runs on every LateUpdate rather
                // than when the layout changes.
                children[i].anchoredPosition = new Vector2(
                    padding.left + col * (cellSize.x + spacing.x) + cellSize.x / 2f,
                    -(padding.top + row * (cellSize.y + spacing.y) + cellSize.y / 2f));
            }
        }

        int Columns(int count)
        {
            int n = Mathf.Max(1, constraintCount);
            if (constraint == Constraint.FixedColumnCount)
            {
                return n;
            }
            if (constraint == Constraint.FixedRowCount)
            {
                return Mathf.Max(1, (count + n - 1) / n);
            }
            RectTransform rt = transform as RectTransform;
            float width = rt != null ? rt.rect.width : 0f;
            return Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }
    }
}
