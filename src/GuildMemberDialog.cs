/*
 * Shows a popup, anchored to a rectangle, with actions for one guild member: send a gift pass,
 * send a message, view the profile, and, when allowed, change rank or remove. _InitializeDialog
 * stores the guild dialog and the member, finds the viewer's own member entry, and builds the
 * buttons. Each action handler checks the same rank and permission rules again before acting.
 * Server requests finish in deferred handlers on small context objects, which hold a back
 * reference to this dialog.
 */
using System;
using System.Collections.Generic;

public sealed partial class GuildMemberDialog : AnchoredPopupDialog
{
    private SH.GUI.Dialog.GuildDialog _guildDialog;
    private GuildMember _member;
    /// <summary>
    /// The viewer's own entry in the guild's member list; it stays null when the viewer is not
    /// listed, and then every permission test fails.
    /// </summary>
    private GuildMember _ownMember;

    void OnViewProfile()
    {
        CloseDialog();
        _guildDialog.ShowPlayerPublicProfile(_member);
    }

    void OnSendMessage()
    {
        CloseDialog();
        LordMessageDialog.Create(_member.Lord);
    }

    void OnChangeRank()
    {
        // This is the same test that decides whether the rank button is shown. The viewer needs
        // permission 8 and a rank strictly above the member's.
        if (_ownMember != null && Player.Current.HasGuildPermissionFor(_guildDialog.Data, 8) && _ownMember.GuildRank > _member.GuildRank)
        {
            ChangeRankContext context = new ChangeRankContext();
            context.Owner = this;
            context.Ranks = new List<Int32>();
            // Collects every rank below the viewer's own, capped at 4, highest first because each
            // one is inserted at the front. Own rank 3 gives [2, 1, 0]. Own rank 5 gives [4, 3, 2,
            // 1, 0], and the next step puts 5 in front.
            for (Int32 rank = 0; rank < 5; ++rank)
            {
                if (_ownMember.GuildRank > rank)
                {
                    context.Ranks.Insert(0, rank);
                }
            }
            if (_ownMember.GuildRank == 5)
            {
                context.Ranks.Insert(0, 5);
            }
            // The preselected index points at the member's current rank in the descending list.
            // Own rank 3 and member rank 1 give list [2, 1, 0] and index 3 - 1 - 1 = 1, which is
            // rank 1. The popup stays open until a choice is made.
            CountChoiceDialog.Show(context.Ranks.ToArray(), context.Ranks.Count - _member.GuildRank - 1).OnDialogClosed += context.OnRankChosen;
        }
        else
        {
            // Without permission the popup closes and only an error is shown.
            CloseDialog();
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void ChangeRank(Int32 rank)
    {
        RankChangeContext context = new RankChangeContext();
        context.TargetRank = rank;
        context.Owner = this;
        // The value is a promotion when the target rank is above the member's current rank.
        context.IsPromotion = context.TargetRank > _member.GuildRank;
        // The request carries the guild id, the member's continentId and the target rank. The
        // local rank changes only once the response reports success.
        new RequestOne().WithRequest(new ProfileUpdateRequest()
        {
            Build = _guildDialog.Data.Id,
            Platform = _member.continentId,
            Page = context.TargetRank
        }).SetDeferredHandler(context.OnRankChanged);
    }

    void OnRemoveMember()
    {
        // The popup closes before the confirmation appears. Removal needs permission 4 and the
        // same strict rank order.
        CloseDialog();
        if (_ownMember != null && Player.Current.HasGuildPermissionFor(_guildDialog.Data, 4) && _ownMember.GuildRank > _member.GuildRank)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474662545)), string.Format(Localization.Get(StringTable.Get(-474662531)), _member.Name)).AddSelectionHandler(OnRemoveConfirmed);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void SendRemoveRequest()
    {
        // The request body is the same as for a rank change but without a rank. OnRemoveResponse
        // reports the result.
        new GuildSettingsRequest().WithRequest(new ProfileUpdateRequest()
        {
            Build = _guildDialog.Data.Id,
            Platform = _member.continentId
        }).SetDeferredHandler(OnRemoveResponse);
    }

    void OnSendGiftPass()
    {
        //- Close the dialog.
        CloseDialog();

        if (Player.Current.IsGiftPassEnabled)
        {
            GiftPassContext context = new GiftPassContext();
            context.Owner = this;
            // A blocking dialog covers the screen while the request is pending. OnGiftPassSent
            // closes it whatever the response says.
            context.Blocker = BlockingDialog.CreateBlockingDialog();
            new GiftPassSendRequest().WithRequest(new AccountRequestBody()
            {
                TargetId = _member.continentId
            }).SetDeferredHandler(context.OnGiftPassSent);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_GIFT_PASS_DISABLED);
        }
    }

    /// <summary>
    /// Initializes the dialog.
    /// </summary>
    /// <param name="bounds">The bounds from which the dialog draws.</param>
    /// <param name="member">The guild member to show.</param>
    /// <param name="guildDialog">The guild dialog that opened this one.</param>
    protected void _InitializeDialog(UnityEngine.Rect bounds, GuildMember member, SH.GUI.Dialog.GuildDialog guildDialog)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        _guildDialog = guildDialog;
        _member = member;

        //- Find our own member entry.
        for (Int32 i = 0; i < _guildDialog.Data.members.Count; ++i)
        {
            // The first entry whose continentId equals the player's id counts as the viewer's own
            // entry.
            if (_guildDialog.Data.members[i].continentId == Player.Current.Id)
            {
                _ownMember = guildDialog.Data.members[i];
                break;
            }
        }

        //- Set the header.
        SetMessage(_member.Name);

        System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec> buttonOptionList = new System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec>();

        // The gift button appears only when the viewer is in the guild and guild gifts are not
        // disabled in the game settings.
        if (_ownMember != null && GameSettings2.Current.GuildGiftDisabled == false)
        {
            buttonOptionList.AddRange(new AnchoredPopupDialog.ButtonSpec[]
            {
                new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662563), OnPressed = OnSendGiftPass }
            });
        }

        buttonOptionList.AddRange(new AnchoredPopupDialog.ButtonSpec[]
        {
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474658834), OnPressed = OnSendMessage },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474649117), OnPressed = OnViewProfile }
        });

        // A member of rank 5 never gets the rank or removal buttons, whoever is looking.
        if (_member.GuildRank != 5)
        {
            if (_ownMember != null && Player.Current.HasGuildPermissionFor(_guildDialog.Data, 8) && _ownMember.GuildRank > _member.GuildRank)
            {
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662605), OnPressed = OnChangeRank });
            }
            if (_ownMember != null && Player.Current.HasGuildPermissionFor(_guildDialog.Data, 4) && _ownMember.GuildRank > _member.GuildRank)
            {
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662636), OnPressed = OnRemoveMember });
            }
        }

        LayoutPopup(bounds, CreateButtons(DialogObject, buttonOptionList.ToArray()), 18f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Auto);
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="bounds">The bounds from which the dialog draws.</param>
    /// <param name="member">The guild member to show.</param>
    /// <param name="guildDialog">The guild dialog that opens this one.</param>
    /// <returns>The created dialog.</returns>
    public static GuildMemberDialog Show(UnityEngine.Rect bounds, GuildMember member, SH.GUI.Dialog.GuildDialog guildDialog)
    {
        // The popup is created under the game view root rather than hosted by the guild dialog.
        return (Mineria.GUI.UIDialog.CreateDialog<GuildMemberDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), bounds, member, guildDialog));
    }

    void OnRemoveConfirmed(Int32 idx)
    {
        // Only selection index 0 continues; any other index drops the removal.
        if (idx == 0)
        {
            // Guilds in a throne war need a second confirmation before the request is sent.
            if (_guildDialog.Data.IsThroneWar)
            {
                //- If this is a throne war guild, we show a warning dialog.
                ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), Localization.Get(StringTable.Get(-474662454))).AddSelectionHandler(OnThroneWarConfirmed);
            }
            else
            {
                SendRemoveRequest();
            }
        }
    }

    void OnRemoveResponse(PlayerSyncResponse r, ManagedSocket args)
    {
        if (Mineria.Network.BaseResponse.SUCCESS(r))
        {
            // Only a successful response shows a message with the member's name; a failure shows
            // nothing here.
            MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474662486)), _member.Name));
        }
    }

    void OnThroneWarConfirmed(Int32 idx)
    {
        if (idx == 0)
        {
            SendRemoveRequest();
        }
    }

    private sealed partial class GiftPassContext
    {
        internal BlockingDialog Blocker;
        internal GuildMemberDialog Owner;

        internal void OnGiftPassSent(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            Blocker.CloseDialog();
        }
    }

    private sealed partial class ChangeRankContext
    {
        internal List<Int32> Ranks;
        internal GuildMemberDialog Owner;

        /// <summary>
        /// A chosen rank is sent for the member; closing without a choice changes nothing.
        /// </summary>
        internal void OnRankChosen(Mineria.GUI.UIDialog dialog)
        {
            Int32 index = (dialog as CountChoiceDialog).GetSelectedIndex();
            // A negative index means the choice dialog closed without a selection; the popup then
            // stays open and nothing is sent.
            if (index >= 0)
            {
                Owner.CloseDialog();
                Owner.ChangeRank(Ranks[index]);
            }
        }

        private sealed class RankItemContext
        {
            internal Int32 Rank;
            internal ChangeRankContext Context;
        }
    }

    private sealed partial class RankChangeContext
    {
        internal Int32 TargetRank;
        internal Boolean IsPromotion;
        internal GuildMemberDialog Owner;

        internal void OnRankChanged(PlayerSyncResponse response, ManagedSocket socket)
        {
            if (Mineria.Network.BaseResponse.SUCCESS(response))
            {
                // Only the in-memory member is updated; a failed response leaves the old rank.
                Owner._member.GuildRank = TargetRank;
            }
        }
    }
}
