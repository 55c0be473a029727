/*
 * Draws a target as a polyline that runs along the path of points supplied by SOLDEREXLayout. The
 * line starts at headPos and stretches size units back against the direction of travel. Init must
 * run first, because it fetches the LineRenderer and stores the layout that every later method
 * uses. PlaceOnLayout rebuilds the polyline from headPos, targetIndex and size. The scaling
 * coroutine calls it every frame while size changes, and movement runs as a coroutine the layout
 * builds through MoveOnPath. SetState controls visibility and reuse, and OnTarget checks whether a
 * marker overlaps the drawn line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SOLDEREXTarget : MonoBehaviour
{
    [SerializeField]
    Color normalColor, movingColor, scalingColor, triggeredColor, reversalColor;
    [SerializeField]
    Material normalMaterial, reversalMaterial;
    /// <summary>
    /// Disabled means the line is hidden and IsAvailable reports the target as free for reuse.
    /// </summary>
    State state;
    [SerializeField]
    private float size;
    public float speed;

    [HideInInspector]
    public Vector3 headPos;
    [HideInInspector]
    public int targetIndex;
    [HideInInspector]
    public bool isMovingClockwise;
    /// <summary>
    /// Kept so the same coroutine instances can be stopped later; the Stop methods skip the call
    /// while a field is still null.
    /// </summary>
    private IEnumerator scalingCoroutine, moveCoroutine;
    SOLDEREXLayout layout;
    [HideInInspector]
    public Type type;
    LineRenderer lr;
    /// <summary>
    /// Texture offset units per second; Update multiplies it by Time.time.
    /// </summary>
    private float scrollSpeed = 3f;
    /// <summary>
    /// Repeats the texture four times along the line for the reversal material.
    /// </summary>
    private Vector2 tiling = new Vector2(4f, 1f);

    /// <summary>
    /// Scrolls the material offset with Time.time, so every target scrolls in step; reversal and
    /// normal scroll in opposite directions. Each reversal target scrolls its own material copy.
    /// </summary>
    private void Update()
    {
        if (lr.enabled)
        {
            if (type == Type.reversalClockwise || type == Type.reversalAntiClockwise)
                lr.material.SetTextureOffset("_MainTex", new Vector2(scrollSpeed * Time.time, 0));
            else if (type == Type.normal)
                normalMaterial.SetTextureOffset("_MainTex", new Vector2(-scrollSpeed * Time.time, 0));
        }
    }

    /// <summary>
    /// Moving and scaling keep whatever material is already set and change only the colour; every
    /// branch also turns the line on.
    /// </summary>
    public void SetType(Type _type)
    {
        if(_type == Type.normal)
        {
            lr.startColor = normalColor;
            lr.endColor = normalColor;
            lr.material = normalMaterial;
        }
        else if (_type == Type.reversalClockwise)
        {
            lr.startColor = reversalColor;
            lr.endColor = reversalColor;
            lr.material = reversalMaterial;
            lr.material.SetTextureScale("_MainTex", tiling);
            // The negative x scale mirrors the texture, so clockwise lines show it flipped
            // relative to anticlockwise ones.
            lr.material.SetTextureScale("_MainTex", new Vector2(-tiling.x, tiling.y));
        }
        else if (_type == Type.reversalAntiClockwise)
        {
            lr.startColor = reversalColor;
            lr.endColor = reversalColor;
            lr.material = reversalMaterial;
            lr.material.SetTextureScale("_MainTex", tiling);
        }
        else if (_type == Type.moving)
        {
            lr.startColor = movingColor;
            lr.endColor = movingColor;
        }
        else if (_type == Type.scaling)
        {
            lr.startColor = scalingColor;
            lr.endColor = scalingColor;
        }
        lr.enabled = true;
        this.type = _type;
    }

    public void SwitchDirection()
    {
        StopCoroutine(moveCoroutine);
        isMovingClockwise = !isMovingClockwise;
        // The current tail becomes the new head, so the line turns around in place instead of
        // jumping. The new target lies past every corner the line spans (the first line point is
        // a corner when the head was dropped near one).
        int steps = lr.GetPosition(0) == headPos ? lr.positionCount - 1 : lr.positionCount;
        headPos = lr.GetPosition(lr.positionCount - 1);
        for (int i = 0; i < steps; i++)
            layout.NextTarget(isMovingClockwise, ref targetIndex);
        // Restarts movement from the new headPos and targetIndex set above.
        moveCoroutine = layout.MoveOnPath(this);
        StartCoroutine(moveCoroutine);
    }
    #region Public Methods
    public void StartMovingTarget(bool _isMovingClockwise)
    {
        this.isMovingClockwise = _isMovingClockwise;
        // Advances targetIndex one step in the chosen direction before movement begins.
        layout.NextTarget(isMovingClockwise, ref targetIndex);

        moveCoroutine = layout.MoveOnPath(this);
        StartCoroutine(moveCoroutine);
    }
    public void StopMovingTarget()
    {
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
    }

    public void StartScaling(float _minSize, float _maxSize, float _duration)
    {
        scalingCoroutine = ScalingCoroutine(_minSize, _maxSize, _duration);
        StartCoroutine(scalingCoroutine);
    }
    public void StopScaling()
    {
        if (scalingCoroutine != null)
            StopCoroutine(scalingCoroutine);
    }
    #endregion

    #region Couroutines
    /// <summary>
    /// Ping-pongs size between the two bounds each _duration seconds until stopped. For example,
    /// with min 1, max 3 and duration 2, size is 1.5 at 0.5s rising, then falls from 3 back to 1.
    /// </summary>
    IEnumerator ScalingCoroutine(float _minSize, float _maxSize, float _duration)
    {
        bool _toggle = true;

        Vector3 _headToTail = (lr.GetPosition(lr.positionCount - 1) - lr.GetPosition(0)).normalized;

        while (true)
        {
            float timeElapsed = 0;
            while (timeElapsed < _duration)
            {
                if (_toggle)
                {
                    float _lerpSize = Mathf.Lerp(_minSize, _maxSize, timeElapsed / _duration);
                    float _delta = Mathf.Abs(size - _lerpSize);
                    size = _lerpSize;
                    PlaceOnLayout();

                }
                else
                {
                    float _lerpSize = Mathf.Lerp(_maxSize, _minSize, timeElapsed / _duration);
                    float _delta = Mathf.Abs(size - _lerpSize);
                    size = _lerpSize;
                    PlaceOnLayout();

                }
                // timeElapsed can pass _duration between frames, so a half-cycle may end just
                // short of the exact bound.
                timeElapsed += Time.deltaTime;
                yield return null;
            }
            _toggle = !_toggle;
            timeElapsed = 0;
        }
    }
    #endregion

    public void Init(SOLDEREXLayout _layout)
    {
        this.layout = _layout;
        lr = GetComponent<LineRenderer>();
        // Targets start hidden and available.
        SetState(State.Disabled);
    }

    /// <summary>
    /// targetIndex is the layout point the head travels toward. Anticlockwise it is the point
    /// before _nextIndex, wrapping at zero: with 6 layout points, _nextIndex 0 gives 5.
    /// </summary>
    public void SetPosition(Vector3 _pos, int _nextIndex)
    {
        headPos = _pos;
        if (isMovingClockwise)
        {
            targetIndex = _nextIndex;
        }
        else
        {
            targetIndex = _nextIndex - 1;
            if (targetIndex < 0)
                targetIndex = layout.lr.positionCount - 1;
        }
    }

    /// <summary>
    /// Works from the head against the travel direction, taking one layout point per pass and
    /// spending size on each full segment. It stops inside the first segment longer than what
    /// remains. For example, size 3 with segments of 1 and 5 gives head, corner, then a point 2
    /// units into the next segment.
    /// </summary>
    public void PlaceOnLayout()
    {
        float minLineLength = 0.2f;

        Vector3 currentPos = headPos;
        float currentSize = size;
        int currentTargetIndex = targetIndex;

        List<Vector3> list = new List<Vector3>();
        list.Add(headPos);

        int safetyCheck = 0;

        while (true)
        {
            // Uses a local copy of the index, so the target's own targetIndex is not changed.
            layout.NextTarget(!isMovingClockwise, ref currentTargetIndex);
            Vector3 nextTarget = layout.lr.GetPosition(currentTargetIndex);
            Vector3 dir = (nextTarget - currentPos).normalized;
            float dist = (nextTarget - currentPos).magnitude;

            if (currentSize < dist)
            {
                // Adds 0.2 to a short remainder so the final piece stays visible; e.g. 0.05 left
                // draws 0.25, though never past the end of the segment.
                if (currentSize < minLineLength)
                {
                    currentSize = Mathf.Min(currentSize + minLineLength, dist);
                }

                currentPos += dir * currentSize;
                list.Add(currentPos);
                lr.positionCount = list.Count;
                lr.SetPositions(list.ToArray());
                return;
            }

            // When the head sits within 0.2 of the corner behind it, the head point is dropped and
            // the line begins at that corner.
            if (currentPos == headPos && dist < minLineLength)
                list.Clear();

            currentPos += (dir * dist);
            list.Add(currentPos);
            currentSize -= dist;

            // A size that never fits a segment ends the loop after 1000 passes; the renderer keeps
            // its previous positions.
            safetyCheck++;
            if (safetyCheck > 1000)
            {
                Debug.LogError("Place On Layout ERROR");
                break;
            }

        }
    }

    /// <summary>
    /// Samples each segment at 50 evenly spaced points, from 0 to 0.98, comparing only x and y
    /// against the marker's width. It returns at the first hit.
    /// </summary>
    public bool OnTarget(SOLDEREXMarker marker)
    {
        float _samplingRate = 50;
        for (int i = 0; i < lr.positionCount - 1; i++)
        {
            float _lerpSampling = 0;
            while (_lerpSampling < 1f)
            {
                Vector2 startPoint = Vector2.Lerp(lr.GetPosition(i), lr.GetPosition(i + 1), _lerpSampling);
                if (Vector2.Distance(startPoint, marker.transform.position) < marker.GetWidth())
                {
                    return true;
                }
                _lerpSampling += 1f / _samplingRate;
            }
        }
        return false;
    }

    public void SetSize(float _size)
    {
        this.size = _size;
    }

    #region Debug
    void OnDrawGizmos()
    {
    }
    #endregion

    /// <summary>
    /// Triggered shakes the main camera for 0.15s and fades both line colours to clear over 0.35s,
    /// then calls itself with Disabled. The line stays enabled during the fade because Triggered is
    /// not Disabled.
    /// </summary>
    public void SetState(State newState)
    {
        if(newState == State.Triggered)
        {
            float _triggerDuration = 0.35f;
            Camera.main.DOShakePosition(0.15f, 0.25f, vibrato: 10, randomness: 90);
            lr.DOColor(new Color2(lr.startColor, lr.endColor), new Color2(Color.clear, Color.clear), _triggerDuration).OnComplete(() =>
            {
                SetState(State.Disabled);
            });

        }
        if(newState == State.Disabled)
        {
            transform.localScale = Vector3.one;
            // Stops scaling and movement together with any other coroutine on this component.
            StopAllCoroutines();
            lr.enabled = false;
        }
        else
        {
            lr.enabled = true;
        }
        state = newState;

    }

    public bool IsAvailable()
    {
        return state == State.Disabled;
    }

    public void SetSpeed(float _speed)
    {
        this.speed = _speed;
    }

    public bool IsWaitingForTrigger()
    {
        return state == State.WaitingForTrigger;
    }

    public enum State
    {
        Disabled, // invisible
        WaitingForTrigger,
        Triggered
    }
    public enum Type
    {
        normal, scaling, moving, reversalClockwise, reversalAntiClockwise
    }
}
