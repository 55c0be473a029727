/*
 * A line-segment target that a marker has to hit. Set places it horizontally or vertically with a
 * given width, records its two endpoints and can start a coroutine that pulses that width.
 * IsOnTarget tests a marker against the segment; on a hit it switches the target to Triggered,
 * which stops the pulse and turns it yellow. SetState also drives the sprite: Disabled hides it
 * and WaitingForTrigger shows it cyan. IsAvailable reports Disabled, so a caller can pick a free
 * target.
 */
using System.Collections;
using UnityEngine;

public class UnlockTheLockTarget : MonoBehaviour
{
	public enum Direction { horizontal, vertical }
	public enum State { Disabled, WaitingForTrigger, Triggered }

	State state = State.Disabled;
	Direction direction;
	/// <summary>
	/// World-space endpoints: left then right when horizontal, top then bottom when vertical;
	/// IsOnTarget depends on this order.
	/// </summary>
	Vector2 start;
	Vector2 end;
	float size;
	SpriteRenderer sr;
	/// <summary>
	/// x is the smallest and y the largest width the pulse reaches.
	/// </summary>
	Vector2 minMaxScale;

	private IEnumerator ScaleCoroutine()
	{
		// One random half-period per coroutine; for example, with 0.2 s the width grows from min
		// to max over 0.2 s, then shrinks back over the next 0.2 s.
		float duration = Random.Range(0.15f, 0.25f);
		bool toggle = true;

		while (true)
		{
			float timeElapsed = 0f;

			while (timeElapsed < duration)
			{
				if (toggle)
				{
					size = Mathf.Lerp(minMaxScale.x, minMaxScale.y, timeElapsed / duration);

					Vector3 s = transform.localScale;
					s.x = size;

					transform.localScale = s;

					// Endpoints are recomputed every frame, so hit tests follow the current width.
					SetStartEnd();
				}
				else
				{
					size = Mathf.Lerp(minMaxScale.y, minMaxScale.x, timeElapsed / duration);

					Vector3 s = transform.localScale;
					s.x = size;

					transform.localScale = s;

					SetStartEnd();
				}

				timeElapsed += Time.deltaTime;

				yield return null;
			}

			toggle = !toggle;

			timeElapsed = 0f;
		}
	}

	void SetStartEnd()
	{
		Vector2 pos = transform.position;

		if (direction == Direction.horizontal)
		{
			transform.rotation = Quaternion.Euler(Vector3.zero);

			start = pos + Vector2.left * size * 0.5f;
			end = pos + Vector2.right * size * 0.5f;
		}
		else
		{
			// Rotating 90° about z lays the sprite's width along the vertical axis.
			transform.rotation = Quaternion.Euler(Vector3.forward * 90f);
			start = pos + Vector2.up * size * 0.5f;
			end = pos + Vector2.down * size * 0.5f;
		}
	}

	void Awake()
	{
		sr = GetComponent<SpriteRenderer>();
		SetState(State.Disabled);
	}

	/// <summary>
	/// Width goes into localScale.x. For example, pos (2,0), size 4 and horizontal give start (0,0)
	/// and end (4,0).
	/// </summary>
	public void Set(Vector2 pos, float _size, Direction _direction, Vector2 _minMaxScale, bool isScale)
	{
		this.size = _size;

		minMaxScale = _minMaxScale;

		direction = _direction;

		SetState(State.WaitingForTrigger);

		transform.position = new Vector3(pos.x, pos.y);

		Vector3 s = transform.localScale;

		s.x = size;

		transform.localScale = s;

		if (direction == Direction.horizontal)
		{
			transform.rotation = Quaternion.Euler(Vector3.zero);

			start = pos + Vector2.left * size * 0.5f;
			end = pos + Vector2.right * size * 0.5f;
		}
		else
		{
			transform.rotation = Quaternion.Euler(Vector3.forward * 90f);

			start = pos + Vector2.up * size * 0.5f;
			end = pos + Vector2.down * size * 0.5f;
		}

		if (isScale)
		{
			StartCoroutine(ScaleCoroutine());
		}
	}

	public void SetState(State newState)
	{
		state = newState;

		if (state == State.Disabled || state == State.Triggered)
		{
			// Stops the pulse, along with any other coroutine running on this component.
			StopAllCoroutines();
		}

		sr.enabled = state != State.Disabled;

		if (state == State.WaitingForTrigger)
		{
			sr.color = Color.cyan;
		}

		if (state == State.Triggered)
		{
			sr.color = Color.yellow;
		}
	}

	public bool IsOnTarget(Vector2 markerPosition)
	{
		if (direction == Direction.horizontal)
		{
			// A marker within the span must also lie on the target's line, within
			// Mathf.Approximately's very small tolerance.
			if (markerPosition.x < start.x || markerPosition.x > end.x)
			{
				return false;
			}

			if (!Mathf.Approximately(markerPosition.y, transform.position.y))
			{
				return false;
			}
		}
		else
		{
			// For vertical targets start is the top, so the range test is reversed.
			if (markerPosition.y > start.y || markerPosition.y < end.y)
			{
				return false;
			}

			if (!Mathf.Approximately(markerPosition.x, transform.position.x))
			{
				return false;
			}
		}

		// A hit also changes the state, so the sprite turns yellow and any pulse stops.
		SetState(State.Triggered);
		return true;
	}

	public bool IsWaitingForTrigger()
	{
		return state == State.WaitingForTrigger;
	}

	public bool IsAvailable()
	{
		return state == State.Disabled;
	}
}
