using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Repeats the click on Target every Interval seconds once the press has been held for
	/// Threshold seconds. TimeElapsed keeps the length of the last press until the next one.
	/// </summary>
	public class PressAndHold : MonoBehaviour
	{
		public GameObject Target;
		public float Threshold = 0.5f;
		public float Interval = 0.1f;

		private bool _pressed;
		private float _pressTime;
		private float _releaseTime;
		private float _nextRepeat;

		/// <summary>
		/// True while the press lasts beyond Threshold.
		/// </summary>
		public bool IsHolding
		{
			get { return _pressed && Time.time - _pressTime >= Threshold; }
		}

		public float TimeElapsed
		{
			get { return (_pressed ? Time.time : _releaseTime) - _pressTime; }
		}

		/// <summary>
		/// Stops the repeating until the next press.
		/// </summary>
		public void Reset()
		{
			_pressed = false;
			_pressTime = _releaseTime = Time.time;
		}

		void OnPress(bool isPressed)
		{
			if (isPressed)
			{
				_pressed = true;
				_pressTime = Time.time;
				_nextRepeat = _pressTime + Threshold;
			}
			else if (_pressed)
			{
				_pressed = false;
				_releaseTime = Time.time;
			}
		}

		void Update()
		{
			if (_pressed && Time.time >= _nextRepeat)
			{
				_nextRepeat += Interval;
				GameObject target = Target != null ? Target : gameObject;
				UIEventListener listener = target.GetComponent<UIEventListener>();
				if (listener != null && listener.onClick != null)
				{
					listener.onClick(target);
				}
			}
		}
	}
}
