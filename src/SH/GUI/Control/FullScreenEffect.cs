/*
 * Switches the screen between a blurred, a bottom-half-hidden and a normal mode through the Effect
 * property. Blur hides the HUD. It then either enables the main camera's BlurOptimized effect,
 * when image effects are supported and not disabled, or shows a lazily loaded blur object sized to
 * cover the camera's orthographic view. Turning blur off reverses this for the camera remembered
 * when blur was turned on.
 */
using UnityEngine;
using Mineria.GUI;

namespace SH.GUI.Control
{
	public class FullScreenEffect:MonoBehaviour {
		
		private Camera _mainCamera;
		public GameObject HUD;
		public GameObject BottomHalf;
		public string BlurTexturePath;
		public bool DisableHardwareBlur;
		private GameObject _blurObject;

		
		private UIDialog.FullScreenEffect _effect;
		
		#region Properties
		public bool HardwareBlurSupported {
			get {
				bool supported = SystemInfo.supportsImageEffects && !DisableHardwareBlur;
				return supported;
			}
		}
		/// <summary>
		/// Loaded on first use and reused after that.
		/// </summary>
		private GameObject _blurBG {
			get {
				if (_blurObject == null) {
					_blurObject = ResourceHelper.LoadInstance(BlurTexturePath);	
				}
				return _blurObject;
			}	
		}
		public UIDialog.FullScreenEffect Effect  {
			get {
				return _effect;
			}
			set {
				// Assigning the current value does nothing.
				if (_effect != value) {
					switch(value) {
						case UIDialog.FullScreenEffect.Blur:
							// Entering blur also dismisses light-dismiss dialogs and persistent
							// notification dialogs.
							UIDialog.ClearLightDismissDialogs();
						UIDialog.CloseDialogOfType(typeof(IPersistentNotificationDialog));
							if (BottomHalf != null) {
							BottomHalf.SetActive(true);
							}
						_TurnOnBlur();
						break;
						case UIDialog.FullScreenEffect.BottomHalf:
							_TurnOffBlur();
							if (BottomHalf != null) {
						BottomHalf.SetActive(false);
							}
						break;
						case UIDialog.FullScreenEffect.Disabled:
							_TurnOffBlur();
							if (BottomHalf != null) {
						BottomHalf.SetActive(true);
							}
						break;
					}
				_effect = value;
				}
			}
		}
		#endregion
		
		#region Methods
		void Start() {
			// Removes any UITexture components from this object when it starts.
			this.gameObject.RemoveComponents<UITexture>();
		}
		void _TurnOnBlur() {
			_mainCamera = Camera.main;
			if (HUD != null) {
				HUD.SetActive(false);
			}
			if (_mainCamera != null) {
				if (HardwareBlurSupported) {
					UnityStandardAssets.ImageEffects.BlurOptimized blur = _mainCamera.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
					if (blur != null) {
						blur.enabled = true;
					}
				}		
				else {
					_blurBG.SetActive(true);
					_blurBG.transform.parent = _mainCamera.transform.parent;
					// Placed one unit further along z than the camera, under the same parent.
					_blurBG.transform.localPosition = _mainCamera.transform.localPosition + new Vector3(0f, 0f, 1f);
					_blurBG.transform.localRotation = Quaternion.identity;
					// Sized to the full orthographic view: height is twice orthographicSize and
					// width is that times the aspect ratio. For example, size 5 at 1920×1080 gives
					// about 17.78 × 10.
					_blurBG.transform.localScale = new Vector3(_mainCamera.orthographicSize * 2 * Screen.width / Screen.height, 
					                                        _mainCamera.orthographicSize * 2, 1f);
				}
			}
		}
		void _TurnOffBlur()
		{
			if (HUD != null) {
				HUD.SetActive(true);
			}	
			if (_mainCamera != null) {
				if (HardwareBlurSupported) {
					UnityStandardAssets.ImageEffects.BlurOptimized blur = _mainCamera.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
					if (blur != null) {
						blur.enabled = false;
					}
				}		
				else {
					_blurBG.SetActive(false);
				}
			}
			// With the camera cleared, a second turn-off only reactivates the HUD.
			_mainCamera = null;
		}
		#endregion
	}
	
}
