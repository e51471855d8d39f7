/*
 * Map cell button that submits the selected cell to a guild war. It is offered only for a cell of
 * type 8 on a continent under guild war that the player's guild has as a conquer target, and it is
 * grayed when the player lacks the needed guild permission. Activating asks for confirmation
 * showing a cost from game settings. On dismissal the nested context checks gold, sends the cell
 * behind a blocking dialog and closes the map dialog on success.
 */
using Mineria;
using SH;
using SH.GUI.Dialog;
using System;
using UnityEngine;

public sealed partial class GuildWarActionButton : MapCellControl
{
	public GuildWarActionButton(GameObject A_0, MapActionDialog A_1)
		: base("/System/GUI/Map/BtnSubmitToGuildWar", A_0, A_1)
	{
	}

	protected override bool _CanActivate()
	{
		bool flag = GetSelectedCell() != null && GetSelectedCell().Type == 8 && GetSelectedCell().Continent.IsUnderGuildWar && Player.Current.CurrentGuild != null && Player.Current.CurrentGuild.HasConquerTarget(GetSelectedCell().MapCellID) == 1;
		if (flag)
		{
			// Permission only sets the gray look; the button stays available and _OnActivate shows
			// a notice instead.
			UIObject.Grayscale(!Player.Current.HasGuildPermission(8192));
		}
		return flag;
	}

	protected override void _OnActivate()
	{
		if (Player.Current.HasGuildPermission(8192))
		{
			GuildWarCallbackContext context = new GuildWarCallbackContext();
			context.Owner = this;
			// GuildId here holds the BaseReward value, shown in the dialog and later compared with
			// available gold.
			context.GuildId = GameSettings2.Current.BaseReward;
			MessageDialog uIDialog = MessageDialog.CreateMessageWithLabel(Localization.Get("NoticeTitle"), Localization.Get("GuildWarSubmitConfirmation"), "/System/GUI/Common/IconGuild", context.GuildId);
			uIDialog.AddDismissListener(context.OnConfirmed);
		}
		else
		{
			MessageDialog2.ShowNotice(Localization.Get("NoGuildWarPermission"));
		}
	}

	private sealed partial class GuildWarCallbackContext
	{
		internal long GuildId;

		internal GuildWarActionButton Owner;

		/// <summary>
		/// As GuildMarkDialog marks a complex: when the gold covers the cost shown, sends the selected
		/// cell (continent id, X, Y, as the other guild war cell actions do) behind a blocking dialog.
		/// </summary>
		internal void OnConfirmed()
		{
			if (Player.Current.MainCity.GoldAvailable >= GuildId)
			{
				NestedDialogContext context = new NestedDialogContext();
				context.Parent = this;
				// The blocking dialog opens before the request and is closed in OnResponse
				// whatever the result.
				context.Dialog = BlockingDialog.CreateBlockingDialog();
				SH.Model.MapCell cell = Owner.GetSelectedCell();
				// Continent id, X and Y travel in the PlayerName, Season and Count fields.
				new HarvestRequest().WithRequest(new LordInfoRequest { PlayerName = cell.Continent.Id, Season = cell.X, Count = cell.Y })
					.SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(context.OnResponse));
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
			}
		}

		private sealed class NestedDialogContext
		{
			internal BlockingDialog Dialog;

			internal GuildWarCallbackContext Parent;

			/// <summary>
			/// A success also closes the map action dialog.
			/// </summary>
			internal void OnResponse(MapCellResponse2 response, ManagedSocket socket)
			{
				Dialog.CloseDialog();
				if (Mineria.Network.BaseResponse.SUCCESS(response))
				{
					Parent.Owner.dialog.CloseDialog();
				}
			}
		}
	}
}
