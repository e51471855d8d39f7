/*
 * Shows a small common dialog that offers two choices, reusing the two rating buttons of
 * DialogBase. Create builds the dialog under the root view object and then calls
 * InitializeButtons, which sets the message, relabels both buttons and wires their click handlers.
 * Either click closes the dialog first. The find button then opens the guild dialog on the guild
 * page if the current player has a guild, and otherwise opens the player's lord profile on the
 * same page key.
 */
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

public sealed class GuildPromptDialog : DialogBase
{
	public GuildPromptDialog()
	{
	}
	
	private void InitializeButtons()
	{
		base.SetMessage(Localization.Get("ui_recruit_guild"));
		this._ratingButton0.gameObject.SetActive(true);
		this._ratingButton0.GetChild<UILocalize>(Local.Label).key = "ui_find_guild";
		// Changing the key alone does not redraw the label, so OnLocalize is sent to make
		// UILocalize reapply the new key at once.
		this._ratingButton0.GetChild<UILocalize>(Local.Label).SendMessage("OnLocalize");
		this._ratingButton0.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnFindGuildClick);
		this._ratingButton1.gameObject.SetActive(true);
		this._ratingButton1.GetChild<UILocalize>(Local.Label).key = "ui_create_my_guild";
		this._ratingButton1.GetChild<UILocalize>(Local.Label).SendMessage("OnLocalize");
		this._ratingButton1.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnCreateGuildClick);
	}
	
	public static GuildPromptDialog Create()
	{
		GuildPromptDialog dialog = UIDialog.CreateDialog<GuildPromptDialog>(GameViewHelper.GetRootObject(), "ui_common_dialog_size_s");
		// Buttons are set up only after CreateDialog returns the instance, so callers of Create
		// always get a dialog whose buttons are already labelled and wired.
		dialog.InitializeButtons();
		return dialog;
	}
	
	private void OnFindGuildClick(GameObject a)
	{
		CloseDialog();
		if (Player.Current.CurrentGuild != null)
		{
			GuildDialog.Show(Player.Current.CurrentGuild).SelectPage(Local.GuildPage);
		}
		else
		{
			LordProfileDialog.ShowForPlayer(Player.Current).SelectAction(Local.GuildPage);
		}
	}
	
	private void OnCreateGuildClick(GameObject a)
	{
		CloseDialog();
	}
}
