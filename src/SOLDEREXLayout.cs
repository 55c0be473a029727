/*
 * Holds the closed path as LineRenderer points and moves objects along it. Load copies a layout's
 * points into the LineRenderer; the marker and targets then follow the path through the MoveOnPath
 * coroutines, which step toward the point at their index and advance it with NextTarget, wrapping
 * at either end. Editor helpers build child objects from data and, in edit mode, rewrite the
 * LineRenderer from those children while drawing gizmos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SOLDEREXLayout : MonoBehaviour
{
    private List<Vector3> points;
    [HideInInspector] public LineRenderer lr;

    public SOLDEREX.LayoutData data;
    public Vector2 bounds;

    [HideInInspector]
    public Color defaultLayoutColor;
    public Color passColor;
    public Color failColor;

    void Start()
    {
        // Captured once so the pass and fail flashes can restore the line color.
        defaultLayoutColor = lr.startColor;
    }

    public void Load(SOLDEREX.LayoutData _data)
    {
        lr = GetComponent<LineRenderer>();
        // Replaces all points, so the path's point count always equals the loaded layout's.
        lr.positionCount = _data.points.Count;
        for (int i = 0; i < _data.points.Count; i++)
        {
            lr.SetPosition(i, _data.points[i]);
        }
    }

    /// <summary>
    /// Runs until stopped: aim at the point at the marker's index, move at speed per physics step,
    /// snap onto the point once within 0.15, then advance the index in the marker's current
    /// direction.
    /// </summary>
    public IEnumerator MoveOnPath(SOLDEREXMarker marker)
    {
        float MIN_DISTANCE = 0.15f;
        while (true)
        {
            Vector3 target = lr.GetPosition(marker.targetIndex);

            Vector3 dir = (target - marker.transform.position).normalized;
            // Faces the marker along its travel direction, using the angle in the XY plane.
            marker.transform.rotation = Quaternion.Euler(Vector3.forward * Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            while (Vector3.Distance(target, marker.transform.position) > MIN_DISTANCE)
            {
                marker.transform.Translate(dir * marker.speed * Time.fixedDeltaTime, Space.World);
                yield return new WaitForFixedUpdate();
            }
            marker.transform.position = target;
            NextTarget(marker.isMovingClockwise, ref marker.targetIndex);
        }
    }

    public IEnumerator MoveOnPath(SOLDEREXTarget solderexTarget)
    {
        // Same loop for a target's head, stepping per frame instead of per physics step and
        // re-placing the target after each step.
        solderexTarget.PlaceOnLayout();
        float MIN_DISTANCE = 0.15f;
        
        while (true)
        {
            Vector3 target = lr.GetPosition(solderexTarget.targetIndex);

            Vector3 dir = (target - solderexTarget.headPos).normalized;
            while (Vector3.Distance(target, solderexTarget.headPos) > MIN_DISTANCE)
            {
                // The step stops at the point, so a long frame cannot carry the head past it.
                solderexTarget.headPos += (dir * Mathf.Min(solderexTarget.speed * Time.deltaTime, Vector3.Distance(target, solderexTarget.headPos)));
                solderexTarget.PlaceOnLayout();
                yield return null;
            }
            solderexTarget.headPos = target;
            NextTarget(solderexTarget.isMovingClockwise, ref solderexTarget.targetIndex);
        }
    }

    /// <summary>
    /// Walks the path forward from a point until about _distance is covered and returns that
    /// position.
    /// </summary>
    public Vector2 GetPointOnPathFrom(Vector2 _point, ref int _pointNextIndex, float _distance)
    {
        float MIN_DISTANCE = 0.5f;

        float currentDistance = 0;
        Vector3 currentPoint = _point;

        //Loop till the Path Distance Covered is > or = _distance
        print("<color = blue > DEBUG WHILE LOOP </color>");
        int safetyCheck = 0;
        while (true)
        {
            Vector3 nextTarget = lr.GetPosition(_pointNextIndex);
            Vector3 dir = (nextTarget - currentPoint).normalized;
            while (Vector3.Distance(nextTarget, currentPoint) > MIN_DISTANCE)
            {
                // Steps of 0.5 along the path: the point is returned before the step that would
                // pass _distance, so the result falls short by up to 0.5. Asking for 1.2 counts
                // 0.5, 1.0, then 1.5 and returns the point 1.0 along.
                Vector3 movement = (dir * MIN_DISTANCE);
                //Path Covered is += Distance Increased
                currentDistance += movement.magnitude;
                //If Path Covered is > _distance then Return The Position with index...
                if(currentDistance > _distance)
                {
                    return currentPoint;
                }
                currentPoint += dir * MIN_DISTANCE;
            }
            currentPoint = nextTarget;
            // Always walks clockwise, leaving _pointNextIndex naming the point ahead of the
            // returned position.
            NextTarget(true, ref _pointNextIndex);
            // Caps the number of path points visited; on reaching it, logs and returns zero.
            if (++safetyCheck > 100000)
            {
                Debug.LogError("WHILE LOOP STUCK");
                return Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Picks a random segment and a random spot along it; _nextIndex is the segment's end, wrapping
    /// from the last point to 0.
    /// </summary>
    public void GetRandomPoint(ref Vector3 _randPoint, ref int _nextIndex)
    {
        var targetIndex = Random.Range(0, lr.positionCount);
        _nextIndex = targetIndex;
        NextTarget(true, ref _nextIndex);
        _randPoint = Vector2.Lerp(lr.GetPosition(targetIndex), lr.GetPosition(_nextIndex), Random.value);
    }

    /// <summary>
    /// Steps the index one way and wraps: with 5 points, 4 + 1 becomes 0 and 0 - 1 becomes 4.
    /// </summary>
    public void NextTarget(bool _isClockwise, ref int _targetIndex)
    {
        if (_isClockwise) _targetIndex += 1;
        else _targetIndex -= 1;

        if (_targetIndex == lr.positionCount)
        {
            _targetIndex = 0;
        }

        if (_targetIndex < 0)
        {
            _targetIndex = lr.positionCount - 1;
        }
    }

    #region Editor_Scripts
    //Load Layout from Data
    [ContextMenu("Load Layout")]
    void LoadLayout()
    {
        //Make Sure Data is Not Empty...
        if(data == null)
        {
            Debug.LogError("Can not Load Layout : Data is empty");
            return;
        }

        points = data.points;

        //Clear any Childrens if Present
        Transform[] arr = GetComponentsInChildren<Transform>();
        // Removes every descendant before recreating one child per data point.
        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i] != transform)
            {
                DestroyImmediate(arr[i].gameObject);
            }
        }

        //Add as children
        for (int i = 0; i < points.Count; i++)
        {
            GameObject point = new GameObject("Point");
            point.transform.parent = transform;
            point.transform.position = points[i];
        }
    }

    [ContextMenu("Create Layout")]
    void CreateLayout()
    {
    }
    #endregion

    void OnDrawGizmos()
    {
        // Only in edit mode, the line is rebuilt from all descendant transforms in hierarchy
        // order, so moving or reordering child objects reshapes the path.
        if (Application.isPlaying) return;
        //Update LR by Current Layout Shape
        //Clear LR and Put New Points from Children...

        lr = GetComponent<LineRenderer>();

        Transform[] arr = GetComponentsInChildren<Transform>();

        points = new List<Vector3>();

        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i] != transform)
            {
                points.Add(arr[i].position);
            }
        }

        lr.positionCount = points.Count;

        for (int i = 0; i < points.Count; i++)
        {
            lr.SetPosition(i, points[i]);
        }

        Gizmos.color = Color.red;
        for (int i = 0; i < points.Count; i++)
        {
            Gizmos.DrawCube(points[i], Vector3.one * 0.2f);
        }

        Gizmos.color = Color.yellow;
        // bounds holds half extents, so the drawn box is twice its size.
        Gizmos.DrawWireCube(transform.position, bounds * 2);
    }

}
