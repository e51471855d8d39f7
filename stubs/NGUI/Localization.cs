// Stand-in for the UI toolkit's Localization: no dictionary is loaded, so a key stands for its text.
public static class Localization
{
	public static string Get(string key)
	{
		return key;
	}

	public static string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}

	/// <summary>
	/// The project's own key names, read as members of Localization; each holds its own name.
	/// </summary>
	public const string Common_ArmyTile = "Common_ArmyTile";
	public const string Common_CalendarTime = "Common_CalendarTime";
	public const string Common_EnterTalismanBroadcastNotification = "Common_EnterTalismanBroadcastNotification";
	public const string Common_ExitTalismanBroadcastNotification = "Common_ExitTalismanBroadcastNotification";
	public const string Common_FriendGiftSentMsg = "Common_FriendGiftSentMsg";
	public const string Common_GemGiftCaption = "Common_GemGiftCaption";
	public const string Common_GemGiftMsg = "Common_GemGiftMsg";
	public const string Common_GuildDemoteAcceptedMsg = "Common_GuildDemoteAcceptedMsg";
	public const string Common_GuildInvitationAcceptedMsg = "Common_GuildInvitationAcceptedMsg";
	public const string Common_GuildJoinAcceptedMsg = "Common_GuildJoinAcceptedMsg";
	public const string Common_GuildPromoteAcceptedMsg = "Common_GuildPromoteAcceptedMsg";
	public const string Common_JoinRequestSentMsg = "Common_JoinRequestSentMsg";
	public const string Common_Login = "Common_Login";
	public const string Common_LowLevelShieldActivatedNotification = "Common_LowLevelShieldActivatedNotification";
	public const string Common_NonPvPShieldActivatedNotification = "Common_NonPvPShieldActivatedNotification";
	public const string Common_ReferralRewardSentMsg = "Common_ReferralRewardSentMsg";
	public const string Common_ReinforcementShieldActivatedNotification = "Common_ReinforcementShieldActivatedNotification";
	public const string Common_ShieldActivatedNotification = "Common_ShieldActivatedNotification";
	public const string Common_TalismanEntered = "Common_TalismanEntered";
	public const string Common_TalismanExited = "Common_TalismanExited";
	public const string Common_UserIsResearchingMsg = "Common_UserIsResearchingMsg";
	public const string Common_UserIsUpgradingMsg = "Common_UserIsUpgradingMsg";
	public const string Erp_ErrorMsg1 = "Erp_ErrorMsg1";
	public const string Erp_ErrorMsg2 = "Erp_ErrorMsg2";
	public const string Erp_ErrorMsg3 = "Erp_ErrorMsg3";
	public const string Erp_InvalidConfigKeyErrorMsg = "Erp_InvalidConfigKeyErrorMsg";
}
