/*
 * Shows the ArrowOn sprite while the scroll bar's value is below Threshold and ArrowOff otherwise.
 * LateUpdate checks again only when the value has changed.
 */
using UnityEngine;

namespace SH.GUI.Control
{
	public class ScrollViewArrow : MonoBehaviour
	{
		public string ArrowOn;
		public string ArrowOff;
		public float Threshold;
		public UIScrollBar ScrollBar;

		UISprite _sprite;
		float _lastValue;

		void Start()
		{
			_sprite = GetComponent<UISprite>();
			// -1 makes the first LateUpdate run UpdateArrowState instead of seeing no change.
			_lastValue = -1f;
			LateUpdate();
		}

		void LateUpdate()
		{
			if (_sprite != null && ScrollBar.value != _lastValue)
			{
				UpdateArrowState();
			}
		}

		public void UpdateArrowState()
		{
			if (_sprite != null)
			{
				_lastValue = ScrollBar.value;

				string spriteName = _lastValue < Threshold ? ArrowOn : ArrowOff;
				if (_sprite.spriteName != spriteName)
				{
					_sprite.spriteName = spriteName;
				}
			}
		}
	}
}
