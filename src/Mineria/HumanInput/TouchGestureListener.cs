/*
 * Turns Unity touch and left-mouse input into tap, drag, pinch and scroll-wheel callbacks, plus an
 * idle-timeout callback. Each frame, Update gathers the active touches, or the held mouse as a
 * single pointer. _ProcessTouchInput then advances a None/Drag/Pinch state machine whose _Fire*
 * transitions record start and latest points and call the matching handler list. Handlers are
 * registered through static methods on a lazily created singleton and kept sorted by descending
 * priority, so the first handler returning true consumes the event. A gesture that began over UI,
 * as UICamera reports it, reaches only the handlers that opted in with ListenToEventsFromUI.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mineria.Utils;

namespace Mineria.HumanInput
{
	/// <summary>
	/// Listens for touch and mouse event.
	/// </summary>
	public class TouchGestureListener : MonoBehaviour
	{
		/// <summary>
		/// Default tap limit in the units of the touch positions (screen pixels): a release after
		/// the pointer strayed 10 or more from its start is not a tap.
		/// </summary>
		public const double MAX_TAP_RANGE = 10;

		
		// Instance Data
		private bool _isEnabled;
		/// <summary>
		/// When true, Update skips the idle check, and it runs only when DetectUserIdle is called.
		/// </summary>
		private bool _fManualIdleDetection;
		private bool _isGestureStartFromUI;    // At least one finger has been touched down on the UI.
		/// <summary>
		/// Set by _FirePinchStart and cleared only when a drag starts from None, so it suppresses
		/// taps for the rest of any gesture that once had two fingers, including a drag that
		/// continues after one finger of a pinch lifts.
		/// </summary>
		private bool _isMultiTouchGesture;	   // At least one multi touch gesture was generated since the gesture started
		private TouchMode _mode;
		private double _maxTapRange;  // Above this range limit, no tap event would be fired.
		/// <summary>
		/// Kept as a maximum, so moving away and back still counts: a start at (0,0), a move to
		/// (15,0) and then to (2,0) leave 15, which blocks the tap.
		/// </summary>
		private double _moveRange;    // Maximum moved distance (distance between start & latest coordinate) since mouse / finger was down.
		/// <summary>
		/// Seconds of unscaled time without input before _idleCallback fires; the comparison is a
		/// strict greater-than.
		/// </summary>
		private float _idleThreadshold = 120f;

		/// <summary>
		/// The Start/Latest pairs are what drag and pinch handlers receive as start and current
		/// points; they survive a Stop and are overwritten at the next Start.
		/// </summary>
		private TouchData _finger1Start;    // Save the data when the mouse/one-finger was down.
		private TouchData _finger2Start;    // Save the data when the second finger was down.
		private TouchData _finger1Latest;   // Save the latest data of the mouse/one-finger.
		private TouchData _finger2Latest;   // Save the latest data of the second finger.

		// Handlers and priority.
		private List<HandlerContainer<TapHandler>> _rgTapHandler;
		private List<HandlerContainer<DragHandler>> _rgDragHandler;
		private List<HandlerContainer<PinchHandler>> _rgPinchHandler;
		private List<HandlerContainer<ScrollWheelHandler>> _rgScrollWheelHandler;

		/// <summary>
		/// Unscaled time of the last touch, mouse press or scroll; ResetIdleDetection and an idle
		/// firing also set it.
		/// </summary>
		private float _lastInputTime;
		private Action _idleCallback;
		
		/// <summary>
		/// HandlerContainer wraps a handler and provides additional meta-data about it.
		/// </summary>
		private class HandlerContainer<T>
		{
			public int Priority;
			/// <summary>
			/// False on registration; only ListenToEventsFromUI sets it, letting the handler see
			/// gestures that began over UI.
			/// </summary>
			public bool AcceptEventFromUI;
			public T Handler;
		}
		
		/// <summary>
		/// TouchData captures what is needed from one touch point so that it can be processed either as a
		/// single or as a compound gesture.
		/// </summary>
		private class TouchData
		{
			/// <summary>
			/// Unity's fingerId for touches, or -1 for the mouse; it is used to follow the same
			/// pointer across frames.
			/// </summary>
			public int FingerId;
			public TouchDevice Device;
			public Vector3 Position;
		}
		
		private TouchGestureListener()
		{
			_isEnabled = true;
			_fManualIdleDetection = false;
			_isGestureStartFromUI = false;
			_isMultiTouchGesture = false;
			_maxTapRange = MAX_TAP_RANGE;
			_moveRange = 0;
			
			_mode = TouchMode.None;
			_rgTapHandler = new List<HandlerContainer<TapHandler>>();
			_rgDragHandler = new List<HandlerContainer<DragHandler>>();
			_rgPinchHandler = new List<HandlerContainer<PinchHandler>>();
			_rgScrollWheelHandler = new List<HandlerContainer<ScrollWheelHandler>>();
		}
		
		private void Update()
		{
			_UpdateTouchState();
		}


		/****************************************
		* TouchGestureListener Singleton
		******/
		private static object s_lock = new object();

		private static TouchGestureListener s_instance;

		private static TouchGestureListener Instance
		{
			get
			{
				// Comparing with == null goes through UnityEngine.Object equality, so a destroyed
				// component also counts as missing and gets recreated.
				if (s_instance == null)
				{
					lock(s_lock)
					{
						// Prevents race condition on instance
						if (s_instance == null)
						{
							s_instance = ResourceHelper.FindOrCreateSingleton<TouchGestureListener>();
						}
					}
				}

				return s_instance;
			}
		}
		public static bool IsEnabled
		{
			get
			{
				if (Instance != null)
				{
					return Instance._isEnabled;
				}
				
				return false;
			}
			set
			{
				if (Instance != null)
				{
					Instance._isEnabled = value;
					// Disabling resets the mode and flags directly, so a drag or pinch in progress
					// ends without any Stop event reaching handlers.
					if (!Instance._isEnabled)
					{
						Instance._mode = TouchMode.None;
						Instance._isGestureStartFromUI = false;
						Instance._isMultiTouchGesture = false;
					}
				}
			}
		}

		public static float IdleThreshold
		{
			get { return Instance._idleThreadshold; }
			set { Instance._idleThreadshold = value; }
		}

		/// <summary>
		/// Write-only; null turns idle firing off, since both DetectUserIdle and _DetectUserIdle
		/// check for it.
		/// </summary>
		public static Action IdleCallback
		{
			set { Instance._idleCallback = value; }
		}

		public static bool ManualIdleDetection
		{
			get { return Instance._fManualIdleDetection; }
			set { Instance._fManualIdleDetection = value; }
		}

		/// <summary>
		/// Defers the check through UpdateManager.BeginInvoke, so it runs on the manager's next
		/// tick rather than inside this call; nothing is queued while no callback is set.
		/// </summary>
		public static void DetectUserIdle()
		{
			if (Instance._idleCallback != null)
			{
				UpdateManager.BeginInvoke(() =>
				{
					Instance._DetectUserIdle();	
				});
			}
		}

		public static void ResetIdleDetection()
		{
			Instance._lastInputTime = Time.unscaledTime;
		}
		
		/// <summary>
		/// Each Register call adds a new entry even for a handler already present, so a handler
		/// registered twice needs two Unregister calls.
		/// </summary>
		public static void RegisterDragHandler(int priority, DragHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_RegisterHandler(Instance._rgDragHandler, priority, handler);
			}
		}

		public static void UnregisterDragHandler(DragHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_UnregisterHandler(Instance._rgDragHandler, handler);
			}
		}

		public static void RegisterPinchHandler(int priority, PinchHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_RegisterHandler(Instance._rgPinchHandler, priority, handler);
			}
		}

		public static void UnregisterPinchHandler(PinchHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_UnregisterHandler(Instance._rgPinchHandler, handler);
			}
		}

		public static void RegisterTapHandler(int priority, TapHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_RegisterHandler(Instance._rgTapHandler, priority, handler);
			}
		}
		
		public static void UnregisterTapHandler(TapHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_UnregisterHandler(Instance._rgTapHandler, handler);
			}
		}

		public static void RegisterScrollWheelHandler(int priority, ScrollWheelHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_RegisterHandler(Instance._rgScrollWheelHandler, priority, handler);
			}
		}

		public static void UnregisterScrollWheelHandler(ScrollWheelHandler handler)
		{
			if (!Equals(Instance, null))
			{
				_UnregisterHandler(Instance._rgScrollWheelHandler, handler);
			}
		}
		
		/// <summary>
		/// Call this after registering: it changes only the first matching entry already in the
		/// list and does nothing for an unregistered handler, and registering the handler again
		/// adds a new entry set to false.
		/// </summary>
		public static void ListenToEventsFromUI(DragHandler handler, bool fAcceptEventFromUI)
		{
			_ListenToEventsFromUI(Instance._rgDragHandler, handler, fAcceptEventFromUI);
		}

		public static void ListenToEventsFromUI(PinchHandler handler, bool fAcceptEventFromUI)
		{
			_ListenToEventsFromUI(Instance._rgPinchHandler, handler, fAcceptEventFromUI);
		}

		public static void ListenToEventsFromUI(TapHandler handler, bool fAcceptEventFromUI)
		{
			_ListenToEventsFromUI(Instance._rgTapHandler, handler, fAcceptEventFromUI);
		}

		/****************************************
		* Private Methods
		******/
		private void _DetectUserIdle()
		{
			// Example: with a threshold of 120 and the last input at 10 s, this fires at the first
			// check after 130 s, then resets the clock so it fires again only after another 120 s
			// without input.
			if (_idleCallback != null && Time.unscaledTime-_lastInputTime > _idleThreadshold)
			{
				_lastInputTime = Time.unscaledTime;
				_idleCallback();
			}
		}

		private void _UpdateTouchState()
		{
			// The idle check runs before the enabled test, so it keeps working while gesture input
			// is disabled.
			if (!_fManualIdleDetection)
			{
				_DetectUserIdle();
			}
			
			if (!_isEnabled)
			{
				return;
			}
			
			List<TouchData> rgTouches = null;
			int i;
			if (Input.touchCount > 0)
			{
				_lastInputTime = Time.unscaledTime;
				
				rgTouches = new List<TouchData>();
				for (i = 0; i < Input.touchCount; i++)
				{
					Touch t = Input.GetTouch(i);
					// Ended and Canceled touches are left out, so a finger counts as gone in the
					// frame it lifts, and the stop and any tap fire in that frame.
					if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
					{
						rgTouches.Add(new TouchData
						{
							FingerId = t.fingerId,
							Device = TouchDevice.Finger,
							Position = t.position
						});
					}
				}
			}
			else if (Input.GetMouseButton(0))
			{
				// The mouse is read only when no touches exist; it becomes a single pointer with
				// FingerId -1, so the drag logic follows it like a finger.
				_lastInputTime = Time.unscaledTime;
				
				if (!Input.GetMouseButtonUp(0))
				{
					rgTouches = new List<TouchData>();
					rgTouches.Add(new TouchData
					{
						FingerId = -1,
						Device = TouchDevice.Mouse,
						Position = Input.mousePosition
					});
				}
			}
			
			if (rgTouches != null)
			{
				Mineria.GUI.FPSController.SwitchToHighFPS();
			}
			else
			{
				Mineria.GUI.FPSController.SwitchToLowFPS();
			}
			
			// Also called with null, which counts as zero pointers and closes any open gesture.
			_ProcessTouchInput(rgTouches);

			// Scroll is handled apart from the gesture state and skips the UI filter, so every
			// scroll handler is eligible.
			float fAxis = Input.GetAxis("Mouse ScrollWheel");
			if (fAxis != 0)
			{
				_lastInputTime = Time.unscaledTime;
				
				_FireScrollWheelEvent(fAxis);
			}
		}

		#region Common Methods to (Un)registry a handler
		private static void _RegisterHandler<T>(List<HandlerContainer<T>> rgHandlers, int priority, T handler)
		{
			rgHandlers.Add(new HandlerContainer<T>
			{
				Priority = priority,
				AcceptEventFromUI = false,
				Handler = handler
			});
			
			// The comparer orders by descending priority, so priorities 5 and 1 put the 5 handler
			// first. List.Sort is not stable, so handlers with equal priorities have no guaranteed
			// order.
			rgHandlers.Sort(delegate(HandlerContainer<T> t1, HandlerContainer<T> t2)
			{
				return t2.Priority - t1.Priority;
			});
		}

		/// <summary>
		/// Removes only the first entry whose handler is equal by delegate equality, meaning the
		/// same method and target.
		/// </summary>
		private static void _UnregisterHandler<T>(List<HandlerContainer<T>> rgHandlers, T handler)
		{
			for (int i = 0; i < rgHandlers.Count; i++)
			{
				if (rgHandlers[i].Handler.Equals(handler))
				{
					rgHandlers.RemoveAt(i);
					break;
				}
			}
		}

		private static void _ListenToEventsFromUI<T>(List<HandlerContainer<T>> rgHandlers, T handler, bool fAcceptEventFromUI)
		{
			for(int i=0; i<rgHandlers.Count; i++)
			{
				if (rgHandlers[i].Handler.Equals(handler))
				{
					rgHandlers[i].AcceptEventFromUI = fAcceptEventFromUI;
					break;
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the entry with t's FingerId, or null if t is null or that pointer is no longer
		/// down.
		/// </summary>
		private TouchData _FindTouchDataByFingerId(List<TouchData> rgTouches, TouchData t)
		{
			TouchData result = null;
			if (t != null)
			{
				for (int i = 0; i < rgTouches.Count; i++)
				{
					if (rgTouches[i].FingerId == t.FingerId)
					{
						result = rgTouches[i];
						break;
					}
				}
			}
			
			return result;
		}

		#region Mouse & touch gesture handling
		/// <summary>
		/// c is this frame's pointer count. In Drag or Pinch, a single frame can both stop one
		/// gesture and start the next.
		/// </summary>
		private void _ProcessTouchInput(List<TouchData> rgTouches)
		{
			int c = 0;
			if (rgTouches != null)
			{
				c = rgTouches.Count;
			}
			
			switch (_mode)
			{
				case TouchMode.None:
					switch(c)
					{
						case 0:
							break;
						
						case 1:
						_isMultiTouchGesture = false;
						_FireDragStart(rgTouches[0]);
						break;
							
						// Two or more pointers start a pinch with the first two in Unity's touch
						// order; any further fingers are ignored.
						default:
						_FirePinchStart(rgTouches[0], rgTouches[1]);
						break;
					}
					break;
				
				case TouchMode.Drag:
					switch(c)
					{
						case 0:
						_FireDragStop(c);
						break;
						
						case 1:
						// Follows the dragging pointer by id. If a different single finger is now
						// down, the drag stops with a count of 1, which blocks the tap, and the
						// next frame starts a new drag from None.
						TouchData t1 = _FindTouchDataByFingerId(rgTouches, _finger1Latest);
						if (t1 != null)
						{
							_FireDragProgress(t1);
						}
						else
						{
							_FireDragStop(c);
						}
						break;
						
						// c is not zero here, so the stopped drag fires no tap.
						default:
						// Finish the current drag
						_FireDragStop(c);
						
						// Start a new pinch.
						_FirePinchStart(rgTouches[0], rgTouches[1]);
						break;
					}
					break;
				
				case TouchMode.Pinch:
					switch(c)
					{
						case 0:
						_FirePinchStop();
						break;
						
						// With one finger left, the pinch stops and that finger starts a drag in
						// the same frame, and _isMultiTouchGesture stays set.
						case 1:
						_FirePinchStop();
						_FireDragStart(rgTouches[0]);
						break;
						
						default:
						
						TouchData t1 = _FindTouchDataByFingerId(rgTouches, _finger1Latest);
						TouchData t2 = _FindTouchDataByFingerId(rgTouches, _finger2Latest);
						// Progress needs both tracked fingers; if either has lifted while others
						// remain, a new pinch starts with the first two current touches.
						if (t1 != null && t2 != null)
						{
							_FirePinchProgress(t1, t2);
						}
						else
						{
							_FirePinchStop();
							_FirePinchStart(rgTouches[0], rgTouches[1]);
						}
						break;
					}
					break;
			}
		}
		
		private void _FireScrollWheelEvent(float delta)
		{
			for(int i=0; i<_rgScrollWheelHandler.Count; i++)
			{
				try
				{
					// Each event loop walks the handlers in priority order and stops at the first
					// one returning true; an exception is logged, and the next handler still runs.
					if (_rgScrollWheelHandler[i].Handler(delta))
					{
						break;
					}
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		
		private void _FireDragEvent(TouchGesturePhase phase)
		{
			for(int i=0; i<_rgDragHandler.Count; i++)
			{
				// Handlers that have not opted in are skipped when the gesture began over UI.
				if (_rgDragHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
				{
					try
					{
						if (_rgDragHandler[i].Handler(phase, _finger1Start.Position, _finger1Latest.Position))
						{
							break;
						}
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		
		private void _FirePinchEvent(TouchGesturePhase phase)
		{
			for(int i=0; i<_rgPinchHandler.Count; i++)
			{
				if (_rgPinchHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
				{
					try
					{
						if (_rgPinchHandler[i].Handler(phase, _finger1Start.Position, _finger2Start.Position, _finger1Latest.Position, _finger2Latest.Position))
						{
							break;
						}
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		
		private void _FireTapEvent()
		{
			// The point passed is the latest position, not the start.
			if (!_isMultiTouchGesture)
			{
				for(int i=0; i<_rgTapHandler.Count; i++)
				{
					if (_rgTapHandler[i].AcceptEventFromUI || !_isGestureStartFromUI)
					{
						try
						{
							if (_rgTapHandler[i].Handler(_finger1Latest.Position))
							{
								break;
							}
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}
					}
				}
			}
		}
		
		private void _FireDragStart(TouchData t)
		{
			// transit -> TouchMode.Drag
			_mode = TouchMode.Drag;
			// The UI origin is fixed at Start and held until Stop, so the filter applies to every
			// phase of the gesture.
			_isGestureStartFromUI = _IsTouchStartFromUI(t);
			_moveRange = 0;
			_finger1Start = _finger1Latest = t;

			_FireDragEvent(TouchGesturePhase.Start);
		}
		
		private void _FireDragProgress(TouchData t)
		{
			// Progress fires only when the position actually changed, so a pointer held still
			// produces no events.
			if (_mode == TouchMode.Drag && !_finger1Latest.Position.Equals(t.Position))
			{
				// keep in TouchMode.Drag
				_finger1Latest = t;
				_moveRange = Math.Max(_moveRange, Vector3.Distance(_finger1Start.Position, _finger1Latest.Position));

				_FireDragEvent(TouchGesturePhase.Progress);
			}
		}
		
		private void _FireDragStop(int touchCount)
		{
			if (_mode == TouchMode.Drag)
			{
				// transit -> TouchMode.None
				
				// It is still in drag mode with touch count 0, then this drag was actually a tap.
				if (touchCount == 0 && _moveRange < _maxTapRange)
				{
					// The tap is sent before the drag's Stop event, so tap handlers run first.
					_FireTapEvent();
				}
				
				_FireDragEvent(TouchGesturePhase.Stop);

				_mode = TouchMode.None;
				_isGestureStartFromUI = false;
			}
		}
		
		private void _FirePinchStart(TouchData t1, TouchData t2)
		{
			// transit -> TouchMode.Pinch
			_mode = TouchMode.Pinch;
			// The pinch counts as coming from UI if either finger started over it.
			_isGestureStartFromUI = _IsTouchStartFromUI(t1) || _IsTouchStartFromUI(t2);
			_isMultiTouchGesture = true;
			_finger1Start = _finger1Latest = t1;
			_finger2Start = _finger2Latest = t2;
			
			_FirePinchEvent(TouchGesturePhase.Start);
		}
		
		private void _FirePinchProgress(TouchData t1, TouchData t2)
		{
			// Fires if either finger moved, and both latest points are updated together.
			if (_mode == TouchMode.Pinch && ((!_finger1Latest.Position.Equals(t1.Position)) || (!_finger2Latest.Position.Equals(t2.Position))))
			{
				// keep in TouchMode.Pinch
				_finger1Latest = t1;
				_finger2Latest = t2;

				_FirePinchEvent(TouchGesturePhase.Progress);
			}
		}
		
		private void _FirePinchStop()
		{
			if (_mode == TouchMode.Pinch)
			{
				// transit -> TouchMode.None
				_FirePinchEvent(TouchGesturePhase.Stop);
				_mode = TouchMode.None;
				_isGestureStartFromUI = false;
			}
		}
		
		private bool _IsTouchStartFromUI(TouchData t)
		{
			bool fResult;
			
			// The answer comes from UICamera's state: the current touch when one exists, otherwise
			// its global isOverUI.
			if (UICamera.currentTouch != null)
			{
				fResult = UICamera.currentTouch.isOverUI;
			}
			else
			{
				fResult = UICamera.isOverUI;
			}

			return fResult;
		}
		#endregion
		
		/// <summary>
		/// Each handler returns true to consume the event, so lower-priority handlers do not
		/// receive it.
		/// </summary>
		public delegate bool TapHandler(Vector3 ptStart);
		public delegate bool DragHandler(TouchGesturePhase phase, Vector3 ptStart, Vector3 ptCurrent);
		public delegate bool PinchHandler(TouchGesturePhase phase, Vector3 ptStart1, Vector3 ptStart2, Vector3 ptCurrent1, Vector3 ptCurrent2);
		public delegate bool ScrollWheelHandler(float delta);
		
		private enum TouchMode
		{
			None,
			Drag,
			Pinch,
		};
		
		private enum TouchDevice
		{
			Finger,
			Mouse,
		};
	};
}
