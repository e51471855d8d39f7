using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;
using Mineria.HumanInput;
using Mineria.Utils;

namespace Mineria.GUI {
	/// <summary>
	/// A wrapper around an NGUI UI Panel that is shown as a dialog.
	/// </summary>
	public class UIDialog : DisposableObject, IComparable<UIDialog> {
		/// <summary>
		/// Each dialog owns this many panel depths, so child panels must fit in offsets 0..9.
		/// </summary>
		const int DIALOG_DEPTH_PER_LAYER = 10;

		#region Inner Types
		public interface IFullScreenEffect {
			UIDialog.FullScreenEffect Effect {get; set;}
		}
		public delegate void OnDialogClosedHandler(UIDialog dialog);

		// Animation shown when opening a dialog
		public enum AnimationType {
			None,
			Expand,
			SlideLeft,
			SlideRight,
			SlideUp,
			SlideDown,
			FadeIn
		}

		/// <summary>
		/// Typical behavior of clicks when this Dialog is opened
		/// </summary>
		public enum BackgroundMode {
			Touchable,				// All touches are allowed to propagate to background UI objects - this may cause undesired scrolling or zooming
			LightDismiss,			// Touches on this dialog prevent touches from propagating to a background UI object.
									// Touches on the background UI object _with layer <= none_ cause the LightUIDialog to be closed.
									// This is the same thing standard UIDialogs do on iOS/Android
			Blocked,				// Touches on this dialog prevent touches from propagating to background UI objects
			BlockedAndTapToDismiss,	// Like blocked, but also tapping on the area that would be _behind_ the dialog closes it.
			BlockedAndTopLevel,		// Like blocked, but this dialog is always on top
			None					// No background handling
		}
		public enum FullScreenEffect {
			Disabled,	// No effect
			Blur,		// Adds a blur effect behind the entire dialog
			BottomHalf	// Theoretically adds an effect behind the entire dialog, but since alternate effects aren't implemented yet, it blurs the bottom half.
		}
		public enum DefaultPosition {
			None,		// Leaves the position alone
			Upper,		// Positions the dialog in the "upper" 1/3 of the of the screen, instead of the middle
			Center		// Forces the object to be positioned in the center of the screen, regardless of its previous position.
		}
		public class UIDialogStack {
			private List<UIDialog> _stack;
			private bool _isLightDismiss;
			public UIDialogStack() {
				_stack = new List<UIDialog>();
				_isLightDismiss = false;

				// Priority int.MaxValue lets these handlers see every gesture before other
				// listeners. They are also registered to hear UI events, so taps on NGUI widgets
				// reach the dismiss logic.
				TouchGestureListener.RegisterDragHandler( int.MaxValue, _DragHandler );
				TouchGestureListener.RegisterPinchHandler( int.MaxValue, _PinchHandler );
				TouchGestureListener.RegisterTapHandler( int.MaxValue, _TapHandler );

				TouchGestureListener.ListenToEventsFromUI( _DragHandler, true );
				TouchGestureListener.ListenToEventsFromUI( _PinchHandler, true );
				TouchGestureListener.ListenToEventsFromUI( _TapHandler, true );
			}

			public event ValueCallback<UIDialog> OnDialogCreated {
				add { _OnDialogCreated.Register(value); }
				remove { _OnDialogCreated.Unregister(value); }
			}
			private DisposableEvent _OnDialogCreated = new DisposableEvent();

			public void InvokeOnDialogCreated(UIDialog dlg) {
				_OnDialogCreated.Invoke(dlg);
			}

			public bool HasFullScreenEffect {
				get {
					bool ret = false;
					for (int i = 0; i < _stack.Count && !ret; i++) {
						ret = _stack[i]._fullScreenEffect != FullScreenEffect.Disabled;
					}
					return ret;
				}
			}
			public bool HasLightDismiss {
				get {
					bool ret = false;
					for (int i = 0; i < _stack.Count && !ret; i++) {
						ret = _stack[i]._backgroundMode == BackgroundMode.LightDismiss;
					}
					return ret;
				}
			}
			public float SmallestZOrder {
				get {
					// Starting at 0 means the result is never positive. An empty stack returns 0.
					float minZ = 0;
					for (int i = 0; i < _stack.Count; i++) {
						minZ = Math.Min(minZ, _stack[i].DialogObject.transform.localPosition.z);
					}
					return minZ;
				}
			}
			public int TopLightDismissLayer {
				get {
					int topLayer = 0;
					for (int i = 0; i < _stack.Count; i++) {
						if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss) {
							topLayer = Math.Max(topLayer, _stack[i]._lightDismissLayer);
						}
					}
					return topLayer;
				}
			}
			public bool HandleBackButton() {
				bool ret = false;
				if (_stack.Count > 0) {
					UIDialog d = _stack[0];
					// The scan finds the frontmost dialog by z rather than trusting index 0, since
					// z can change after Add has sorted the stack.
					for (int i = 1; i < _stack.Count; i++) {
						if (_stack[i].DialogObject.transform.localPosition.z < d.DialogObject.transform.localPosition.z) {
							d = _stack[i];
						}
					}
					ret = d._OnBackButtonPressed();
				}
				return ret;
			}
			public void Add(UIDialog dialog) {
				switch (dialog._backgroundMode) {
				case BackgroundMode.LightDismiss:
					if (dialog._lightDismissLayer == 0) {
						// Layer 0 means "unset". Such a dialog is given one layer above the
						// highest light-dismiss layer open now, so the first one gets layer 1. A
						// layer preset by a subclass is kept.
						dialog._lightDismissLayer = TopLightDismissLayer + 1;
					}
					break;
				}
				_stack.Add(dialog);
				// The stack is kept sorted by z in ascending order, so index 0 is the frontmost
				// (most negative z) dialog.
				_stack.Sort();
			}
			public void Remove(UIDialog dialog) {
				_stack.Remove(dialog);
			}
			public void Clear() {
				List<UIDialog> tempList = new List<UIDialog>();
				// A snapshot is taken because CloseDialog goes through Dispose, which removes the
				// dialog from _stack and would otherwise change the list during iteration.
				tempList.AddRange(_stack);
				_stack.Clear();
				for (int i = 0; i < tempList.Count; i++) {
					tempList[i].CloseDialog();
				}
			}
			public void ClearLightDismiss() {
				// Matches are collected first, because closing one removes it from _stack.
				List<UIDialog> tempList = new List<UIDialog>();
				for (int i = 0; i < _stack.Count; i++) {
					if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss) {
						tempList.Add(_stack[i]);
					}
				}
				for (int i = 0; i < tempList.Count; i++) {
					tempList[i].CloseDialog();
				}
			}
			public UIDialog GetFirstDialogOfType(Type t) {
				UIDialog ret = null;
				// The walk runs from the end, so the dialog furthest back (largest z) is found
				// first. A hosted dialog counts as a match only when the host's Hosted object is
				// itself a UIDialog.
				for (int i = _stack.Count; i > 0; i--) {
					if (_stack[i-1].GetType().Equals(t)) {
						ret = _stack[i-1];
						break;
					} else if (_stack[i-1] is IHostingDialog) {
						IHostingDialog host = _stack[i-1] as IHostingDialog;
						if (host != null && host.Hosted != null && host.Hosted.GetType().Equals(t)) {
							ret = host.Hosted as UIDialog;
							if (ret != null) {
								break;
							}
						}
					}
				}
				return ret;
			}
			public void CloseDialogOfType(Type t) {
				int i;
				List<UIDialog> tempList = new List<UIDialog>();
				List<IHostingDialog> hostDialogs = new List<IHostingDialog>();
				for (i = 0; i < _stack.Count; i++) {
					if (_stack[i].GetType().Equals(t)) {
						tempList.Add(_stack[i]);
					} else if (t.IsInterface && t.IsAssignableFrom(_stack[i].GetType())) {
						tempList.Add(_stack[i]);
					} else if (_stack[i] is IHostingDialog) {
						hostDialogs.Add(_stack[i] as IHostingDialog);
					}
				}

				for (i = 0; i < tempList.Count; i++) {
					tempList[i].CloseDialog();
				}

				for (i = 0; i < hostDialogs.Count; i++) {
					// Dialogs held inside hosts are closed through their host. A host that itself
					// matches t is closed directly and is not asked about its hosted dialogs.
					hostDialogs[i].CloseHostedDialogOfType(t);
				}
			}

			#region Gesture Handlers
			private bool _DragHandler(TouchGesturePhase phase, Vector3 ptStart, Vector3 ptCurrent) {
				switch (phase) {
				case TouchGesturePhase.Start: 
					if (_TriggerLightDismiss(ptStart)) {
						// The gesture is claimed only while a light-dismiss dialog remains after
						// the closing. This stops the same drag from also scrolling the UI behind
						// the dialog.
						_isLightDismiss = HasLightDismiss;
					}
					break;
				case TouchGesturePhase.Stop:
					_isLightDismiss = false;
					break;
				}
				return _isLightDismiss;
			}
			private bool _PinchHandler(TouchGesturePhase phase, Vector3 ptStart1, Vector3 ptStart2, Vector3 ptCurrent1, Vector3 ptCurrent2) {
				switch (phase) {
				case TouchGesturePhase.Start: 
					if (_TriggerLightDismiss(ptStart1) || _TriggerLightDismiss(ptStart2)) {
						_isLightDismiss = HasLightDismiss;
					}
					break;
				case TouchGesturePhase.Stop:
					_isLightDismiss = false;
					break;
				}

				return _isLightDismiss;
			}
			private bool _TapHandler(Vector3 ptTap) {
				// A tap is never checked for light dismiss on its own. It is swallowed only while
				// a drag or pinch that started a dismiss is still active.
				return _isLightDismiss;
			}

			/// <summary>
			/// Attempt to trigger a light dismiss at which point.  During a light dismiss, all dismissable Light
			/// dialogs that are in the layer directly below the selected light dialog OR the layer directly above
			/// the one that was tapped will be dismissed.  If the layer above/below does not include a dialog, no
			/// action is taken.  This sounds complicated, but without this structure, there could potentially be some
			/// confusing situations where the light dismiss acts inconsistantly.
			/// </summary>
			/// <returns><c>true</c>, if light dismiss was triggered, <c>false</c> otherwise.</returns>
			/// <param name="pt">The tapped point.</param>
			private bool _TriggerLightDismiss(Vector3 pt) {
				bool dismissedLightDlg = false;
				if (HasLightDismiss) {
					int tapLayer = 0;
					float tapPanelZ = 0;
					GameObject tappedThingy = UIControl.GetUIObjectUnderTap(pt);
					if (tappedThingy != null) {
						for (int i = 0; i < _stack.Count; i++) {
							if (_stack[i].DialogObject.Contains(tappedThingy)) {
								tapPanelZ = Math.Min(tapPanelZ, _stack[i].DialogObject.transform.localPosition.z);
								if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss && !_stack[i]._ignoreLightDismissLayer) {
									tapLayer = Math.Max(tapLayer, _stack[i].LightDismissLayer);
								}
							}
						}
					}

					List<UIDialog> dlgToClose = new List<UIDialog>();
					// Only light-dismiss dialogs at least two layers above the tapped dialog's
					// layer are candidates. A tap outside every dialog leaves tapLayer at 0, so
					// layer 1 is skipped and only layers 2 and up can close. Among the candidates,
					// only those sharing the highest layer are closed.
					int maxLayer = tapLayer + 1;
					for (int i = 0; i < _stack.Count; i++) {
						// The comparison is strict, so only dialogs in front of the tapped panel
						// (with a more negative z) qualify. tapPanelZ starts at 0, so a tap
						// outside every dialog lets any dialog with z < 0 qualify.
						if (_stack[i].DialogObject.transform.localPosition.z < tapPanelZ && _stack[i]._backgroundMode == BackgroundMode.LightDismiss && !_stack[i]._ignoreLightDismissLayer) {
							if (_stack[i].LightDismissLayer > maxLayer) {
								maxLayer = _stack[i].LightDismissLayer;
								dlgToClose.Clear();
							}
							if (_stack[i].LightDismissLayer == maxLayer) {
								dlgToClose.Add(_stack[i]);
							}
						}
					}
					for (int i = 0; i < _stack.Count; i++) {
						// Dialogs that ignore layers close on any touch that reaches this point,
						// whatever layer or z was tapped.
						if (_stack[i]._backgroundMode == BackgroundMode.LightDismiss && _stack[i]._ignoreLightDismissLayer) {
							dlgToClose.Add(_stack[i]);
						}
					}
					dismissedLightDlg = dlgToClose.Count > 0;
					for (int i = 0; i < dlgToClose.Count; i++) {
						dlgToClose[i].CloseDialog();
					}
				}
				return dismissedLightDlg;
			}
			#endregion
		}
		#endregion

		#region Static members

		private static object s_stack_lock = new object();
		private static UIDialogStack s_stack_instance = null;
		/// <summary>
		/// Created lazily on first use. The constructor registers the gesture handlers, so nothing
		/// hooks input until a dialog API is touched.
		/// </summary>
		private static UIDialogStack s_stack {
			get {
				if (s_stack_instance == null) {
					lock (s_stack_lock) {
						if (s_stack_instance == null) {
							s_stack_instance = new UIDialogStack();
						}
					}
				}
				return s_stack_instance;
			}
		}
		private static IFullScreenEffect ScreenEffect {
			get {
				return SceneManager.CurrentScene as IFullScreenEffect;
			}
		}

		/// <summary>
		/// This is the shadow behind dialogs that looks like it dims the stuff
		/// behind the dialog.  It may be disabled completely by setting the
		/// DialogShadowPrefabPath to null.
		/// </summary>
		/// <value>The dialog shadow prefab path.</value>
		public static string DialogShadowPrefabPath { get; set; }

		/// <summary>
		/// Sets whether a back button press on an Android dialog is recognized
		/// </summary>
		/// <value><c>true</c> if disable back button;
		/// otherwise, <c>false</c>.</value>
		public static bool DisableBackButton { get; set; }

		/// <summary>
		/// Handles the back button pressed event.
		/// </summary>
		/// <returns><c>true</c>, if back button was handled, <c>false</c> otherwise.</returns>
		public static bool HandleBackButton() {
			// When DisableBackButton is set, the press is reported unhandled so the caller can
			// process it itself.
			return DisableBackButton ? false : s_stack.HandleBackButton();
		}

		/// <summary>
		/// Clears the all dialogs - this closes all dialogs, even ones
		/// that cannot be dismissed on their own.
		/// </summary>
		public static void ClearAllDialogs() {
			s_stack.Clear();
		}

		/// <summary>
		/// Clears all light dismiss dialogs - no confirmation screen is displayed
		/// the dialog is just closed.
		/// </summary>
		public static void ClearLightDismissDialogs() {
			s_stack.ClearLightDismiss();
		}

		/// <summary>
		/// Closes dialogs of type t.
		/// </summary>
		/// <param name="t">The dialog type T.</param>
		public static void CloseDialogOfType(Type t) {
			s_stack.CloseDialogOfType(t);
		}

		/// <summary>
		/// Gets the first dialog of type t.
		/// </summary>
		/// <returns>The first dialog of type, or null if not found.</returns>
		/// <param name="t">The dialog type T.</param>
		public static UIDialog GetFirstDialogOfType(Type t) {
			return s_stack.GetFirstDialogOfType(t);
		}

		/// <summary>
		/// Registers a callback to be called when a dialog is created.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void RegisterDialogCreatedCallback(ValueCallback<UIDialog> callback) {
			s_stack.OnDialogCreated += callback;
		}

		/// <summary>
		/// Unregisters a callback that was previously called when a dialog was created.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void UnregisterDialogCreatedCallback(ValueCallback<UIDialog> callback) {
			s_stack.OnDialogCreated -= callback;
		}

		#region CreateDialog()
		#region CreateDialog<param1..10>( IHostingDialog host, string prefabName, ...)
		public static T CreateDialog<T>(IHostingDialog host, string prefabName)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog();
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8, object param9)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8, param9);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8, object param9, object param10)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10);
			return ret;
		}
		public static T CreateDialog<T>(IHostingDialog host, string prefabName, object[] param)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(host.Dialog.DialogObject, prefabName);
			ret._host = host;
			ret._InvokeInitializeDialog(param);
			return ret;
		}
		#endregion


		#region CreateDialog<param1..10>( GameObject parent, string prefabName, ...)
		public static T CreateDialog<T>(GameObject parent, string prefabName)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog();
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8, object param9)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8, param9);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object param1, object param2, object param3, object param4, object param5, object param6, object param7, object param8, object param9, object param10)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10);
			return ret;
		}
		public static T CreateDialog<T>(GameObject parent, string prefabName, object[] param)
			where T : UIDialog, new() {
			T ret = _CreateDialog<T>(parent, prefabName);
			ret._InvokeInitializeDialog(param);
			return ret;
		}
		#endregion
		#endregion

		#endregion

		public IHostingDialog Host {
			get {
				return _host;
			}
		}
		public GameObject Shadow {
			get {
				return _shadow;
			}
		}
		public GameObject DialogObject {
			get {
				return _gameObject;
			}
		}
		public GameObject Parent {
			get {
				return _parent;
			}
		}
		public int LightDismissLayer {
			get {
				return _lightDismissLayer;
			}
		}
		/// <summary>
		/// Closes the dialog and removes it from our list.  A hosted dialog
		/// is closed through its host.
		/// </summary>
		public void CloseDialog() {
			// A hosted dialog must be closed by its host so the host can update its own state.
			// Only a top-level dialog disposes itself here.
			if (_host != null && this is IHostedDialog) {
				_host.CloseHostedDialog(this as IHostedDialog);
			} else {
				Dispose();
			}
		}

		public event OnDialogClosedHandler OnDialogClosed {
			add {
				_onDialogClosedEvent.Register(value);
			}
			remove {
				_onDialogClosedEvent.Unregister(value);
			}
		}
		private DisposableEvent _onDialogClosedEvent = new DisposableEvent();

		public GameObject GetChildObject(string controlName) {
			return _gameObject.FindChildByName(controlName);
		}
		public T GetChildComponent<T>(string controlName) where T : UnityEngine.Component {
			return _gameObject.FindChildComponentByName<T>(controlName);
		}
		public UIEventListener GetEventListner(string controlName) {
			UIEventListener listener = null;
			GameObject go = GetChildObject(controlName);
			if (go != null) {
				listener = UIEventListener.Get(go);
			}
			return listener;
		}
		public void AdjustPanelDepth(GameObject go) {
			UIPanel panel = DialogObject.GetComponent<UIPanel>();
			if (panel != null) {
				AdjustPanelDepth(panel, go);
			}
		}

		/// <summary>
		/// Adjusts the depth of panel on the passed gameObject and all of
		/// its children by the depth allotted for this dialog.  If you add panels
		/// to a dialog after the dialog is opened, you'll need to call this to make
		/// sure they account properly for the Z-ordering.
		/// </summary>
		/// <param name="p">The dialog's panel.</param>
		/// <param name="go">The object whose panels are adjusted.</param>
		public static void AdjustPanelDepth(UIPanel p, GameObject go) { 
			UIPanel[] panels;
			UIPanel panel = go.GetComponent<UIPanel>();
			if (panel != null && panel.depth < p.depth) {
				// Only panels below the dialog's depth are shifted into its band. Panels already
				// at or above it are left alone.
				panel.depth = p.depth + Math.Min(panel.depth, DIALOG_DEPTH_PER_LAYER - 1);
			}
			panels = go.GetComponentsInChildren<UIPanel>();
			if (panels != null) {
				for (int i = 0; i < panels.Length; i++) {
					if (panels[i].depth < p.depth) {
						panels[i].depth = p.depth + Math.Min(panels[i].depth, DIALOG_DEPTH_PER_LAYER - 1);
					}
				}
			}
		}
		int IComparable<UIDialog>.CompareTo(UIDialog other) {
			return _gameObject.transform.localPosition.z.CompareTo(other._gameObject.transform.localPosition.z);
		}
		protected override void _DisposeInternal() {
			// The null check makes teardown run once, because _gameObject is cleared below. Order
			// matters: subclasses clean up, listeners hear the close, the dialog leaves the stack,
			// and only then is the object destroyed. The effect check comes last so the stack no
			// longer includes this dialog.
			if (_gameObject != null) {
				_BeforeCloseDialog();

				_onDialogClosedEvent.Invoke(this);
				s_stack.Remove(this);
				// Closed listeners are released after firing, so they are never invoked twice.
				_onDialogClosedEvent.Dispose();
				_DestroyDialog();
				NGUITools.DestroyImmediate(_gameObject);
				_gameObject = null;
				_parent = null;
				_CheckFullScreenEffect();
			}
		}
		private static void _CheckFullScreenEffect() {
			if (ScreenEffect != null) {
				// The scene effect is turned off only when no open dialog still wants one. It is
				// never downgraded from Blur to BottomHalf here.
				if (!s_stack.HasFullScreenEffect) {
					ScreenEffect.Effect = FullScreenEffect.Disabled;
				}
			}
		}
		private static T _CreateDialog<T>(GameObject parent, string prefabName)
			where T : UIDialog, new() {
			T ret = new T();
			ret._parent = parent;
			ret._gameObject = ResourceHelper.AddResourceChild(prefabName, parent);
			ret._animation = AnimationType.None;
			ret._backgroundMode = BackgroundMode.Blocked;
			ret._fullScreenEffect = FullScreenEffect.Disabled;
			ret._shadowPrefab = DialogShadowPrefabPath;
			ret._lightDismissLayer = 0;
			ret._position = DefaultPosition.None;
			ret._margin = new Vector4(0, 160, 0, 0);
			ret._resetAnchors = true;
			return ret;
		}
		private void _InvokeInitializeDialog(params object[] param) {
			// Setup initial position for an invisble dialog - NOTE - this messes
			// with panel sorting hordlibly
			if (_host == null || !(this is IHostedDialog)) {
				Vector3 dialogPosition = DialogObject.transform.localPosition;
				// A new top-level dialog is placed 2 below the current smallest z, so it sorts in
				// front of every open dialog. With an empty stack SmallestZOrder is 0, so the
				// first dialog lands at z = -2, the next at -4, and so on. This must happen before
				// InitializeDialog runs so that subclass code sees the final z.
				dialogPosition.z = s_stack.SmallestZOrder - 2;
				DialogObject.transform.localPosition = dialogPosition;
			}

			// Invoke initialization
			var type = this.GetType();
			System.Reflection.MethodInfo[] methods = type.GetMethods(System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
			for (int i = 0; i < methods.Length; i++) {
				// Only the first non-public instance method named _InitializeDialog is invoked. The
				// argument count must match one of its overloads, or Invoke throws.
				if (methods[i].Name == "_InitializeDialog") {
					methods[i].Invoke(this, param);
					break;
				}
			}

			// Recalc sorting
			if (_host == null || !(this is IHostedDialog)) {
				Vector3 position = DialogObject.transform.localPosition;
				var panel = DialogObject.GetComponent<UIPanel>();
				if (panel != null) {
					switch (_backgroundMode) {
					case BackgroundMode.BlockedAndTopLevel:
						// A fixed depth of 5000 lifts this dialog above the z-derived bands, as
						// long as no dialog sits at z = -500 or below (500 * 10 = 5000).
						panel.depth = 5000;
						break;
					default:
						// Panel depth is derived from z, so each dialog owns a band of ten depths.
						// For example, z = -4 gives depth 40, and child panels get 40 to 49.
						// Mathf.Abs truncates a fractional z before the multiply.
						panel.depth = (int)Mathf.Abs(position.z) * DIALOG_DEPTH_PER_LAYER;
						break;
					}
					var panels = DialogObject.GetComponentsInChildren<UIPanel>();
					if (panels != null) {
						foreach (UIPanel p in panels) {
							if (p != panel) {
								// A child panel keeps its own depth as an offset inside the
								// dialog's band, clamped to 0..9. A child at depth 3 under a panel
								// at 40 becomes 43, and a child at depth 25 becomes 49.
								p.depth = panel.depth + Math.Min(p.depth, DIALOG_DEPTH_PER_LAYER - 1);
							}
						}
					}
				}
				// The dialog is added only after its z and depths are set, because Add sorts the
				// stack by z.
				s_stack.Add(this);
				position = _gameObject.transform.localPosition;
				switch (_position) {
				case DefaultPosition.Upper:
					Vector3 upperOffset = _CalculateDefaultPositionOffset(new Vector2(0, AppEnvironment.GetManualScreenSize().y / 6));
					// The upper offset is applied only when it moves the dialog up. It is dropped
					// when the margin clamp would pull the dialog down.
					if (upperOffset.y > 0) {
						DialogObject.transform.localPosition += upperOffset;
					}
					break;
				case DefaultPosition.Center:
					Vector3 centerOffset = _CalculateDefaultPositionOffset(Vector2.zero);
					DialogObject.transform.localPosition += centerOffset;
					break;
				}

				switch (_backgroundMode) {
				case BackgroundMode.Blocked:
				case BackgroundMode.BlockedAndTopLevel:
					if (!string.IsNullOrEmpty(_shadowPrefab)) {
						_shadow = ResourceHelper.AddResourceChild(_shadowPrefab, _gameObject);
					}
					break;
				case BackgroundMode.BlockedAndTapToDismiss:
					if (!string.IsNullOrEmpty(_shadowPrefab)) {
						_shadow = ResourceHelper.AddResourceChild(_shadowPrefab, _gameObject);
						if (_shadow != null) {
							UIEventListener listener = _shadow.GetEventListener();
							// Tapping the shade closes the dialog. Without a shadow prefab this
							// mode has no tap-to-dismiss area.
							listener.onClick = (go) => {
								CloseDialog();
							};
						}
					}
					break;
				}

				if (ScreenEffect != null) {
					// Blur outranks BottomHalf. An active Blur is never replaced by a later
					// dialog, and a Disabled request never turns an active effect off.
					switch (ScreenEffect.Effect) {
					case FullScreenEffect.Disabled:
						ScreenEffect.Effect = _fullScreenEffect;
						break;
					case FullScreenEffect.BottomHalf:
						if (_fullScreenEffect == FullScreenEffect.Blur) {
							ScreenEffect.Effect = _fullScreenEffect;
						}
						break;
					}
				}

				position = _gameObject.transform.localPosition;
				switch (_animation) {
				case AnimationType.SlideLeft:
					// Each slide starts one screen size off in its direction and tweens back to
					// the resting position over 0.2 seconds, keeping z so the sorting is
					// unchanged.
					_gameObject.transform.localPosition = new Vector3((float)Screen.width, position.y, position.z);
					TweenPosition.Begin(_gameObject, 0.2f, position);
					break;
				case AnimationType.SlideRight:
					_gameObject.transform.localPosition = new Vector3((float)-Screen.width, position.y, position.z);
					TweenPosition.Begin(_gameObject, 0.2f, position);
					break;
				case AnimationType.SlideUp:
					_gameObject.transform.localPosition = new Vector3(position.x, (float)-Screen.height, position.z);
					TweenPosition.Begin(_gameObject, 0.2f, position);
					break;
				case AnimationType.SlideDown:
					_gameObject.transform.localPosition = new Vector3(position.x, (float)+Screen.height, position.z);
					TweenPosition.Begin(_gameObject, 0.2f, position);
					break;
				case AnimationType.Expand:
					_gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
					TweenScale.Begin(_gameObject, 0.2f, new Vector3(1, 1, 1)).method = UITweener.Method.EaseInOut;
					break;
				case AnimationType.FadeIn:
					TweenAlpha.Begin(_gameObject, 0.2f, 1).from = 0;
					break;
				}
			}
			// Anchors update every frame while the dialog settles. They are switched back to
			// OnEnable one deferred update later, unless the dialog has been disposed by then.
			WidgetLayoutHelper.SetAnchorUpdateMode(DialogObject, UIRect.AnchorUpdate.OnUpdate);
			s_stack.InvokeOnDialogCreated(this);
			if (_resetAnchors) {
				UpdateManager.BeginInvoke(() => {
					if (!IsDisposed && DialogObject) {
						WidgetLayoutHelper.SetAnchorUpdateMode(DialogObject, UIRect.AnchorUpdate.OnEnable);
					}
				});
			}
		}
		private Vector3 _CalculateDefaultPositionOffset(Vector2 position) {
			// Anchors are reset first so the bounds reflect the layout before any offset is
			// applied.
			WidgetLayoutHelper.ResetAnchors(DialogObject);
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(DialogObject.transform.parent, DialogObject.transform);
			Vector3 diff = new Vector3(position.x - bounds.center.x, position.y - bounds.center.y, 0);
			Vector2 screenSize = AppEnvironment.GetManualScreenSize();
			// The top edge is kept _margin.y below the top of the screen (160 by default). With a
			// screen 1280 high, bounds.max.y is capped at 640 - 160 = 480, and the cap may push
			// the offset negative.
			if (bounds.max.y + diff.y > screenSize.y / 2 - _margin.y) {
				diff.y = screenSize.y / 2 - _margin.y - bounds.max.y;
			}
			return diff;
		}
		/// <summary>
		/// Class derived from us can override this function to
		/// be notified the dialog is about to go away and
		/// allowing clean up
		/// </summary>
		protected virtual void _BeforeCloseDialog() {
		}
		/// <summary>
		/// Class derived from us can finally destroy whatever
		/// they care to destroy
		/// </summary>
		protected virtual void _DestroyDialog() {
		}
		/// <summary>
		/// Class derived from us can override this function to
		/// be notified when of a back button press on a dialog.
		/// Functions may return false to ensure that the dialog
		/// is not closed.
		/// </summary>
		protected virtual bool _OnBackButtonPressed() {
			CloseDialog();
			// Returning true reports the press as handled. Overrides that return false keep the
			// dialog open and let the press fall through.
			return true;
		}

		protected AnimationType _animation;
		protected BackgroundMode _backgroundMode;
		protected FullScreenEffect _fullScreenEffect;
		protected string _shadowPrefab;
		protected DefaultPosition _position;
		protected Vector4 _margin;
		protected bool _resetAnchors;
		protected bool _ignoreLightDismissLayer;
		protected IHostingDialog _host;
		private GameObject _shadow;
		private GameObject _gameObject;
		private GameObject _parent;
		protected int _lightDismissLayer;
	}
}
