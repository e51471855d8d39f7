public sealed partial class ReportDialog3 : AnchoredPopupDialog
{
    /// <summary>
    /// Chat message this popup acts on, set in _InitializeDialog; both button handlers and both
    /// OnFound callbacks read it.
    /// </summary>
    private ChatMessage message = null;
    
    public ReportDialog3()
    {
    }

    /// <summary>
    /// Closes the popup first, then requests the report by its label if replay is enabled and both
    /// sender and report info exist; otherwise shows one of two messages.
    /// </summary>
    private void OnReplayPressed()
    {
        base.CloseDialog();
        if(message.IsReplayEnabled)
        {
            ChatReportInfo lReportInfo = message.ReportInfo;
            if(message.Sender != null && lReportInfo != null)
            {
                ReplayRequestState lState = new ReplayRequestState();
                lState.owner = this;
                // The blocking dialog stays up until OnReplayResponse closes it.
                lState.session = BlockingDialog.CreateBlockingDialog();
                
                new ResourceRequest().WithRequest(new ClientInfoRequest()
                             {
                                 Code = lReportInfo.Label
                             })
                             .SetDeferredHandler(lState.OnReplayResponse);
            }
            else
            {
                // Sender or report info is missing; OnReportPressed shows the same message in that
                // case.
                MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.GetString(-474658101), new object[0]));
            }
        }
        else
        {
            MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.GetString(-474656082), new object[0]));
        }
    }

    /// <summary>
    /// Same request as replay, without the replay check; the response opens the report instead.
    /// </summary>
    private void OnReportPressed()
    {
        base.CloseDialog();
        ChatReportInfo lReportInfo = message.ReportInfo;
        if(message.Sender != null && lReportInfo != null)
        {
            ReportRequestState lState = new ReportRequestState();
            lState.owner = this;
            lState.session = BlockingDialog.CreateBlockingDialog();

            new ResourceRequest()
                .WithRequest(new ClientInfoRequest
                    {
                        Code = lReportInfo.Label
                    })
                .SetDeferredHandler(lState.OnReportResponse);
        }
        else
        {
            MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.GetString(-474658101), new object[0]));
        }
    }

    /// <summary>
    /// Sets up the popup with a localized message and two buttons, replay and report, then lays it
    /// out against _position with an upper-left arrow.
    /// </summary>
    protected void _InitializeDialog(UnityEngine.Rect _position, ChatMessage _detail)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        message = _detail;

        SetMessage(Localization.Get(StringTable.GetString(-474649053)));
        System.Collections.Generic.List<ButtonSpec> lActions = new System.Collections.Generic.List<ButtonSpec>();
        lActions.AddRange(
            new ButtonSpec[]
            {
                new ButtonSpec
                {
                    // OnFound greys each button: replay when replay is disabled, report when
                    // report info or sender is missing.
                    ObjectPath=StringTable.GetString(-474656165),
                    OnPressed=OnReplayPressed,
                    OnFound=UpdateReplayButton
                },
                new ButtonSpec
                {
                    ObjectPath=StringTable.GetString(-474656196),
                    OnPressed=OnReportPressed,
                    OnFound=UpdateReportButton
                }
            });

        base.LayoutPopup(_position, CreateButtons(DialogObject, lActions.ToArray()), 16.0f, 12.0f, 20.0f, 6.0f, ArrowSide.UpperLeft);
    }

    public static ReportDialog3 Create(UnityEngine.Rect _position, ChatMessage _detail)
    {
        return Mineria.GUI.UIDialog.CreateDialog<ReportDialog3>(GameViewHelper.GetRootObject(), StringTable.GetString(-474624522), _position, _detail);
    }

    private void UpdateReplayButton(UnityEngine.GameObject _sender)
    {
        MineriaExtensions.Grayscale(_sender, !message.IsReplayEnabled);
    }

    private void UpdateReportButton(UnityEngine.GameObject _sender)
    {
        // Greyed exactly when OnReportPressed would show its message instead of sending.
        MineriaExtensions.Grayscale(_sender, message.ReportInfo == null || message.Sender == null);
    }

    private sealed partial class ReplayRequestState
    {
        internal BlockingDialog session;
        internal ReportDialog3 owner;

        /// <summary>
        /// Plays the shared report's battle, watched as the player who shared it.
        /// </summary>
        internal void OnReplayResponse(GuildEntriesResponse response, ManagedSocket socket)
        {
            // Only the first entry is used, and only when the request succeeded with at least one
            // entry; failure just closes the blocking dialog.
            session.CloseDialog();
            if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Entries != null && response.Entries.Length > 0)
            {
                SH.Scene.ReplayScene.Show(response.Entries[0].Sender, owner.message.Sender);
            }
        }
    }

    private sealed partial class ReportRequestState
    {
        internal BlockingDialog session;
        internal ReportDialog3 owner;

        /// <summary>
        /// Opens the actions of the shared report.
        /// </summary>
        internal void OnReportResponse(GuildEntriesResponse response, ManagedSocket socket)
        {
            session.CloseDialog();
            if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Entries != null && response.Entries.Length > 0)
            {
                // Opens the first entry with an empty rect and a null last argument.
                BattleReportDialog.OpenReportDialog(default(UnityEngine.Rect), response.Entries[0], null);
            }
        }
    }
}
