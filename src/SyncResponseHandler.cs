/*
 * Applies server sync replies to the current player's state, shows related notices, and answers
 * the reply's token with an encrypted signature. Both static handlers do nothing when the response
 * is null or carries an error. Each non-null section of the response is applied on its own, so one
 * reply may update many parts of the player at once. The Flags value is read twice: once to pick
 * the shield notice text for a Cell section, and once to pick one extra state change or message.
 */
using System;
using System.Text;

/// <summary>
/// Request type 702 whose reply carries pushed state changes. Errors are not shown to the user, and
/// the response is applied from the deferred handler while the immediate handler only echoes a signed
/// token.
/// </summary>
public sealed class SyncResponseHandler : ServerRequest<SettingsRequest, ServerSyncResponse>
{
    public SyncResponseHandler() :
        base(702, Localization.Common_Login)
    {
        // Silences error popups, because the deferred handler applies state rather than reporting
        // anything.
        SetShowErrors(false);
        // _ApplyResponse is wired as the deferred handler. Moving it to the immediate handler changes
        // when state is applied.
        SetDeferredHandler(_ApplyResponse);
        SetImmediateHandler(_SendSignature);
    }

    /// <summary>
    /// Sections are applied in a fixed order and none is exclusive; a response with an error is
    /// ignored entirely.
    /// </summary>
    static void _ApplyResponse(ServerSyncResponse response, ManagedSocket request)
    {
        if (response != null && response.Error == null)
        {
            if (response.Battles != null) Player.Current.Medals = response.Battles;
            if (response.Shop != null)
            {
                // Kind 2 also sends a plunder-seed request before the item is added to the report.
                if (response.Shop.Kind == 2) (new OrderPlunderSeed()).WithRequest(new Mineria.Network.BaseRequest());
                Player.Current.Report.Add(response.Shop);
            }
            if (response.Alliance != null) Player.Current.Mail.AddMail(response.Alliance);
            if (response.Schedule != null) Player.Current.Buffs = response.Schedule;
            if (response.Events != null) Player.Current.BuffStartTime = response.Events;
            if (response.Deadlines != null) Player.Current.BuffCooldown = response.Deadlines;
            if (response.Cell != null)
            {
                // The notice names the cell with its region by default; for type 0 cells this is
                // replaced by the army's name when GetArmy finds one.
                var regionName = response.Cell.NameWithRegion;
                if (response.Cell.Type == 0)
                {
                    var army = Player.Current.Report.GetArmy(response.Cell.Continent.Id, response.Cell.X, response.Cell.Y, true);
                    if (army != null) regionName = string.Format(Localization.Get(Localization.Common_ArmyTile), army.Name);
                }
                // Flags picks the notice: -2 uses a notice dialog, while -1, -3 and any other
                // value use message dialogs. The default case passes the region before the title.
                // Each opens the profile page as its callback.
                switch (response.Flags)
                {
                    case -2:
                        MessageDialog2.ShowNoticeWithCallback(string.Format(Localization.Get(Localization.Common_NonPvPShieldActivatedNotification), response.Title, regionName), MessageDialog2.OpenProfilePage);
                        break;
                    case -1:
                        MessageDialog2.ShowMessageWithCallback(string.Format(Localization.Get(Localization.Common_LowLevelShieldActivatedNotification), response.Title, regionName), MessageDialog2.OpenProfilePage);
                        break;
                    case -3:
                        MessageDialog2.ShowMessageWithCallback(string.Format(Localization.Get(Localization.Common_ReinforcementShieldActivatedNotification), response.Title, regionName), MessageDialog2.OpenProfilePage);
                        break;
                    default:
                        MessageDialog2.ShowMessageWithCallback(string.Format(Localization.Get(Localization.Common_ShieldActivatedNotification), regionName, response.Title), MessageDialog2.OpenProfilePage);
                        break;
                }
            }
            if (response.Inventory != null)
            {
                // Both troop arrays are replaced together from the same inventory section.
                Player.Current.MainCity.TroopsArray = response.Inventory.TroopsArray;
                Player.Current.MainCity.WoundedTroopsArray = response.Inventory.WoundedTroopsArray;
            }
            // Values without a case here, such as -1, -2 and -3, change nothing in this switch.
            switch (response.Flags)
            {
                case 1:
                    Player.Current.InviteCount = response.Level;
                    Player.Current.NotifyFactionChanged();
                    // The join message appears only when the player has no guild info yet and the
                    // reply carries a guild.
                    if (Player.Current.GuildInfo == null && response.Guild != null) MessageDialog2.ShowMessage(string.Format(Localization.Get(Localization.Common_JoinRequestSentMsg), response.Guild.GuildName, response.Guild.GuildShortCode));
                    break;

                case 2:
                    Player.Current.NotifyTitleChanged();
                    break;

                case 3:
                    if (response.Reward != null)
                    {
                        // Selects the new guild before storing guild info and invite count; the
                        // message uses the Reward's name and short code.
                        Player.Current.CurrentGuild = response.Reward;
                        Player.Current.CurrentGuild.SendSelected(true);
                        Player.Current.GuildInfo = response.Guild;
                        Player.Current.InviteCount = response.Level;
                        MessageDialog2.ShowMessage(string.Format(Localization.Get(Localization.Common_GuildInvitationAcceptedMsg), response.Reward.Name, response.Reward.ShortCode));
                    }
                    break;

                case 4:
                    if (response.Guild != null)
                    {
                        // Deselects the old guild before clearing both guild fields and closing
                        // any open guild dialog.
                        if (Player.Current.CurrentGuild != null) Player.Current.CurrentGuild.SendSelected(false);
                        Player.Current.CurrentGuild = null;
                        Player.Current.GuildInfo = null;
                        Mineria.GUI.UIDialog.CloseDialogOfType(typeof(SH.GUI.Dialog.GuildDialog));
                        MessageDialog2.ShowMessage(string.Format(Localization.Get(Localization.Common_GuildJoinAcceptedMsg), response.Guild.GuildName, response.Guild.GuildShortCode, response.Title));
                    }
                    break;

                case 12:
                    if (response.Guild != null)
                    {
                        // Same clean-up as case 4, without a message.
                        if (Player.Current.CurrentGuild != null) Player.Current.CurrentGuild.SendSelected(false);
                        Player.Current.CurrentGuild = null;
                        Player.Current.GuildInfo = null;
                        Mineria.GUI.UIDialog.CloseDialogOfType(typeof(SH.GUI.Dialog.GuildDialog));
                    }
                    break;

                case 5:
                    if (response.Guild != null)
                    {
                        bool isPromotion = true;
                        // isPromotion stays true without previous guild info; otherwise it is true
                        // only when the new GuildRank is greater. The rank name shown comes from
                        // the info just stored.
                        if (Player.Current.GuildInfo != null) isPromotion = response.Guild.GuildRank > Player.Current.GuildInfo.GuildRank;
                        Player.Current.GuildInfo = response.Guild;
                        string messageKey = isPromotion ? Localization.Common_GuildDemoteAcceptedMsg : Localization.Common_GuildPromoteAcceptedMsg;
                        MessageDialog2.ShowMessage(string.Format(Localization.Get(messageKey), Guild.GetRankName(Player.Current.GuildInfo.GuildRank), response.Title));
                    }
                    break;

                case 6:
                    Player.Current.Title = response.Title;
                    // Title and its expiration come from the same reply, then a bonus refresh is
                    // started.
                    Player.Current.TitleExpiration = response.GetStartTimeUtc();
                    Player.Current.StartBonusRefresh(1);
                    break;

                case 7:
                    // Looks up a building by the reply's Timestamp value; if found, sets its ready
                    // time and names the next level, current plus one, in the notice.
                    var buildingOrTech = Player.Current.MainCity.FindBuilding(response.Timestamp);
                    if (buildingOrTech != null)
                    {
                        buildingOrTech.UpgradeReady = response.StartTime;
                        MessageDialog2.ShowMessage(TextHelper.FormatLocalized(Localization.Common_UserIsUpgradingMsg, new object[]
                        {
                            response.Title,
                            buildingOrTech.Info.Name,
                            buildingOrTech.Level + 1L
                        }));
                    }
                    break;

                case 8:
                    var technology = Player.Current.TechnologyInResearch;
                    // Only the technology in research is updated, and only when its BuildingId
                    // matches the reply's current level value.
                    if (technology != null && technology.BuildingId == response.GetCurrentLevel())
                    {
                        technology.UpgradeReady = response.StartTime;
                        MessageDialog2.ShowMessage(TextHelper.FormatLocalized(Localization.Common_UserIsResearchingMsg, new object[]
                        {
                        response.Title,
                        technology.Info.Name,
                        technology.Level + 1
                        }));
                    }
                    break;

                case 11:
                    Player.Current.ArenaSignupDate = response.Title;
                    break;

                case 9:
                    // Faction name comes from the reply's level value; cases 9 and 10 differ only
                    // in their title and message keys.
                    SupportTicketHelper.ShowSupportDialog(Localization.Get(Localization.Common_TalismanEntered), Localization.Format(Localization.Common_EnterTalismanBroadcastNotification, new object[]
                    {
                        Player.GetFactionName(response.GetLevelValue())
                    }), false, false);
                    break;

                case 10:
                    SupportTicketHelper.ShowSupportDialog(Localization.Get(Localization.Common_TalismanExited), Localization.Format(Localization.Common_ExitTalismanBroadcastNotification, new object[]
                    {
                        Player.GetFactionName(response.GetLevelValue())
                    }), false, false);
                    break;

                case -4:
                    // Cases -4 and -6 store time values from the reply without any notice.
                    Player.Current.ChatBan = response.GetStartTime();
                    break;

                case -6:
                    Player.Current.MainCity.LastTeleport = response.GetEndTime();
                    break;
            }
            if (response.Units != null)
            {
                // The gift notice needs a non-empty Title, but the gift list and counts are
                // updated either way.
                if (!string.IsNullOrEmpty(response.Title))
                    MessageDialog2.ShowMessage(TextHelper.FormatLocalized(Localization.Common_FriendGiftSentMsg, new object[]
                    {
                            response.Title
                    }));

                Player.Current.Gifts.FriendGift = response.Units;
                Player.Current.RefreshGiftCounts();
            }
            if (response.Reinforcements != null)
            {
                // The message always shows when this section is present, before the rewards are
                // stored.
                MessageDialog2.ShowMessage(Localization.Get(Localization.Common_ReferralRewardSentMsg));

                Player.Current.Gifts.ReferralRewards = response.Reinforcements;
                Player.Current.RefreshGiftCounts();
            }
            if (response.Messages != null)
                Player.Current.ReferredUsers = response.Messages;
            // A zero amount skips both the notice and the gem change.
            if (response.Gold != 0L)
            {
                PersistentNotificationDialog.CreateWithSprite(
                    TextHelper.FormatLocalized(Localization.Common_GemGiftMsg, new object[] { response.Gold }),
                    Localization.Common_GemGiftCaption);
                Player.Current.Gem += response.Gold;
            }
            if (response.Map != null)
            {
                if (response.Map.MainArmy != null)
                    Player.Current.Report.MarchingArmyTroopsBack(response.Map.MainArmy);
            }
            if (response.Profile != null)
            {
                // Report clean-up runs only when the profile carries a list of report IDs.
                if (response.Profile.ReportIDs != null)
                    ContinentManager.CleanUpReports(response.Profile.ReportIDs);
            }
            if (response.Research != null)
            {
                Player.Current.Quests = response.Research;
            }
            if (response.Items != null)
            {
                Player.Current.ItemArray = response.Items;
                ResourceStock.Current.NotifyChanged();
            }
            if (response.Buildings != null)
            {
                // Stats are added to the cache before the change is applied.
                EventStatCache.Instance.AddStatCache(response.Buildings);
                EventStatCache.Instance.ApplyStatChange(response.Buildings);
            }
            if (response.Market != null)
            {
                // Level is read before and after Assign; only a gain recalculates power and queues
                // UI.WorldViewUpdate through UpdateManager with a delay argument of 1.0.
                int mainHeroLevelPrevious = Player.Current.MainHero.Level;
                Player.Current.MainHero.Assign(response.Market);
                int newLevel = Player.Current.MainHero.Level;
                if (newLevel > mainHeroLevelPrevious)
                {
                    Player.Current.RecalculatePower();

                    Mineria.Utils.UpdateManager.BeginInvoke(() =>
                    {
                        UI.WorldViewUpdate();
                    }, 1.0f);
                }
            }

            // Unlike the other sections, this one checks Player.Current and MainCity for null
            // before moving the main city to the target cell.
            if (response.TargetCell != null && Player.Current != null && Player.Current.MainCity != null)
            {
                Player.Current.MainCity.PosX = response.TargetCell.X;
                Player.Current.MainCity.PosY = response.TargetCell.Y;
                Player.Current.MainCity.MapCellID = response.TargetCell.MapCellID;
            }
        }
    }

    /// <summary>
    /// Sends data back to the server
    /// </summary>
    static void _SendSignature(ServerSyncResponse response, ManagedSocket request)
    {
        // A reply without a Token sends nothing.
        if (response != null && response.Error == null && response.Token != null)
        {
            // The token's UTF-8 bytes are encrypted with RewardBundle's AESEncrypt; a null result
            // sends nothing.
            byte[] signatureBytes = RewardBundle.Current.AESEncrypt(Encoding.UTF8.GetBytes(response.Token));
            if (signatureBytes != null)
            {
                // The ciphertext goes out as Base64 text in the Signature field of a new ping
                // request.
                string signature = Convert.ToBase64String(signatureBytes);
                new ManagedSocket.PingRequest().WithRequest(new Mineria.Network.BaseRequest()
                {
                    Signature = signature
                });
            }
        }
    }
}
