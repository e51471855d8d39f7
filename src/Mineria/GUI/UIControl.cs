/*
 * Wraps a GameObject as a disposable UI control. One constructor instantiates a resource under a
 * parent and owns it, and the other wraps an existing object without taking ownership. Static
 * helpers place controls in a horizontal row, link each control's drag component to a scroll view,
 * and find the object under a screen point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;

namespace Mineria.GUI
{
	public class UIControl : DisposableObject
	{
		/// <summary>
		/// True only for objects this control created; Dispose destroys the object only in that
		/// case.
		/// </summary>
		bool _fDestroyOnDispose;
		protected GameObject _gameObject;
		public UIControl(string resourcePath, GameObject parent)
		{
			_gameObject = ResourceHelper.AddResourceChild(resourcePath, parent);
			_fDestroyOnDispose = true;
		}

		public UIControl(GameObject go)
		{
			_gameObject = go;
			_fDestroyOnDispose = false;
		}

		public GameObject UIObject {
			get { return _gameObject; }
		}

		#region implemented abstract members of DisposableObject
		protected override void _DisposeInternal ()
		{
			if(_fDestroyOnDispose) {
				ResourceHelper.DestroyAndClear(ref _gameObject);
			}
		}
		#endregion

		public static void ArrangeControlsHorizontally(IList<UIControl> rgControls, int viewWidth, int controlWidth, int offsetY)
		{
			// Starts the row centred on 0. The product is divided as an integer, so 3 controls of
			// width 100 start at -150, giving centres at -100, 0 and 100. If the row is wider than
			// the view, it starts at the view's left edge and overflows to the right: 5 controls
			// in a 300 view have centres at -100 through 300.
			float currentPosition = rgControls.Count * controlWidth / -2;
			if(rgControls.Count * controlWidth > viewWidth) {
				currentPosition = viewWidth / -2;
			}

			for(int i = 0; i < rgControls.Count; ++i) {
				rgControls[i].UIObject.transform.localPosition = new Vector3((int)currentPosition + controlWidth / 2, offsetY, 0);
				currentPosition += controlWidth;
			}
		}

		public static void AttachDragScrollView(UIScrollView sv, IList<UIControl> rgControls)
		{
			for(int i = 0; i < rgControls.Count; ++i) {
				// Looks on the control's root first, then in its children; controls with neither
				// are left unlinked.
				UIDragScrollView dragScrollView = rgControls[i].UIObject.GetComponent<UIDragScrollView>();
				if(dragScrollView == null) {
					dragScrollView = rgControls[i].UIObject.GetComponentInChildren<UIDragScrollView>();
				}
				if(dragScrollView != null) {
					dragScrollView.scrollView = sv;
				}
			}
		}

		public static void ArrangeControlsInScrollView(UIScrollView sv, IList<UIControl> rgControls, int viewWidth, int controlWidth, int offsetY)
		{
			ArrangeControlsHorizontally(rgControls, viewWidth, controlWidth, offsetY);
			AttachDragScrollView(sv, rgControls);
		}

		public static GameObject GetUIObjectUnderTap(Vector3 pt)
		{
			GameObject go = null;
			if(UICamera.mainCamera != null) {
				Ray ray = UICamera.mainCamera.ScreenPointToRay(pt);
				RaycastHit hit;
				// Casts only against the TransparentFX layer, with no distance limit, and returns
				// null when there is no UI camera or nothing is hit.
				if(Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("TransparentFX"))) {
					go = hit.collider.gameObject;
				}
			}

			return go;
		}
	}
}
