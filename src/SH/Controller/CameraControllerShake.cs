/*
 * Shakes the attached object sideways around a saved origin for a limited time. Shake records the
 * current position and arms the intensity. Each Update then offsets the object by a random vector
 * with y zeroed, lowers the intensity and restores the origin once the intensity is spent, raising
 * OnPositionChanged on every shaking frame.
 */
using UnityEngine;
using System;

namespace SH.Controller
{
	public class CameraControllerShake : MonoBehaviour
	{
		public float ShakeDecay = 0.0025f;
		public float ShakeIntensity = 0.05f;
		
		float _ShakeIntensity;
		Vector3 _OriginPosition;

		/// <summary>
		/// Changing this during a shake moves the point the shake centres on and returns to.
		/// </summary>
		public Vector3 OriginPosition {
			get { return _OriginPosition; }
			set { _OriginPosition = value; }
		}

		public event EventHandler OnPositionChanged;

		void Update()
		{
			if ( _ShakeIntensity > 0 )
			{
				Vector3 vShake = UnityEngine.Random.insideUnitSphere * _ShakeIntensity;
				vShake.y = 0.0f;
				transform.position = _OriginPosition + vShake;
				// With the defaults 0.05 and 0.0025, a shake lasts about 20 frames.
				_ShakeIntensity -= ShakeDecay;
				if ( _ShakeIntensity <= 0 )
				{
					transform.position = _OriginPosition;
				}
				
				if (OnPositionChanged != null)
				{
					OnPositionChanged(this, null);
				}
			}
		}
		
		public void Shake()
		{
			this.enabled = true;
			_OriginPosition = transform.position;
			_ShakeIntensity = ShakeIntensity;
			
		}
	}
}
