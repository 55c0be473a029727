/*
 * Lets the player swap two movable circuit tiles by drag and drop, checked each frame while no
 * menu is open. A press on a movable tile makes it the start tile and shows a draggable copy at
 * the cursor. While the button is held, the copy follows the cursor and raycasts pick a
 * highlighted end tile. On release, the two tiles exchange the types recorded when they were
 * picked, and a swap sound plays. startTile and endTile carry the drag state between frames and
 * are cleared on every release.
 */
using UnityEngine;
using DG.Tweening;

public class CTCInput : MonoBehaviour
{
    [SerializeField] private CircuitTile swapTileA;
    [SerializeField] private CircuitTile swapTileB;
    [SerializeField] private GameUI gameUI;
    [SerializeField] private CircuitTile draggableTile;
    [SerializeField] private Color highlightColor;
    [SerializeField] private Color startColor;

    private CircuitTile startTile;   
    private CircuitTile endTile;
    /// <summary>
    /// The types are captured when each tile is picked, so the swap on release uses the values seen
    /// at selection.
    /// </summary>
    private CloseTheCircuit.TileType startTileOriginal;
    private CloseTheCircuit.TileType endTileOriginal;


    private void Update()
    {
        // Returning early freezes input, and any drag state stays as it is until the menu closes.
        if (gameUI.IsMenuActive()) return; 

        // Cancels a drag if the start tile stops being movable while it is held, hiding the copy
        // and dropping the end tile's highlight.
        if (startTile != null && !startTile.isMovable)
        {
            draggableTile.gameObject.SetActive(false);
            startTile = null;
            if(endTile != null)
            {
                endTile.HideOutline();
                endTile = null;
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                CircuitTile tile = hit.collider.GetComponent<CircuitTile>();
                // A hit on a non-tile or a non-movable tile starts no drag, so the hold and
                // release branches below then do nothing.
                if (tile != null && tile.isMovable)
                {
                    startTile = tile;
                    startTileOriginal = startTile.type;
                    tile.SetOutline(startColor);
                    draggableTile.gameObject.SetActive(true);
                    draggableTile.SetTile(tile.type, false);
                    Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // Sets z to 0 so the copy sits on that plane rather than at the depth
                    // ScreenToWorldPoint gives for a zero-depth mouse position.
                    position.z = 0;
                    draggableTile.transform.position = position; 
                }
            }
        }

        if (Input.GetMouseButton(0))
        {
            if(draggableTile.gameObject.activeInHierarchy)
            {
                Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                position.z = 0;
                draggableTile.transform.position = position;
                
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    CircuitTile tile = hit.collider.GetComponent<CircuitTile>();
                    // Only a new movable tile that is neither the start nor the current end
                    // becomes the end, so hovering the same end does not highlight it again.
                    if (tile != null && tile != endTile && tile != startTile && tile.isMovable)
                    {
                        // Switching targets removes the old highlight and reapplies both recorded
                        // types before the new end is captured.
                        if (endTile != null)
                        {
                            endTile.HideOutline();

                            startTile.SetTile(startTileOriginal, false);
                            endTile.SetTile(endTileOriginal, false);
                            endTile = null;
                        }
                        endTile = tile;
                        endTileOriginal = tile.type;
                        tile.SetOutline(highlightColor);
                    }
                }
                else
                {
                    // When the pointer is over nothing, the current target is cleared, so a
                    // release there performs no swap.
                    if (endTile != null)
                    {
                        endTile.HideOutline();

                        startTile.SetTile(startTileOriginal, false);
                        endTile.SetTile(endTileOriginal, false);
                        endTile = null;
                    }
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (startTile != null)
            {
                startTile.HideOutline();
                draggableTile.gameObject.SetActive(false);
                // isMovable is checked again here because the end tile's state may have changed
                // since it was highlighted.
                if (endTile != null && endTile.isMovable)
                {                                       
                    // Example: if the start was recorded as type A and the end as type B, after
                    // release the start shows B and the end shows A.
                    startTile.SetTile(endTileOriginal, false);
                    endTile.SetTile(startTileOriginal, false);
                    AudioManager.instance.PlaySoundEffect("CTCSwap");
                    endTile.HideOutline();
                }
            }

            // Reset on every release, even when no drag happened, so the next press starts fresh.
            startTile = null;
            endTile = null;            
        }           
    }

    public void Clear()
    {
        // Only hides the dragged copy; startTile and endTile keep their values until the next
        // release.
        draggableTile.gameObject.SetActive(false);
    }

    private void SwapTileEffect()
    {
        swapTileA.gameObject.SetActive(true);
        swapTileA.gameObject.transform.position = startTile.transform.position;
        swapTileA.SetTile(startTile.type, false);
        swapTileB.gameObject.SetActive(true);
        swapTileB.gameObject.transform.position = endTile.transform.position;
        swapTileB.SetTile(endTile.type, false);

        swapTileA.transform.DOMove(endTile.transform.position, 0.3f).OnComplete(() =>
        {
            swapTileA.gameObject.SetActive(false);            
        });

        swapTileB.transform.DOMove(startTile.transform.position, 0.3f).OnComplete(() =>
        {
            swapTileB.gameObject.SetActive(false);
        });
    }
}
