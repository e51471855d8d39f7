using System;
using System.Collections.Generic;

public sealed partial class GuildMemberDialog : AnchoredPopupDialog
{
    private SH.GUI.Dialog.GuildDialog __guildDialog;
    private GuildMember __hof;
    private GuildMember __hofMember;

    void __viewHOFProfile()
    {
        CloseDialog();
        __guildDialog.ShowPlayerPublicProfile(__hof);
    }

    void __onSendMessage()
    {
        CloseDialog();
        LordMessageDialog.Create(__hof.Lord);
    }

    void __onChangeRank()
    {
        // Checks again on press because permissions or ranks may have changed since the button was
        // built.
        if (__hofMember != null && Player.Current.HasGuildPermissionFor(__guildDialog.Data, 8) && __hofMember.GuildRank > __hof.GuildRank)
        {
            ChangeRankContext context = new ChangeRankContext();
            context.Owner = this;
            context.Ranks = new List<Int32>();
            // Lists every rank below the viewer's own, highest first; a viewer of rank 3 gets
            // [2,1,0].
            for (Int32 rank = 0; rank < 5; ++rank)
            {
                if (__hofMember.GuildRank > rank)
                {
                    context.Ranks.Insert(0, rank);
                }
            }
            // Rank 5 is added on top, so a rank-5 viewer can pick 5 through 0.
            if (__hofMember.GuildRank == 5)
            {
                context.Ranks.Insert(0, 5);
            }
            // Preselects the member's current rank counting from the end; for [2,1,0] and member
            // rank 1 the index is 3-1-1=1.
            CountChoiceDialog.Show(context.Ranks.ToArray(), context.Ranks.Count - __hof.GuildRank - 1).OnDialogClosed += context.OnRankChosen;
        }
        else
        {
            CloseDialog();
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void __changeRank(Int32 rank)
    {
        RankChangeContext context = new RankChangeContext();
        context.TargetRank = rank;
        context.Owner = this;
        // Any rank above the member's current one counts as a promotion.
        context.IsPromotion = context.TargetRank > __hof.GuildRank;
        new RequestOne().WithRequest(new ProfileUpdateRequest()
        {
            Build = __guildDialog.Data.Id,
            Platform = __hof.continentId,
            Page = context.TargetRank
        }).SetFailureHandler(context.OnRankChanged);
    }

    void __onRemoveMember()
    {
        CloseDialog();
        // Removal needs permission 4 and a rank strictly above the target's; otherwise it shows
        // the no-permission error.
        if (__hofMember != null && Player.Current.HasGuildPermissionFor(__guildDialog.Data, 4) && __hofMember.GuildRank > __hof.GuildRank)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474662545)), string.Format(Localization.Get(StringTable.Get(-474662531)), __hof.Name)).AddSelectionHandler(__onManageAlliance);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
        }
    }

    void __onOpenMyAlliance()
    {
        new GuildSettingsRequest().WithRequest(new ProfileUpdateRequest()
        {
            Build = __guildDialog.Data.Id,
            Platform = __hof.continentId
        }).SetFailureHandler(__onJoinAlliance);
    }

    void __onSendGiftPass()
    {
        //- Close the dialog.
        CloseDialog();

        if (Player.Current.IsGiftPassEnabled)
        {
            GiftPassContext context = new GiftPassContext();
            context.Owner = this;
            // Shows a blocking dialog while the request is pending; the context holds it so the
            // handler can close it.
            context.Pass = BlockingDialog.CreateBlockingDialog();
            new GiftPassSendRequest().WithRequest(new AccountRequestBody()
            {
                TargetId = __hof.continentId
            }).SetFailureHandler(context.OnGiftPassSent);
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
    /// <param name="hof">The guild member to show.</param>
    /// <param name="d">The guild dialog that opened this one.</param>
    protected void _InitializeDialog(UnityEngine.Rect bounds, GuildMember hof, SH.GUI.Dialog.GuildDialog d)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        __guildDialog = d;
        __hof = hof;

        //- Find our own member entry.
        for (Int32 i = 0; i < __guildDialog.Data.members.Count; ++i)
        {
            if (__guildDialog.Data.members[i].continentId == Player.Current.Id)
            {
                __hofMember = d.Data.members[i];
                break;
            }
        }

        //- Set the header.
        SetMessage(__hof.Name);

        System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec> buttonOptionList = new System.Collections.Generic.List<AnchoredPopupDialog.ButtonSpec>();

        if (__hofMember != null && GameSettings2.Current.GuildGiftDisabled == false)
        {
            buttonOptionList.AddRange(new AnchoredPopupDialog.ButtonSpec[]
            {
                new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662563), OnPressed = __onSendGiftPass }
            });
        }

        buttonOptionList.AddRange(new AnchoredPopupDialog.ButtonSpec[]
        {
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474658834), OnPressed = __onSendMessage },
            new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474649117), OnPressed = __viewHOFProfile }
        });

        // Rank 5 members never get rank or remove buttons.
        if (__hof.GuildRank != 5)
        {
            if (__hofMember != null && Player.Current.HasGuildPermissionFor(__guildDialog.Data, 8) && __hofMember.GuildRank > __hof.GuildRank)
            {
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662605), OnPressed = __onChangeRank });
            }
            if (__hofMember != null && Player.Current.HasGuildPermissionFor(__guildDialog.Data, 4) && __hofMember.GuildRank > __hof.GuildRank)
            {
                buttonOptionList.Add(new AnchoredPopupDialog.ButtonSpec() { ObjectPath = StringTable.Get(-474662636), OnPressed = __onRemoveMember });
            }
        }

        LayoutPopup(bounds, CreateButtons(DialogObject, buttonOptionList.ToArray()), 18f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Auto);
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="bounds">The bounds from which the dialog draws.</param>
    /// <param name="hof">The guild member to show.</param>
    /// <param name="gd">The guild dialog that opens this one.</param>
    /// <returns>The created dialog.</returns>
    public static GuildMemberDialog Show(UnityEngine.Rect bounds, GuildMember hof, SH.GUI.Dialog.GuildDialog gd)
    {
        return (Mineria.GUI.UIDialog.CreateDialog<GuildMemberDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), bounds, hof, gd));
    }

    void __onManageAlliance(Int32 idx)
    {
        // Only choice 0 continues; any other choice cancels.
        if (idx == 0)
        {
            // Throne-war guilds ask for a second confirmation before the request is sent.
            if (__guildDialog.Data.IsThroneWar)
            {
                //- If this is a throne war guild, we show a warning dialog.
                ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), Localization.Get(StringTable.Get(-474662454))).AddSelectionHandler(__onThroneWarConfirmed);
            }
            else
            {
                __onOpenMyAlliance();
            }
        }
    }

    void __onJoinAlliance(PlayerSyncResponse r, ManagedSocket args)
    {
        // Nothing is shown on failure.
        if (Mineria.Network.BaseResponse.SUCCESS(r))
        {
            MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474662486)), __hof.Name));
        }
    }

    void __onThroneWarConfirmed(Int32 idx)
    {
        if (idx == 0)
        {
            __onOpenMyAlliance();
        }
    }

    private sealed partial class GiftPassContext
    {
        internal BlockingDialog Pass;
        internal GuildMemberDialog Owner;

        internal void OnGiftPassSent(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            Pass.CloseDialog();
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
            if (index >= 0)
            {
                Owner.CloseDialog();
                Owner.__changeRank(Ranks[index]);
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
                Owner.__hof.GuildRank = TargetRank;
            }
        }
    }
}
