using UnityEngine;
using System;

namespace SH.Controller
{
	/// <summary>
	/// Keeps the object moving after a fling, with the speed dropping linearly to zero over the
	/// given seconds.
	/// </summary>
	public class DriftToStop : MonoBehaviour
	{
		Vector3 _Speed;
		float _Duration;
		float _Elapsed;

		public event EventHandler OnPositionChanged;

		void Update()
		{
			if ( _Elapsed < _Duration )
			{
				_Elapsed += Time.deltaTime;
				float remaining = Mathf.Clamp01( 1f - _Elapsed / _Duration );
				transform.position += _Speed * remaining * Time.deltaTime;

				if (OnPositionChanged != null)
				{
					OnPositionChanged(this, null);
				}
			}
		}

		public void StartDrift(Vector3 speed, float duration)
		{
			_Speed = speed;
			_Duration = duration;
			_Elapsed = 0f;
		}

		public void StopDrift()
		{
			_Duration = 0f;
			_Elapsed = 0f;
		}
	}
}
