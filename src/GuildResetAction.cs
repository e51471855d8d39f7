/*
 * Provides the map action button for the guild complex reset. The button is offered only when the
 * cell, guild-war and permission conditions hold. During the reset cooldown it is greyed out while
 * a per-second update shows the remaining time. Two confirmations are required before the reset
 * request for the selected cell is sent.
 */
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Dialog;
using UnityEngine;

public sealed class GuildResetAction : MapCellControl, IUpdatable
{
	public GuildResetAction(GameObject parent, MapActionDialog dialog) : base("button_guild_complex_reset", parent, dialog) {
	}

	protected override bool _CanActivate()
	{
		bool available = GetSelectedCell().Type == 8 && !GetSelectedCell().IsTempleContested && GetSelectedCell().IsOwnedByGuildMember(Player.Current)
			&& GetSelectedCell().Continent.IsUnderGuildWar && Player.Current.GuildInfo != null && Player.Current.HasGuildPermission(4096);
		if (available) {
			// While the cooldown runs, the button is grey and a per-second callback starts;
			// calling OnUpdate at once fills the label without waiting a second.
			UIObject.Grayscale(!Player.Current.CurrentGuild.IsComplexResetReady);
			if (!Player.Current.CurrentGuild.IsComplexResetReady) {
				UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
				OnUpdate();
			}
		}
		return available;
	}

	protected override void _OnActivate()
	{
		// The checks are repeated so each failed condition maps to its own error code: cell
		// conditions first, then guild permission, then cooldown.
		if (GetSelectedCell().Type == 8 && !GetSelectedCell().IsTempleContested && GetSelectedCell().IsOwnedByGuildMember(Player.Current) && GetSelectedCell().Continent.IsUnderGuildWar) {
			if (Player.Current.HasGuildPermission(4096)) {
				if (Player.Current.CurrentGuild.IsComplexResetReady) {
					ConfirmDialog2.CreateConfirmDialog(Localization.Get("guild_complex_reset_title"), Localization.Get("guild_complex_reset_confirm"))
						.AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnResetConfirmed));
				} else {
					MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_COMPLEX_RESET_COOLDOWN);
				}
			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
			}
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_PERMISSION);
		}
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		base._DisposeInternal();
	}

	public void OnUpdate()
	{
		// Once the cooldown ends, the guild is gone or the control is disposed, updates stop and
		// the label is hidden; running _CanActivate again then removes the grey state.
		if (!IsDisposed && Player.Current.CurrentGuild != null && !Player.Current.CurrentGuild.IsComplexResetReady) {
			UIObject.GetChild("label_cooldown").SetActive(true);
			UIObject.GetChild<UILabel>("label_cooldown").text = TextHelper.FormatSeconds(Player.Current.CurrentGuild.RemainingComplexResetCooldown);
		} else {
			UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			UIObject.GetChild("label_cooldown").SetActive(false);
			UIObject.GetChild<UILabel>("label_cooldown").text = string.Empty;
			if (!IsDisposed) {
				_CanActivate();
			}
		}
	}

	private void OnResetConfirmed(int choice)
	{
		// Choice 0 moves on to a second confirmation; any other choice ends the flow.
		if (choice == 0) {
			ConfirmDialog2.CreateConfirmDialog(Localization.Get("guild_complex_reset_title"), Localization.Get("guild_complex_reset_confirm_again"))
				.AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnResetConfirmedAgain));
		}
	}

	private void OnResetConfirmedAgain(int choice)
	{
		if (choice == 0) {
			// The selected cell's continent id, X and Y are sent in the fields named PlayerName,
			// Season and Count.
			ServerRequest<LordInfoRequest, MapCellResponse2> request = new GiftListRequest().WithRequest(new LordInfoRequest() {
				PlayerName = GetSelectedCell().Continent.Id,
				Season = GetSelectedCell().X,
				Count = GetSelectedCell().Y
			});
			ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback onCompleted = (response, socket) => {
				if (BaseResponse.SUCCESS(response)) {
					MessageDialog2.ShowMessage(Localization.Get("guild_complex_reset_done"));
				}
			};
			// The completion callback is attached through the deferred handler chain; success is
			// checked inside it.
			request.SetDeferredHandler(request.GetDeferredHandler() + onCompleted);
		}
	}
}
