/*
 * Turns a GameObject with a BoxCollider into a touchable 3D button. The constructor registers tap
 * and drag handlers with TouchGestureListener at the given priority. A tap raycasts from the main
 * camera through the touch point and raises OnClick when the collider is hit. A drag enlarges the
 * object by 10 percent while the finger is over it. Dispose unregisters both handlers and disposes
 * the event.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.HumanInput;

namespace Mineria.GUI
{
	public class UI3DButton : DisposableObject {
		private BoxCollider _button;
		private Vector3 _initialScale;

		private DisposableEvent _OnClick = new DisposableEvent();

		public UI3DButton(GameObject go, int touchPriority)
		{
			_button = go.GetComponent<BoxCollider>();
			_initialScale = go.transform.localScale;
			
			TouchGestureListener.RegisterTapHandler(touchPriority, _HandleTap);
			TouchGestureListener.RegisterDragHandler(touchPriority, _HandleDrag);
		}

		public event System.EventHandler OnClick {
			add {
				_OnClick.Register(value);
			}
			
			remove {
				_OnClick.Unregister(value);
			}
		}

		#region implemented abstract members of DisposableObject
		protected override void _DisposeInternal ()
		{
			TouchGestureListener.UnregisterTapHandler(_HandleTap);
			TouchGestureListener.UnregisterDragHandler(_HandleDrag);
			
			_OnClick.Dispose();
		}
		#endregion

		/// <summary>
		/// Scale is reset first, so the Stop phase always leaves the button at its original size;
		/// other phases re-test the current point within 100 units.
		/// </summary>
		bool _HandleDrag (TouchGesturePhase phase, UnityEngine.Vector3 ptStart, UnityEngine.Vector3 ptCurrent)
		{
			_button.transform.localScale = _initialScale;
			if(phase != TouchGesturePhase.Stop) {
				Ray ray = Camera.main.ScreenPointToRay(ptCurrent);
				RaycastHit hit;
				if(_button.Raycast(ray, out hit, 100.0f)) {
					_button.transform.localScale = _initialScale * 1.1f;
				} else {
					_button.transform.localScale = _initialScale;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Reports true only when the ray hits this button's collider, after OnClick has run with
		/// null arguments.
		/// </summary>
		bool _HandleTap (UnityEngine.Vector3 ptStart)
		{
			bool fHandled = false;
			Ray ray = Camera.main.ScreenPointToRay(ptStart);
			RaycastHit hit;
			if(_button.Raycast(ray, out hit, 100.0f)) {
				_OnClick.Invoke(this, null);
				fHandled = true;
			}
			return fHandled;
		}
	}
}
