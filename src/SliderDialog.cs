/*
 * Popup slider placed above or below a screen rect that shows how many troops of one type, UIDID,
 * are in a list, out of maxValue. Moving the slider notifies the registered listeners with the
 * difference between the slider's target and the current count. Changes to the troop list move the
 * slider back into sync. The isUpdating flag stops either direction from echoing into the other.
 * _DestroyDialog undoes the list subscription made in _InitializeDialog.
 */
using System.ComponentModel;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;

using SH.Model;

public sealed class SliderDialog : Mineria.GUI.UIDialog {

	/// <summary>
	/// Listeners receive a delta, not an absolute count.
	/// </summary>
	public delegate void ValueChangedHandler(long value);

	public enum SliderPosition {
		SLIDER_TOP = 0,
		SLIDER_BOTTOM = 1,
	}

	DisposableEvent _disposableEvent = new DisposableEvent();
	/// <summary>
	/// Passed to Troop.GetTroopCountByType as the type to count; GetRequiredCount returns it.
	/// </summary>
	int UIDID;
	long maxValue;
	ObservableList<Troop> troops;

	UISlider slider;
	UILabel sliderValue;
	UISprite sliderDown;

	bool isUpdating = false;

	public SliderDialog() { }

	#region public methods

	public void AddValueListener(ValueChangedHandler listener) {
		_disposableEvent.Register(listener);
	}
	public void RemoveValueListener(ValueChangedHandler listener) {
		_disposableEvent.Unregister(listener);
	}

	public int GetRequiredCount() {
		return UIDID;
	}


	#endregion

	protected void _InitializeDialog(Rect basePosition, SliderPosition position, int UIDID, long maxValue, ObservableList<Troop> troops) {
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		this.troops = troops;
		this.UIDID = UIDID;
		this.maxValue = maxValue;

		// _DestroyDialog removes this handler; without that, the list would keep calling into a
		// destroyed dialog.
		this.troops.PropertyChanged += OnTroopsPropertyChanged;

		slider = DialogObject.GetChild<UISlider>(StringTable.igx(-474631528));
		slider.onChange.Add(new EventDelegate(OnSliderValueChange));
		sliderValue = slider.GetChild<UILabel>(StringTable.igx(-474624785));
		sliderDown = slider.GetChild<UISprite>(StringTable.igx(-474655619));
		// The slider's onChange is already registered here, but isUpdating keeps this initial
		// write from notifying listeners.
		_UpdateSliderValue();

		Vector2 uiScrennSize = AppEnvironment.GetManualScreenSize();

		// Converts the rect to centre-origin coordinates. For example, on a 1280x720 screen, x =
		// 640 becomes 0.
		basePosition.x = basePosition.x - uiScrennSize.x / 2f;
		basePosition.y = basePosition.y - uiScrennSize.y / 2f;

		UISprite bg = slider.gameObject.GetComponent<UISprite>();

		Vector2 sliderPosition = basePosition.center;
		Vector2 sliderDownPosition = basePosition.center;

		switch (position) {
		case SliderPosition.SLIDER_BOTTOM:
			// Below the rect, the slider sits half its height plus the arrow's height lower, and
			// the arrow is flipped vertically.
			sliderPosition.y = basePosition.yMin - bg.height / 2 - sliderDown.height;
			sliderDownPosition.y = 74f;
			sliderDown.flip = UIBasicSprite.Flip.Vertically;
			break;

		case SliderPosition.SLIDER_TOP:
			sliderPosition.y = basePosition.yMax + bg.height / 2 + sliderDown.height;
			sliderDownPosition.y = -56f;
			sliderDown.flip = UIBasicSprite.Flip.Nothing;
			break;
		}

		// Clamps the slider horizontally on screen. For example, on a 1280-wide screen with a
		// 400-wide background, x = -500 becomes -640 + 200 = -440.
		if (sliderPosition.x - bg.width / 2 < uiScrennSize.x / -2f) {
			sliderPosition.x = uiScrennSize.x / -2f + bg.width / 2;
		}

		if (sliderPosition.x + bg.width / 2 > uiScrennSize.x / 2f) {
			sliderPosition.x = uiScrennSize.x / 2f - bg.width / 2;
		}

		// The arrow's x is relative to the slider, so after clamping it still points at the rect's
		// centre.
		sliderDownPosition.x = basePosition.center.x - sliderPosition.x;

		bg.transform.localPosition = sliderPosition;
		sliderDown.transform.localPosition = sliderDownPosition;
	}

	protected override void _DestroyDialog() {
		_disposableEvent.Dispose();

		this.troops.PropertyChanged -= OnTroopsPropertyChanged;
		slider.onChange.Clear();
		base._DestroyDialog();
	}

	#region private and protected methods

	void _OnSliderValueChange() {
		isUpdating = true;

		long currentValue = Troop.GetTroopCountByType(troops, UIDID);
		// The fraction is scaled by maxValue and truncated. With max 250, slider 0.5 and current
		// count 100, listeners receive 125 - 100 = 25.
		long sliderValue = (long)(maxValue * slider.value);

		_disposableEvent.Invoke(sliderValue - currentValue);

		// The label shows the slider's target, not the actual count.
		this.sliderValue.text = string.Format(StringTable.igx(-474676313), sliderValue, maxValue);

		isUpdating = false;
	}

	void _UpdateSliderValue() {
		isUpdating = true;

		long count = Troop.GetTroopCountByType(troops, UIDID);

		// A maxValue of 0 shows the slider full and avoids dividing by zero. A count of 30 out of
		// 120 gives 0.25.
		slider.value = maxValue > 0L ? (float)count / (float)maxValue : 1.0f;
		this.sliderValue.text = string.Format(StringTable.igx(-474676313), count, maxValue);

		isUpdating = false;
	}

	#endregion

	#region event handeling

	void OnTroopsPropertyChanged(object sender, PropertyChangedEventArgs e) {
		// Ignored while this dialog is writing the slider itself.
		if (!isUpdating) {
			_UpdateSliderValue();
		}
	}

	void OnSliderValueChange() {
		// Skipped while _UpdateSliderValue is setting the slider value.
		if (!isUpdating) {
			_OnSliderValueChange();
		}
	}
	#endregion

	public static SliderDialog Show(Rect basePosition, SliderPosition position, int UIDID, long maxValue, ObservableList<Troop> troops) {
		// CreateDialog receives the same arguments that _InitializeDialog takes.
		return CreateDialog<SliderDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474676144), basePosition, position, UIDID, maxValue, troops);
	}
}
