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

	/// <summary>
	/// Shown only for a selected cell of type 8 on a continent under guild war, when the player's
	/// guild reports 1 for that cell.
	/// </summary>
	protected override bool _CanActivate()
	{
		bool flag = GetSelectedCell() != null && GetSelectedCell().Type == 8 && GetSelectedCell().Continent.IsUnderGuildWar && Player.Current.CurrentGuild != null && Player.Current.CurrentGuild.nwl(GetSelectedCell().MapCellID) == 1;
		if (flag)
		{
			// Without guild permission 8192 the button stays visible but greyed.
			UIObject.Grayscale(!Player.Current.HasGuildPermission(8192));
		}
		return flag;
	}

	protected override void _OnActivate()
	{
		// The same permission is checked again on press, because a greyed button can still be
		// tapped.
		if (Player.Current.HasGuildPermission(8192))
		{
			GuildWarCallbackContext context = new GuildWarCallbackContext();
			context.Owner = this;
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

		private sealed class NestedDialogContext
		{
			internal BlockingDialog Dialog;

			internal GuildWarCallbackContext Parent;
		}
	}
}
