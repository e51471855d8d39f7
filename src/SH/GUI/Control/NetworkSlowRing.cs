/*
 * Moves this UISprite between the anchors it starts with and a fixed corner position, depending on
 * the current scene's full-screen effect. Start records each anchor's relative and absolute
 * values, and Update checks the scene every 0.1 s. A non-blur effect restores the recorded
 * anchors; blur or no effect moves the sprite to the corner.
 */
using UnityEngine;

namespace SH.GUI.Control
{
	public class NetworkSlowRing : MonoBehaviour
	{
		UISprite _sprite;

		Vector2 _leftAnchor;
		Vector2 _rightAnchor;
		Vector2 _topAnchor;
		Vector2 _bottomAnchor;

		float _lastCheck;

		void Start()
		{
			// Each Vector2 holds relative in x and absolute in y.
			_sprite = GetComponent<UISprite>();

			_leftAnchor.x = _sprite.leftAnchor.relative;
			_leftAnchor.y = _sprite.leftAnchor.absolute;

			_rightAnchor.x = _sprite.rightAnchor.relative;
			_rightAnchor.y = _sprite.rightAnchor.absolute;

			_topAnchor.x = _sprite.topAnchor.relative;
			_topAnchor.y = _sprite.topAnchor.absolute;

			_bottomAnchor.x = _sprite.bottomAnchor.relative;
			_bottomAnchor.y = _sprite.bottomAnchor.absolute;

			// Applies the placement right away instead of waiting for the next frame, once
			// Time.time exceeds 0.1.
			Update();
		}

		void Update()
		{
			if (Time.time - _lastCheck > 0.1f)
			{
				_lastCheck = Time.time;

				Mineria.GUI.UIDialog.IFullScreenEffect fullScreenEffect = Mineria.GUI.SceneManager.CurrentScene as Mineria.GUI.UIDialog.IFullScreenEffect;
				if (fullScreenEffect != null && fullScreenEffect.Effect != Mineria.GUI.UIDialog.FullScreenEffect.Blur)
				{
					_PositionAtDefault();
				}
				else
				{
					_PositionAtBottom();
				}
			}
		}

		bool _IsDefaultPosition()
		{
			// Only absolute offsets are compared, so anchors that differ only in relative value
			// count as default.
			return 
				_sprite.leftAnchor.absolute == (int)_leftAnchor.y &&
				_sprite.rightAnchor.absolute == (int)_rightAnchor.y &&
				_sprite.topAnchor.absolute == (int)_topAnchor.y &&
				_sprite.bottomAnchor.absolute == (int)_bottomAnchor.y;
		}

		void _PositionAtBottom()
		{
			if (_IsDefaultPosition())
			{
				// Left and right are measured from the right edge and top and bottom from the
				// bottom edge, giving a 70 by 70 box that sits 20 from both edges.
				_sprite.leftAnchor.Set(1f, -90f);
				_sprite.rightAnchor.Set(1f, -20f);
				_sprite.topAnchor.Set(0f, 90f);
				_sprite.bottomAnchor.Set(0f, 20f);

				WidgetLayoutHelper.ResetAnchors(_sprite.gameObject);
			}
		}

		void _PositionAtDefault()
		{
			if (!_IsDefaultPosition())
			{
				_sprite.leftAnchor.Set(_leftAnchor.x, (int)_leftAnchor.y);
				_sprite.rightAnchor.Set(_rightAnchor.x, (int)_rightAnchor.y);
				_sprite.topAnchor.Set(_topAnchor.x, (int)_topAnchor.y);
				_sprite.bottomAnchor.Set(_bottomAnchor.x, (int)_bottomAnchor.y);

				WidgetLayoutHelper.ResetAnchors(_sprite.gameObject);
			}
		}
	}
}
