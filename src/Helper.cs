/*
 * Schedules caller actions through coroutines on this component: once after a delay, once when a
 * condition becomes true, or every frame for a duration and then an optional exit action.
 */
using UnityEngine;
using System;
using System.Collections;

public class Helper : MonoBehaviour
{
    public void InvokeAfterWait(float wait, Action callback)
    {
        StartCoroutine(InvokeAfterWaitCoroutine(wait, callback));
    }

    public void InvokeAfterCondition(Func<bool> condition, Action callback)
    {
        StartCoroutine(InvokeAfterConditionCoroutine(condition, callback));
    }

    public void InvokeFor(float duration, Action tick, Action exit = null)
    {
        StartCoroutine(InvokeForCoroutine(duration, tick, exit));
    }

    IEnumerator InvokeAfterWaitCoroutine(float wait, Action callback)
    {
        yield return new WaitForSeconds(wait);
        callback?.Invoke();
    }

    IEnumerator InvokeAfterConditionCoroutine(Func<bool> condition, Action callback)
    {
        yield return new WaitUntil(condition);
        callback?.Invoke();
    }

    IEnumerator InvokeForCoroutine(float duration, Action tick, Action exit = null)
    {
        var timeElapsed = 0f;

        // tick runs before time is added, so the first call comes in the same frame; a duration of
        // zero or less skips ticks and calls exit at once.
        while(timeElapsed < duration)
        {
            tick();
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        exit?.Invoke();
    }
}
