public sealed partial class GuildMarkDialog : Mineria.GUI.UIDialog
{
    private UIInput kingdomInput;

    private UIInput secondInput;

    public GuildMarkDialog()
    {
    }

    /// <summary>
    /// Called when the dialog is created with the Continent passed to Create; builds the state
    /// object whose handler the confirm button later calls.
    /// </summary>
    protected void _InitializeDialog(Continent _voMoveDetail)
    {
        MarkUpgradeState lState = new MarkUpgradeState();
        lState.dialog = this;

        _backgroundMode	= BackgroundMode.LightDismiss;
        _fullScreenEffect	= FullScreenEffect.Disabled;
        _position			= DefaultPosition.Upper;

        kingdomInput	= MineriaExtensions.GetChild<UIInput>(DialogObject, StringTable.GetString(-474639862));
        secondInput	= MineriaExtensions.GetChild<UIInput>(DialogObject, StringTable.GetString(-474640954));

        // The cost is read once here; the confirm check compares gold against this snapshot, not a
        // fresh value.
        lState.markCost = Player.Current.CurrentGuild.MarkComplexCost;
        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.GetString(-474672826), StringTable.GetString(-474636078)).text = lState.markCost.ToString(StringTable.GetString(-474631807));
        // Shows the guild's conquer target count against its cap through a localized format.
        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.GetString(-474672804), StringTable.GetString(-474642339)).text =
            Localization.Format(StringTable.GetString(-474631300), Player.Current.CurrentGuild.ConquerTargetCount, Player.Current.CurrentGuild.GuildTargetCap);

        // Prefills the kingdom field from the continent; the second field is not set here.
        kingdomInput.value = _voMoveDetail.KingdomId.ToString();
        MineriaExtensions.GetEventListener(DialogObject, StringTable.GetString(-474672826)).onClick = lState.OnConfirmClicked;
    }

    public static GuildMarkDialog Create(Continent _voMoveDetail)
    {
        return Mineria.GUI.UIDialog.CreateDialog<GuildMarkDialog>(GameViewHelper.GetRootObject(), StringTable.GetString(-474672854), _voMoveDetail);
    }

    private sealed partial class MarkUpgradeState
    {
        /// <summary>
        /// Holds what OnConfirmClicked needs: the cost snapshot and the dialog whose inputs it
        /// reads.
        /// </summary>
        internal long markCost;
        internal GuildMarkDialog dialog;

        /// <summary>
        /// Sends the kingdom and the complex entered, with request 936, when the gold covers the
        /// cost read on open.
        /// </summary>
        internal void OnConfirmClicked(UnityEngine.GameObject sender)
        {
            if (Player.Current.MainCity.GoldAvailable >= markCost)
            {
                ConfirmState state = new ConfirmState();
                state.parentState = this;
                // A blocking dialog is opened before sending and is closed by
                // ConfirmState.OnResponse whatever the result.
                state.session = BlockingDialog.CreateBlockingDialog();
                // Sends the guild id with the raw text of both inputs; no parsing or validation
                // happens here.
                new ProductListHandler().WithRequest(new ProfileUpdateRequest
                {
                    Build = Player.Current.CurrentGuild.Id,
                    Token = dialog.kingdomInput.value,
                    Locale = dialog.secondInput.value
                }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(state.OnResponse));
            }
            else
            {
                // Below the cost nothing is sent and the dialog stays open.
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
            }
        }

        private sealed class ConfirmState
        {
            internal BlockingDialog session;
            internal MarkUpgradeState parentState;

            internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
            {
                // The blocking dialog is closed first, on every path.
                session.CloseDialog();
                // The mark dialog closes only on success; on failure it stays open.
                if (Mineria.Network.BaseResponse.SUCCESS(response))
                {
                    parentState.dialog.CloseDialog();
                }
            }
        }
    }
}
