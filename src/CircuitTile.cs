/*
 * Drives one tile of the circuit puzzle's UI grid: its logical type, its sprite and rotation, its
 * outline, and the path a current takes through it. SetTile picks the movable, locked and
 * highlighted sprites for the tile's shape, and SetMovable and SetImmovable then switch between
 * them, so SetTile must come first. SetSize caches the RectTransform that GetTilePositions reads.
 * GetTilePositions turns the stored type and an incoming flow into world-space points from the
 * entry edge to the exit edge. The outline also acts as a click lock, which OnClickTile checks.
 */
using UnityEngine;
using UnityEngine.UI;
using static CloseTheCircuit;
using System.Collections.Generic;

public class CircuitTile : MonoBehaviour
{
    [SerializeField] private Sprite blockerSprite;
    [SerializeField] private Sprite straightSprite;
    [SerializeField] private Sprite cornerSprite;
    [SerializeField] private Sprite lockedBlockerSprite;
    [SerializeField] private Sprite lockedStraightSprite;
    [SerializeField] private Sprite lockedCornerSprite;
    [SerializeField] private Sprite highlightedStraightSprite;
    [SerializeField] private Sprite highlightedCornerSprite;
    [SerializeField] private Image tileImage;
    
    /// <summary>
    /// Logical tile type read by GetTilePositions and GetExitFlow. A preview call to SetTile leaves
    /// it unchanged.
    /// </summary>
    [HideInInspector] public TileType type;

    private Queue<Vector3> upcomingPosWithinTile;
    private RectTransform rectTransform;
    private BoxCollider bc;
    [SerializeField] private Image outline;
    /// <summary>
    /// Flow entering the tile, stored by SetFlow and read by GetExitFlow.
    /// </summary>
    private CurrentFlow currentFlow;

    /// <summary>
    /// Set only by SetMovable and SetImmovable; SetTile leaves it as it was.
    /// </summary>
    [HideInInspector] public bool isMovable;

    /// <summary>
    /// Sprite set chosen by SetTile for the tile's shape. SetMovable and SetImmovable only pick
    /// among these, so they show the wrong art if SetTile has not run yet.
    /// </summary>
    private Sprite movableSprite;
    private Sprite lockedSprite;
    private Sprite highlightedSprite;

    public Image timerFill;

    public void OnClickTile()
    {
        // A visible outline or a running auto-complete makes the click do nothing.
        if (outline.gameObject.activeInHierarchy || CloseTheCircuit.instance.autoCompleteInProgress)
        {
            return;
        }
    }

    private void Start()
    {
        upcomingPosWithinTile = new Queue<Vector3>();
    }
    
    /// <summary>
    /// Passing isHighlighted shows the highlighted sprite instead of the locked one. Either way the
    /// outline is hidden.
    /// </summary>
    public void SetImmovable(bool isHighlighted = false)
    {
        isMovable = false;
        if (isHighlighted) {
            tileImage.sprite = highlightedSprite;
        } else {
            tileImage.sprite = lockedSprite;
        }

        HideOutline();
    }

    public void SetMovable()
    {
        isMovable = true;
        tileImage.sprite = movableSprite;
    }

    [System.Obsolete("Deprecated")]
    public void ShowTile()
    {
    }

    /// <summary>
    /// Showing the outline also makes OnClickTile ignore clicks, since it tests the outline's
    /// activeInHierarchy.
    /// </summary>
    public void SetOutline(Color color)
    {
        outline.gameObject.SetActive(true);
        outline.color = color;
    }

    public void HideOutline()
    {
        outline.gameObject.SetActive(false);
    }

    public void SetFlow(CurrentFlow flow)
    {
        currentFlow = flow;
    }
    
    /// <summary>
    /// Maps the entering flow to the leaving flow. Straight tiles pass flow along their own axis,
    /// corners turn it, and any other pairing or a blocker gives none. Example: cornerBL returns up
    /// for flow left and right for flow down.
    /// </summary>
    [System.Obsolete]
    public CurrentFlow GetExitFlow()
    {
        switch (type)
        {
            case TileType.horizontal:
                if (currentFlow == CurrentFlow.right || currentFlow == CurrentFlow.left)
                {
                    return currentFlow;
                }
                return CurrentFlow.none;
            case TileType.vertical:
                if (currentFlow == CurrentFlow.up || currentFlow == CurrentFlow.down)
                {
                    return currentFlow;
                }
                return CurrentFlow.none;

            case TileType.cornerBL:
                if (currentFlow == CurrentFlow.left)
                {
                    return CurrentFlow.up;
                }
                else if (currentFlow == CurrentFlow.down)
                {
                    return CurrentFlow.right;
                }
                return CurrentFlow.none;
            case TileType.cornerBR:
                if (currentFlow == CurrentFlow.right)
                {
                    return CurrentFlow.up;
                }
                else if (currentFlow == CurrentFlow.down)
                {
                    return CurrentFlow.left;
                }
                return CurrentFlow.none;
            case TileType.cornerTL:
                if (currentFlow == CurrentFlow.up)
                {
                    return CurrentFlow.right;
                }
                else if (currentFlow == CurrentFlow.left)
                {
                    return CurrentFlow.down;
                }
                return CurrentFlow.none;
            case TileType.cornerTR:
                if (currentFlow == CurrentFlow.right)
                {
                    return CurrentFlow.down;
                }
                else if (currentFlow == CurrentFlow.up)
                {
                    return CurrentFlow.left;
                }
                return CurrentFlow.none;
            case TileType.blocker:
                return CurrentFlow.none;

            default:
                return CurrentFlow.none;
        }
    }

    /// <summary>
    /// Fetches the components lazily. GetTilePositions reads rectTransform, which only this method
    /// assigns, so SetSize must be called before it.
    /// </summary>
    public void SetSize(Vector2 _size)
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        if (bc == null)
        {
            bc = GetComponent<BoxCollider>();
        }
        rectTransform.sizeDelta = _size;
        if (bc != null)
        {
            // Converting the Vector2 size to a Vector3 gives the collider zero depth. A tile
            // without a BoxCollider is only resized.
            bc.size = _size;
        }
    }

    /// <summary>
    /// Returns world-space points for a flow heading into the tile. Straight tiles give the entry
    /// edge and the exit edge; corners add the centre between them. A blocker, or a flow the tile's
    /// shape doesn't accept, gives null.
    /// </summary>
    public Vector3[] GetTilePositions(CurrentFlow flow)
    {
        // Half the width is used for both axes, so tiles are assumed square. Example: width 100
        // at scale one gives entry and exit points 50 units from the centre.
        float hRad = rectTransform.sizeDelta.x * 0.5f * transform.lossyScale.x;
        switch (type)
        {
            case TileType.horizontal:
                // Flow left enters on the right edge and leaves on the left edge; flow right is
                // the reverse.
                if (flow == CurrentFlow.left)
                {
                    return new Vector3[] {
                        transform.position + Vector3.right * hRad,
                        transform.position + Vector3.left * hRad
                    };
                }
                else if (flow == CurrentFlow.right)
                {
                    return new Vector3[] {
                        transform.position + Vector3.left * hRad,
                        transform.position + Vector3.right * hRad
                    };
                }
                return null;
            case TileType.vertical:
                if (flow == CurrentFlow.up)
                {
                    return new Vector3[] {
                        transform.position + Vector3.down * hRad,
                        transform.position + Vector3.up * hRad
                    };
                }
                else if (flow == CurrentFlow.down)
                {
                    return new Vector3[] {
                        transform.position + Vector3.up * hRad,
                        transform.position + Vector3.down * hRad
                    };
                }
                return null;

            // Example: for a tile at (0,0,0) with hRad 50 and flow left, the points are (50,0,0),
            // (0,0,0) and (0,50,0). The path comes in from the right edge, turns at the centre and
            // leaves at the top.
            case TileType.cornerBL:
                if (flow == CurrentFlow.left)
                {
                    return new Vector3[] {
                        transform.position + Vector3.right * hRad,
                        transform.position,
                        transform.position + Vector3.up * hRad
                    };
                }
                else if (flow == CurrentFlow.down)
                {
                    return new Vector3[] {
                        transform.position + Vector3.up * hRad,
                        transform.position,
                        transform.position + Vector3.right * hRad
                    };
                }
                return null;
            case TileType.cornerBR:
                if (flow == CurrentFlow.right)
                {
                    return new Vector3[] {
                        transform.position + Vector3.left * hRad,
                        transform.position,
                        transform.position + Vector3.up * hRad
                    };
                }
                else if (flow == CurrentFlow.down)
                {
                    return new Vector3[] {
                        transform.position + Vector3.up * hRad,
                        transform.position,
                        transform.position + Vector3.left * hRad
                    };
                }
                return null;
            // Flow left enters on the right edge and leaves at the bottom. Flow up enters at the
            // bottom and leaves on the right.
            case TileType.cornerTL:
                if (flow == CurrentFlow.left)
                {
                    return new Vector3[] {
                        transform.position + Vector3.right * hRad,
                        transform.position,
                        transform.position + Vector3.down * hRad
                    };
                }
                else if (flow == CurrentFlow.up)
                {
                    return new Vector3[] {
                        transform.position + Vector3.down * hRad,
                        transform.position,
                        transform.position + Vector3.right * hRad
                    };
                }
                return null;
            // Flow right enters on the left edge and leaves at the bottom. Flow up enters at the
            // bottom and leaves on the left.
            case TileType.cornerTR:
                if (flow == CurrentFlow.right)
                {
                    return new Vector3[] {
                        transform.position + Vector3.left * hRad,
                        transform.position,
                        transform.position + Vector3.down * hRad
                    };
                }
                else if (flow == CurrentFlow.up)
                {
                    return new Vector3[] {
                        transform.position + Vector3.down * hRad,
                        transform.position,
                        transform.position + Vector3.left * hRad
                    };
                }
                return null;

            case TileType.blocker:
                return null;

            default:
                return null;
        }
    }

    /// <summary>
    /// With preview set, only the look changes and the stored type stays, so a tile can show a
    /// candidate shape without changing what the path logic sees.
    /// </summary>
    public void SetTile(TileType _type, bool preview = false)
    {
        if (!preview) {
            type = _type;
        }

        // Both straight types share one sprite and all four corners share another; the rotation
        // below tells them apart. A blocker sets only its movable and locked sprites.
        if (_type == TileType.horizontal || _type == TileType.vertical)
        {
            movableSprite = straightSprite;
            lockedSprite = lockedStraightSprite;
            highlightedSprite = highlightedStraightSprite;
        }
        else if (_type == TileType.cornerBL || _type == TileType.cornerBR || _type == TileType.cornerTL || _type == TileType.cornerTR )
        {
            movableSprite = cornerSprite;
            lockedSprite = lockedCornerSprite;
            highlightedSprite = highlightedCornerSprite;
        }
        else if (_type == TileType.blocker)
        {
            movableSprite = blockerSprite;
            lockedSprite = lockedBlockerSprite;
        }
        // Resets the look to the movable sprite without touching isMovable.
        tileImage.sprite = movableSprite;

        // set rotation
        switch (_type)
        {
            // Angles are turns about z from the base art. The horizontal straight is 0 and the
            // vertical is 90. For corners, TR is 0, TL is 90, BL is 180 and BR is 270.
            case TileType.horizontal:
                tileImage.transform.rotation = Quaternion.identity;
                break;
            case TileType.vertical:
                tileImage.transform.rotation = Quaternion.Euler(Vector3.forward * 90);
                break;

            case TileType.cornerBL:
                tileImage.transform.rotation = Quaternion.Euler(Vector3.forward * 180);
                break;
            case TileType.cornerBR:
                tileImage.transform.rotation = Quaternion.Euler(Vector3.forward * 270);
                break;
            case TileType.cornerTL:
                tileImage.transform.rotation = Quaternion.Euler(Vector3.forward * 90);
                break;
            case TileType.cornerTR:
                tileImage.transform.rotation = Quaternion.identity;
                break;
            case TileType.blocker:
                tileImage.transform.rotation = Quaternion.identity;
                break;
        }
    }

    /// <summary>
    /// Changes only the logical type; the sprite and rotation stay as they were.
    /// </summary>
    public void SetTileType(TileType _type)
    {
        type = _type;
    }

    /// <summary>
    /// Sets the image's local rotation, while SetTile sets its world rotation, so whichever runs
    /// last decides the angle. Right is 0, up 90, left 180 and down -90 degrees.
    /// </summary>
    public void SetRotation(Direction direction)
    {
        if (direction == Direction.left)
        {
            tileImage.transform.localRotation = Quaternion.Euler(Vector3.forward * 180);
        }
        else if (direction == Direction.right)
        {
            tileImage.transform.localRotation = Quaternion.identity;
        }
        else if (direction == Direction.up)
        {
            tileImage.transform.localRotation = Quaternion.Euler(Vector3.forward * 90);
        }
        else if (direction == Direction.down)
        {
            tileImage.transform.localRotation = Quaternion.Euler(Vector3.forward * -90);
        }
    }
}
