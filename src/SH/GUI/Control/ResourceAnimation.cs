/*
 * Counts a resource label from its last target to a new one over a given duration. UpdateResource
 * arms the animation and Update steps it every 0.05 s, setting the label, the slider as a fraction
 * of max, and a pulsing icon scale. When time runs out, or start equals target, the values snap to
 * the target and the component goes idle.
 */
using System;
using UnityEngine;

namespace SH.GUI.Control
{
	public class ResourceAnimation : MonoBehaviour
	{
		public UISprite Icon;
		public UILabel Number;
		public UISlider Progress;

		long _startNumber;
		long _targetNumber;
		long _maxNumber;
		DateTime _lastUpdate;
		DateTime _startTime;
		DateTime _endTime;
		/// <summary>
		/// Holds the icon's scale from the first time it is touched, used as the base for the
		/// pulse.
		/// </summary>
		Vector3? _scale;
		bool _fEnabled;

		void Update()
		{
			if (_fEnabled)
			{
				DateTime utcNow = DateTime.UtcNow;
				if (_endTime > utcNow && _startNumber != _targetNumber)
				{
					if ((utcNow - _lastUpdate).TotalSeconds >= 0.05)
					{
						_lastUpdate = utcNow;

						// Mathf.Lerp clamps t, and the counting runs in float.
						float f = Mathf.Lerp(_startNumber, _targetNumber, (float)((utcNow - _startTime).TotalSeconds / (_endTime - _startTime).TotalSeconds));

						_UpdateNumber(f);
						_UpdateProgress(f);

						// A 500 ms cycle: the icon grows to 1.05 over the first 250 ms and shrinks
						// back over the next. At 125 ms the scale is 1.025.
						float fRemainder = (utcNow.Millisecond % 500) / 500f;
						if (fRemainder < 0.5f)
						{
							_UpdateIcon(Mathf.Lerp(1, 1.05f, fRemainder / 0.5f));
						}
						else
						{
							_UpdateIcon(Mathf.Lerp(1.05f, 1, (fRemainder - 0.5f) / 0.5f));
						}
					}
				}
				else
				{
					_UpdateNumber(_targetNumber);
					_UpdateProgress(_targetNumber);
					_UpdateIcon(1);

					_fEnabled = false;
				}
			}
		}

		void _UpdateNumber(float f)
		{
			Number.text = ((int)f).ToString("N0");
		}

		void _UpdateIcon(float f)
		{
			if (Icon != null)
			{
				if (!_scale.HasValue)
				{
					_scale = Icon.transform.localScale;
				}

				Icon.transform.localScale = _scale.Value * f;
			}
		}

		void _UpdateProgress(float f)
		{
			if (Progress != null)
			{
				Progress.value = Mathf.Clamp01(f / _maxNumber);
			}
		}

		/// <summary>
		/// _fEnabled is left as it is, so a running animation overwrites this text on its next
		/// step.
		/// </summary>
		public void SetNumber(string value)
		{
			if (Number != null)
			{
				Number.text = value;
			}

			if (Progress != null)
			{
				Progress.value = 0;
			}
		}

		public void SetUnknownNumber()
		{
			if (Number != null)
			{
				Number.text = Localization.Get("Ui_Required_Than_2");
			}

			if (Progress != null)
			{
				Progress.value = 0;
			}
		}

		public void UpdateResource(long target, long max, float duration)
		{
			_startTime = DateTime.UtcNow;
			_endTime = _startTime.AddSeconds(duration);

			// Starts from the previous target, which is 0 before the first call.
			_startNumber = _targetNumber;
			_targetNumber = target;
			_maxNumber = max;

			// MinValue makes the next Update step at once.
			_lastUpdate = DateTime.MinValue;
			_fEnabled = true;
		}
	}
}
