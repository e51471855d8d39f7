/*
 * Lifts the object by Acceleration·Duration²/2 in Start, holds it for Prologue seconds, then
 * lowers it with constant acceleration so it lands at Duration + Prologue. Child sprite alpha
 * rises linearly to 1 over that time, then the component removes itself.
 */
using UnityEngine;

namespace SH.GUI
{
	/// <summary>
	/// Throne drop.
	/// </summary>
	public class ThroneDrop : MonoBehaviour 
	{
		public float			Prologue;
		public float			Duration;
		public float			Acceleration;

		private Vector3		_position;
		private float			_startTime;
		private SpriteRenderer[]	_rgRenderer;

		/// <summary>
		/// New script created, but not started
		/// </summary>
		void Start()
		{
			_startTime = Time.time;
			_position = transform.position;
			// e.g. Acceleration 2 and Duration 1 lift by 1 unit.
			transform.position = _position + Vector3.up * Acceleration * Duration * Duration /2;
			_rgRenderer = gameObject.GetComponentsInChildren<SpriteRenderer>();
			Update();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update()
		{
			float _elapsedTime = Time.time - _startTime;
			if( _elapsedTime < Duration + Prologue )
			{
				// Height is Acceleration·(Duration² − t²)/2 with t counted after Prologue,
				// reaching 0 when t = Duration.
				if( _elapsedTime > Prologue )
					transform.position = _position + Vector3.up * Acceleration * (Duration * Duration - (_elapsedTime - Prologue)*(_elapsedTime - Prologue))/2;

				foreach( SpriteRenderer _renderer in _rgRenderer )
					_renderer.color = new Color( _renderer.color.r, _renderer.color.g, _renderer.color.b, _elapsedTime/(Duration + Prologue) );
			}
			else
			{
				transform.position = _position;
				gameObject.RemoveComponents<ThroneDrop>();
			}
		}
	}
}
