using System;
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Turns the local rotation either to a target angle or at a speed that slows to zero, over a
	/// period; raises OnRotationChanged each step and OnRotateStopped when the turn ends by itself.
	/// </summary>
	public class RotateToStop : MonoBehaviour
	{
		public event EventHandler OnRotationChanged;
		public event EventHandler OnRotateStopped;

		private bool _rotating;
		private bool _toTarget;
		private Vector3 _from;
		private Vector3 _target;
		private Vector3 _speed;
		private float _period;
		private float _startTime;
		private float _lastTime;

		/// <summary>
		/// Eases from the current angles to target over period seconds.
		/// </summary>
		public void StartRotateWithTarget(Vector3 target, float period)
		{
			_Start(true, period);
			_target = target;
		}

		/// <summary>
		/// Starts at speed (degrees per second) and slows evenly to a stop over period seconds.
		/// </summary>
		public void StartRotateWithSpeed(Vector3 speed, float period)
		{
			_Start(false, period);
			_speed = speed;
		}

		/// <summary>
		/// Ends the turn where it is, without OnRotateStopped.
		/// </summary>
		public void StopRotate()
		{
			_rotating = false;
		}

		void Update()
		{
			if (!_rotating)
			{
				return;
			}
			float t = Mathf.Min(1f, _period > 0 ? (Time.time - _startTime) / _period : 1f);
			if (_toTarget)
			{
				transform.localRotation = Quaternion.Euler(Vector3.Lerp(_from, _target, t));
			}
			else
			{
				// The speed falls linearly, so the step is the speed at the middle of the frame.
				float t0 = Mathf.Min(1f, (_lastTime - _startTime) / _period);
				float dt = Time.time - _lastTime;
				transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + _speed * (dt * (1f - (t0 + t) / 2f)));
			}
			_lastTime = Time.time;
			if (OnRotationChanged != null)
			{
				OnRotationChanged(this, EventArgs.Empty);
			}
			if (t >= 1f)
			{
				_rotating = false;
				if (OnRotateStopped != null)
				{
					OnRotateStopped(this, EventArgs.Empty);
				}
			}
		}

		private void _Start(bool toTarget, float period)
		{
			_rotating = true;
			_toTarget = toTarget;
			_from = transform.localRotation.eulerAngles;
			_period = period;
			_startTime = _lastTime = Time.time;
		}
	}
}
