/*
 * Lets an NGUI object be long-pressed, dragged and dropped on another DraggableItem. A press
 * schedules a check 0.5 s later. If the press is still held and no drag is active, the DragTarget
 * is lifted 50 units, moved under the scene content root and drawn at depth 999 with 0.8 alpha.
 * This item then becomes the one shared drag source. Releasing offers the drop to OnDragDropItem;
 * if no handler accepts it, parent, position, depth and alpha are restored.
 */
using UnityEngine;
using Mineria.Utils;

namespace SH.GUI.Control
{
	public class DraggableItem : MonoBehaviour {
		public GameObject DragTarget;
		public object ItemData;
		public delegate bool DropHandler(DraggableItem dragTarget, DraggableItem dropTarget);
		public event DropHandler OnDragDropItem;

		/// <summary>
		/// Static, so only one item across all instances can be dragging at a time.
		/// </summary>
		static DraggableItem s_drag_source = null;

		Vector3 _originScale;
		Vector3 _originPosition;
		Transform _originParent;
		int _originDepth;
		float _originAlpha;
		bool _isPressed;

		void Start() {
			// Hover scaling always returns to this scale captured at start.
			_originScale = gameObject.transform.localScale;
		}

		void OnPress(bool isPressed) {
			if (enabled) {
				_isPressed = isPressed;
				if (_isPressed) {
					UpdateManager.BeginInvoke(() => {
						if (_isPressed && s_drag_source == null && DragTarget != null) {
							var originPos = DragTarget.transform.localPosition;
							DragTarget.transform.localPosition += new Vector3(0, 50, 0);
							OnDragStart();
							// Overwrites the lifted position OnDragStart stored, so a failed drop
							// puts the target back where it was before the 50-unit lift.
							_originPosition = originPos;
						}
					}, 0.5f);
				} else if (s_drag_source == this) {
					OnDragEnd();
				}
			}
		}
		
		void OnDragStart() {
			if (DragTarget != null && s_drag_source == null && enabled) {
				_originPosition = DragTarget.transform.localPosition;
				if (GameViewHelper.GetSceneContentRoot() != null) {
					_originParent = DragTarget.transform.parent;
					DragTarget.transform.parent = GameViewHelper.GetSceneContentRoot().transform;
					NGUITools.MarkParentAsChanged(DragTarget);
				}
				var widget = DragTarget.GetComponent<UIWidget>();
				if (widget != null) {
					_originDepth = widget.depth;
					_originAlpha = widget.color.a;
					widget.depth = 999;
					widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, 0.8f);
				}
				s_drag_source = this;
			}
		}
		
		void OnDrag(Vector2 delta) {
			if (DragTarget != null && s_drag_source == this && enabled) {
				var transDelta = new Vector3(delta.x, delta.y, 0);
				DragTarget.transform.localPosition += transDelta / AppEnvironment.GetManualScale();
			}
		}
		
		void OnDragEnd() {
			if (DragTarget != null && s_drag_source == this && enabled) {
				bool droped = false;
				if (UICamera.hoveredObject != null) {
					var drop = UICamera.hoveredObject.GetComponent<DraggableItem>();
					if (drop != null && OnDragDropItem != null) {
						// With several subscribers, only the last handler's return value decides
						// whether the drop counts.
						droped = OnDragDropItem(this, drop);
					}
				}
				
				if (!droped) {
					_ResetDragTarget();
				}

				s_drag_source = null;
			}
		}

		void _ResetDragTarget() {
			if (enabled) {
				// Reparents only when the scene root exists, matching OnDragStart, which records
				// _originParent only in that case.
				if (GameViewHelper.GetSceneContentRoot() != null) {
					DragTarget.transform.parent = _originParent;
					NGUITools.MarkParentAsChanged(DragTarget);
				}
				DragTarget.transform.localPosition = _originPosition;
				var widget = DragTarget.GetComponent<UIWidget>();
				if (widget != null) {
					widget.depth = _originDepth;
					widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, _originAlpha);
				}
			}
		}
		
		void OnDragOver(GameObject draggedObject) {
			if (s_drag_source != null && s_drag_source != this && enabled) {
				// Items other than the drag source grow 10% while something is dragged over them.
				this.transform.localScale = _originScale * 1.1f;
			}
		}
		
		void OnDragOut(GameObject draggedObject) {
			if (s_drag_source != null && s_drag_source != this && enabled) {
				this.transform.localScale = _originScale;
			}
		}
	}
}
