/*
 * Settings panel built from the "Prefs_Settings" prefab that shows the current language and
 * battery choices and a guild notification switch. The constructor fills both labels once and
 * wires the guild row through ToggleCapture. A tap on the row flips the notification flag, redraws
 * the switch knob from the flag's new value, and builds an account request body that carries the
 * player's notification setting.
 */
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

//=======================================================================================
public sealed class SettingsPanel : UIControl
{
	//===================================================================================
	/// <summary>
	/// Shows the language and battery choices and the guild notification switch, which is on
	/// while flag 32 is cleared.
	/// </summary>
	public SettingsPanel(GameObject parent) : base("Prefs_Settings", parent)
	{
		_UpdateLanguageLabel();
		_UpdateBatteryLabel();
		ToggleCapture capture = new ToggleCapture();
		capture.owner = this;
		// The row and its toggle are captured, so the click handler knows which knob to redraw.
		capture.row = MineriaExtensions.GetChild(UIObject, "Row_Guild");
		capture.toggle = MineriaExtensions.GetChild(capture.row, "Toggle");
		// Inverted display: the switch is on while the flag is cleared.
		_SetToggleState(capture.toggle, !Player.Current.HasNotificationFlag(32));
		capture.row.GetEventListener().onClick = capture.OnRowClicked;
	}
	//===================================================================================
	private void _UpdateLanguageLabel()
	{
		string text = Localization.Get(StringTable.Get(-474649904));
		if (GameSettings2.Current != null && GameSettings2.Current.ServerLabels != null)
		{
			// There is no break, so when several entries match, the last one wins; if none match,
			// or no settings are loaded, the localized default text stays. Each entry is matched
			// on element 0, and element 1 is the label key.
			for (int i = 0; i < GameSettings2.Current.ServerLabels.Length; i++)
			{
				if (GameSettings.TranslationLanguage == GameSettings2.Current.ServerLabels[i][0])
				{
					text = Localization.Get(GameSettings2.Current.ServerLabels[i][1]);
				}
			}
		}
		MineriaExtensions.GetChild<UILabel>(UIObject, new object[] { StringTable.Get(-474649858), StringTable.Get(-474639961) }).text = text;
	}
	//===================================================================================
	private void _UpdateBatteryLabel()
	{
		// Battery option values other than 0, 1 and 2 leave the label as the prefab has it.
		switch (GameSettings.BatteryOption)
		{
			case 0:
				MineriaExtensions.GetChild<UILabel>(UIObject, new object[] { StringTable.Get(-474649878), StringTable.Get(-474639961) }).text = Localization.Get(StringTable.Get(-474650174));
				break;
			case 1:
				MineriaExtensions.GetChild<UILabel>(UIObject, new object[] { StringTable.Get(-474649878), StringTable.Get(-474639961) }).text = Localization.Get(StringTable.Get(-474650199));
				break;
			case 2:
				MineriaExtensions.GetChild<UILabel>(UIObject, new object[] { StringTable.Get(-474649878), StringTable.Get(-474639961) }).text = Localization.Get(StringTable.Get(-474650188));
				break;
		}
	}
	//===================================================================================
	private void _ToggleNotification(GameObject aToggle, int aFlag, bool aInverted)
	{
		// Flips the flag from its current value, so each tap toggles it.
		Player.Current.SetNotificationFlag(aFlag, !Player.Current.HasNotificationFlag(aFlag));
		// With aInverted, the knob is on while the flag is cleared, matching how the constructor
		// drew it.
		if (aInverted)
		{
			_SetToggleState(aToggle, !Player.Current.HasNotificationFlag(aFlag));
		}
		else
		{
			_SetToggleState(aToggle, Player.Current.HasNotificationFlag(aFlag));
		}
		GuildRankRequest request = new GuildRankRequest();
		AccountRequestBody body = new AccountRequestBody();
		// The body carries the player's whole notification setting, not just the flag that
		// changed.
		body.SetNotificationSetting(Player.Current.NotificationSetting);
		request.WithRequest(body);
	}
	//===================================================================================
	private void _SetToggleState(GameObject aToggle, bool aOn)
	{
		UISprite knob = MineriaExtensions.GetChild<UISprite>(aToggle, StringTable.Get(-474647000));
		knob.spriteName = aOn ? StringTable.Get(-474647002) : StringTable.Get(-474646991);
		// The knob slides to x = 40 when on and x = -40 when off, keeping its y and z.
		knob.transform.localPosition = new Vector3(aOn ? 40 : -40, knob.transform.localPosition.y, knob.transform.localPosition.z);
	}
	//===================================================================================
	private sealed class ToggleCapture
	{
		internal GameObject row;
		internal GameObject toggle;
		internal SettingsPanel owner;

		internal void OnRowClicked(GameObject go)
		{
			// Always flag 32 with inverted display, the same pairing the constructor uses for the
			// initial state.
			owner._ToggleNotification(toggle, 32, true);
		}
	}
	//===================================================================================
}
//=======================================================================================
