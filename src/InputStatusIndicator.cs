/*
 * Drives a status sprite that is a child of a UIInput. SetState stores the state, and
 * UpdateForEditorLook shows, swaps or hides the sprite and turns its AutoRotate on or off. Giving
 * the input focus resets the state to Disabled. Losing focus invokes the registered listeners with
 * this indicator, and NotifyListeners invokes them on demand. LabelMode is read only in the Error
 * state and ColorMode only in the Correct state, so set them before the SetState call that should
 * use them.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed partial class InputStatusIndicator : DisposableObject
{
	/// <summary>
	/// Listeners receive the indicator that raised the event.
	/// </summary>
	public delegate void StateListener (InputStatusIndicator where);

	/// <summary>
	/// Four looks: hidden, error mark, check mark and spinner.
	/// </summary>
	public enum IndicatorState
	{
		Disabled,
		Error,
		Correct,
		Verifying,
	}
	public enum LabelDisplayMode
	{
		Default,
		Highlight,
		Advanced
	}
	public enum ColorDisplayMode
	{
		Default,
		Highlight,
		Inactive
	}

	private UISprite statusIcon;
	public LabelDisplayMode LabelMode;
	public ColorDisplayMode ColorMode;
	private IndicatorState state;
	private UIInput nameInputBox;

	private Mineria.Data.DisposableEvent editEvents = new Mineria.Data.DisposableEvent ();
	public InputStatusIndicator (UIInput input)
	{
		this.nameInputBox = input;
		this.statusIcon = nameInputBox.GetChild<UISprite> ("Sprite");

		// Assigning onSelect replaces any select handler already on the input.
		nameInputBox.GetEventListener ().onSelect = new UIEventListener.BoolDelegate (OnSelect);

		// The Disabled state reads neither mode, so setting the modes afterwards makes no
		// difference here.
		SetState (IndicatorState.Disabled);
		LabelMode = LabelDisplayMode.Default;
		ColorMode = ColorDisplayMode.Default;
	}

	public void AddListener (StateListener handler)
	{
		editEvents.Register (handler);
	}

	public void RemoveListener (StateListener handler)
	{
		editEvents.Unregister (handler);
	}

	public IndicatorState GetState ()
	{
		return this.state;
	}

	public void SetState (IndicatorState newvalue)
	{
		this.state = newvalue;
		UpdateForEditorLook ();
	}

	public UIInput GetInput ()
	{
		return this.nameInputBox;
	}

	public void NotifyListeners ()
	{
		editEvents.Invoke (this);
	}

	protected override void _DisposeInternal()
	{
		editEvents.Dispose ();
	}

	void OnSelect (UnityEngine.GameObject go, bool state)
	{
		// A true value means the input has just gained focus.
		if (state) {
			SetState (IndicatorState.Disabled);
		} else {
			editEvents.Invoke (this);
		}
	}

	void UpdateForEditorLook ()
	{
		if (!IsDisposed) {
			switch (state) {
			case IndicatorState.Disabled:
				this.statusIcon.gameObject.SetActive(false);
				break;
			case IndicatorState.Error:
				this.statusIcon.gameObject.SetActive(true);
				this.statusIcon.spriteName = "ErrorMark";
				// Resets any tilt left behind by the rotating Verifying spinner.
				this.statusIcon.transform.localRotation = Quaternion.identity;
				this.statusIcon.GetComponent<Mineria.GUI.AutoRotate>().enabled = false;
				switch (LabelMode) {
				case LabelDisplayMode.Highlight:
					// Encoding must be on for the colour markup below to be parsed instead of
					// shown as text.
					this.nameInputBox.label.supportEncoding = true;
					// Example: the value "abc" becomes "[FF0000]abc[-]".
					this.nameInputBox.label.text = "[" + ColorUtility.ToHtmlStringRGB (Color.red) + "]" + nameInputBox.value + "[-]";
					break;
				default:
					break;
				}
				break;
			case IndicatorState.Correct:
				this.statusIcon.gameObject.SetActive(true);
				this.statusIcon.spriteName = "symbol_confirm";
				this.statusIcon.transform.localRotation = Quaternion.identity;
				this.statusIcon.GetComponent<Mineria.GUI.AutoRotate>().enabled = false;
				switch (ColorMode) {
				case ColorDisplayMode.Highlight:
					this.nameInputBox.label.color = Color.red;
					break;
				default:
					break;
				}
				break;
			case IndicatorState.Verifying:
				this.statusIcon.gameObject.SetActive(true);
				this.statusIcon.spriteName = "symbol_refresh";
				// Rotation is not reset here, so the spinner starts from whatever angle the sprite
				// already has.
				this.statusIcon.GetComponent<Mineria.GUI.AutoRotate>().enabled = true;
				break;

			default:
				break;
			}
		}
	}
}
