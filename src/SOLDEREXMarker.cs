/*
 * Moves the marker around the layout's path: SetupMarker places and aims it, StartMarker runs the
 * layout's MoveOnPath coroutine, StopMarker halts it, and SwitchDirection restarts that coroutine
 * the other way. Init must supply the layout before any of these.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SOLDEREXMarker : MonoBehaviour
{
    [HideInInspector]public bool isMovingClockwise;
    [HideInInspector] public int targetIndex;
    public float speed;
    private SOLDEREXLayout layout;

    private IEnumerator moveCoroutine;

    public void Init(SOLDEREXLayout _layout)
    {
        this.layout = _layout;
    }

    public void SwitchDirection()
    {
        // Heading toward point 3 clockwise, flipping and stepping the index gives point 2, the
        // start of the current segment, so the marker turns back along it.
        StopCoroutine(moveCoroutine);
        isMovingClockwise = !isMovingClockwise;
        layout.NextTarget(isMovingClockwise, ref targetIndex);
        moveCoroutine = layout.MoveOnPath(this);
        StartCoroutine(moveCoroutine);
    }

    public void SetupMarker(bool isTutorial = false)
    {
        //Select Random Point and Target on Layout
        Vector3 point = Vector3.zero;
        if (isTutorial)
        {
            targetIndex = 1;
            point = Vector2.Lerp(layout.lr.GetPosition(0), layout.lr.GetPosition(1), 0.5f);
        }
        else
        {
            layout.GetRandomPoint(ref point, ref targetIndex);
        }

        transform.position = point;
        Vector3 target = layout.lr.GetPosition(targetIndex);
        Vector3 dir = (target - transform.position).normalized;
        transform.rotation = Quaternion.Euler(Vector3.forward * Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        isMovingClockwise = true;
        // Halts any movement left from the previous level before StartMarker is called.
        StopMarker();

    }

    public void StartMarker()
    {
        moveCoroutine = layout.MoveOnPath(this);
        StartCoroutine(moveCoroutine);
    }

    public void StopMarker()
    {
        // moveCoroutine is null until StartMarker first runs.
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }
    }

    public float GetWidth()
    {
        return transform.localScale.x;
    }
}
