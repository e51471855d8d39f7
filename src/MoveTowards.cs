using System;
using UnityEngine;

/// <summary>
/// Moves the local position in a straight line so that it reaches the target at the given game
/// time (ServerClock.GetGameTime), then raises OnArrival once and disables itself.
/// </summary>
public class MoveTowards : MonoBehaviour
{
	private Vector3 m_target;
	private float m_arrivalTime;

	public event Action OnArrival;

	public void MoveTo(Vector3 target, float arrivalTime)
	{
		m_target = target;
		m_arrivalTime = arrivalTime;
		enabled = true;
	}

	void Update()
	{
		float remaining = m_arrivalTime - ServerClock.GetGameTime();
		if (remaining > Time.deltaTime)
		{
			// The share of the way left that this frame covers, so the arrival lands on time.
			transform.localPosition = Vector3.Lerp(transform.localPosition, m_target, Time.deltaTime / remaining);
		}
		else
		{
			transform.localPosition = m_target;
			enabled = false;
			if (OnArrival != null)
			{
				OnArrival();
			}
		}
	}
}
