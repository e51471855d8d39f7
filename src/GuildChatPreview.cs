/*
 * Keeps a button showing the newest guild chat line and hides it while a map action or building
 * dialog is open. The constructor hooks the button's click, dialog creation, guild chat changes
 * and the player's property changes, and _DisposeInternal removes those subscriptions. Label text
 * is rebuilt from the player's guild state and the first chat entry whenever the chat list or the
 * HomeGuild property changes.
 */
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH;
using SH.GUI.Dialog;
using System;
using UnityEngine;

public sealed class GuildChatPreview : DisposableObject
{
	private GameObject previewButton;

	private bool visible;

	public GuildChatPreview(GameObject button)
	{
		previewButton = button;
		MineriaExtensions.GetEventListener(previewButton).onClick = OnClick;
		UIDialog.RegisterDialogCreatedCallback(OnDialogCreated);
		ChatMessage.GuildChat.PropertyChanged += OnGuildChatChanged;
		Player.Current.PropertyChanged += OnPlayerPropertyChanged;
		// visible starts false, so this call goes through and schedules the first show.
		SetVisible(true);
		UpdateLabel();
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void SetVisible(bool A_0)
	{
		// Repeated calls with the same value do nothing, so no extra delayed show is queued.
		if (visible != A_0)
		{
			visible = A_0;
			if (visible)
			{
				// Showing waits 0.2 seconds, while hiding is immediate.
				UpdateManager.BeginInvoke(ShowButton, 0.2f);
			}
			else
			{
				previewButton.SetActive(false);
			}
		}
	}

	private void OnDialogCreated(UIDialog A_0)
	{
		if (A_0 is MapActionDialog || A_0 is BuildingDialog)
		{
			SetVisible(false);
			// The button comes back when that dialog closes.
			A_0.OnDialogClosed += OnBlockingDialogClosed;
		}
	}

	private void OnGuildChatChanged(object A_0, System.ComponentModel.PropertyChangedEventArgs A_1)
	{
		UpdateLabel();
	}

	private void OnPlayerPropertyChanged(object A_0, System.ComponentModel.PropertyChangedEventArgs A_1)
	{
		PropertyNameCollection a_ = new PropertyNameCollection(A_1);
		if (a_.Contains(new object[]
		{
			"HomeGuild"
		}))
		{
			UpdateLabel();
		}
	}

	private void UpdateLabel()
	{
		// Three cases: no guild shows the disabled text, a guild with an empty chat shows the
		// empty text, otherwise the first entry's sender and message.
		if (Player.Current.GuildInfo != null)
		{
			if (ChatMessage.GuildChat.Count > 0)
			{
				MineriaExtensions.GetChild<UILabel>(previewButton, new object[]
				{
					"Label"
				}).text = string.Format(Localization.Get("GuildChatFormat"), ChatMessage.GuildChat[0].Sender.NameWithShortCode, ChatMessage.GuildChat[0].Message);
				UISprite child = MineriaExtensions.GetChild<UISprite>(previewButton, new object[]
				{
					"MueseumBg/SheParing"
				});
				// Kinds 1 and 2 show the icon sprite; any other kind hides it.
				switch (ChatMessage.GuildChat[0].Kind)
				{
				case 1:
				case 2:
				{
					child.spriteName = "/System/GUI/MuSeumEvent/ingame_event_font_summit_shepairing_icon";
					child.gameObject.SetActive(true);
					break;
				}
				default:
				{
					child.gameObject.SetActive(false);
					break;
				}
				}
			}
			else
			{
				MineriaExtensions.GetChild<UILabel>(previewButton, new object[]
				{
					"Label"
				}).text = string.Format(Localization.Get("PrettyText"), Localization.Get("Guild"), Localization.Get("GuildChatEmpty"));
			}
		}
		else
		{
			MineriaExtensions.GetChild<UILabel>(previewButton, new object[]
			{
				"Label"
			}).text = string.Format(Localization.Get("PrettyText"), Localization.Get("Guild"), Localization.Get("GuildChatDisablesText"));
		}
	}

	private void OnClick(GameObject A_0)
	{
		ChatDialog.ShowRedDialog();
	}

	protected override void _DisposeInternal()
	{
		UIDialog.UnregisterDialogCreatedCallback(OnDialogCreated);
		ChatMessage.GuildChat.PropertyChanged -= OnGuildChatChanged;
		Player.Current.PropertyChanged -= OnPlayerPropertyChanged;
	}

	private void ShowButton()
	{
		// The delayed call may run after a hide or a dispose, so it checks both again.
		if (visible && !_isDisposed)
		{
			previewButton.SetActive(true);
		}
	}

	private void OnBlockingDialogClosed(UIDialog A_0)
	{
		SetVisible(true);
	}
}
