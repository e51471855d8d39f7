using UnityEngine;

/// <summary>
/// The chat's name for the popup of a chat message (GuildInviteDialog).
/// </summary>
public static class kp
{
	public static GuildInviteDialog dnv(Rect anchorRect, ChatMessage message, ChatDialog chatDialog)
	{
		return GuildInviteDialog.Create(anchorRect, message, chatDialog);
	}
}
