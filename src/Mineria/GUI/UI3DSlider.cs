/*
 * Shows a bar as two sliced sprites, a Foreground over a Background, both left-aligned in Start.
 * Value is the filled fraction of Width in pixels. Width always triggers a relayout, while Value
 * does so only when it changes. An optional countdown drives Value from a start value to a stop
 * value over a period.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class UI3DSlider : MonoBehaviour
	{
		public UI3DSlicedSprite Background;
		public UI3DSlicedSprite Foreground;

		private int _width;
		public int Width {
			get { return _width; }
			set {
				_width = value;
				_UpdateLayout();
			}
		}

		private float _value;
		public float Value {
			get { return _value; }
			set {
				if(_value != value) {
					_value = value;
					_UpdateLayout();
				}
			}
		}

		private float _CountdownStartValue;
		private float _CountdownStopValue;
		private float _CountdownStartTime = -1;
		private float _CountdownPeriod;
		private bool _EnableAutoCountdown;
		/// <summary>
		/// Arms the countdown; its clock starts on the next Update, not at this call.
		/// </summary>
		public void EnableCountdown(float start, float stop, float period)
		{
			_CountdownStartTime = -1;
			_CountdownStartValue = start;
			_CountdownStopValue = stop;
			_CountdownPeriod = period;
			_EnableAutoCountdown = true;
		}

		public void DisableCountdown()
		{
			_EnableAutoCountdown = false;
		}

		private void _UpdateLayout()
		{
			// Values above 1 are capped at full width; for example Width 200 and Value 0.25 give a
			// foreground of 50 pixels.
			Foreground.Width = Mathf.FloorToInt(_width * System.Math.Min(1, _value));
			Background.Width = _width;
			// Both bars are shifted left by half the background width, which centres the
			// left-aligned bar on the slider's origin. The foreground is moved 0.01 toward -Z to
			// separate it from the background.
			Foreground.transform.localPosition = new Vector3(Background.PhysicalWidth / -2, 0, -0.01f);
			Background.transform.localPosition = new Vector3(Background.PhysicalWidth / -2, 0, 0);
		}

		void Start ()
		{
			Foreground.Align = UI3DSlicedSprite.HorizontalAlignment.Left;
			Background.Align = UI3DSlicedSprite.HorizontalAlignment.Left;
			_UpdateLayout();
		}
		
		void Update ()
		{
			// Countdown animation
			if(_EnableAutoCountdown) {
				// -1 marks a countdown that has not started. The first frame only records the
				// time, and after the period Value is held at the stop value for as long as the
				// countdown stays enabled.
				if(_CountdownStartTime == -1) {
					_CountdownStartTime = Time.time;
				} else if(Time.time - _CountdownStartTime < _CountdownPeriod) {
					Value = Mathf.Lerp(_CountdownStartValue, _CountdownStopValue, (Time.time - _CountdownStartTime) / _CountdownPeriod);
				} else {
					Value = _CountdownStopValue;
				}
			}
		}
	}
}
