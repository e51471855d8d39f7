/*
 * Drives the guild creation form, which has a gold price label, an emblem picker, name and short
 * code inputs checked live against the server, a language choice and a create button. Each input's
 * indicator calls CheckName or CheckCode. These send a request and let a small context object set
 * the indicator's state from the reply. CreateGuild reads those indicator states instead of asking
 * the server again, so a create only goes out once both show Correct. When gold is short it opens
 * a purchase dialog; closing it buys the gap and reruns CreateGuild from the top.
 */
using System;
using Mineria.GUI;
using UnityEngine;
using UnityEngine.Store;

public sealed partial class GuildCreatePanel : UIControl
{
    /// <summary>
    /// Cast with as, so this is null when the dialog passed in is not a GuildDialog.
    /// CreateGuildContext uses it to reopen the dialog after a successful create.
    /// </summary>
    private SH.GUI.Dialog.GuildDialog guildDialog;
    private EmblemView emblemView;
    private InputStatusIndicator nameIndicator;
    private InputStatusIndicator codeIndicator;
    /// <summary>
    /// Holds the raw localization key that CreateGuild sends as Locale. SetSelectedLanguage keeps
    /// the visible label in step with it.
    /// </summary>
    private string selectedLanguage;

    public GuildCreatePanel(GameObject root, UIDialog dialog)
        : base(StringTable.igx(-474638013), root)
    {
        this.guildDialog = (dialog as SH.GUI.Dialog.GuildDialog);
        Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        UIWidget child = base.UIObject.GetChild<UIWidget>(StringTable.igx(-474624897));
        // The width follows the manual screen width minus 650, so a width of 1920 gives 1270.
        child.width = (int)(screenSize.x - 650f);
        // y is half the screen height minus 120, so a height of 1080 gives 420.
        child.transform.localPosition = new Vector3(0f, screenSize.y / 2f - 120f, 0f);
        // The price label shows GameSettings2.Current.RequestTimeoutMs, the same value CreateGuild
        // compares with the main city's available gold.
        child.GetChild<UILabel>(StringTable.igx(-474638036), StringTable.igx(-474624505), StringTable.igx(-474638029)).text = GameSettings2.Current.RequestTimeoutMs.ToString(StringTable.igx(-474631807));
        this.emblemView = new EmblemView(child.GetChild(StringTable.igx(-474638066), StringTable.igx(-474624505), StringTable.igx(-474639909)));
        child.GetChild(StringTable.igx(-474638066), StringTable.igx(-474624505)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnEmblemClicked);
        this.nameIndicator = new InputStatusIndicator(child.GetChild<UIInput>(StringTable.igx(-474638050)));
        // The indicator calls CheckName through this listener, and CheckName in turn sets the
        // indicator's state.
        this.nameIndicator.AddListener(new InputStatusIndicator.StateListener(this.CheckName));
        this.codeIndicator = new InputStatusIndicator(child.GetChild<UIInput>(StringTable.igx(-474637841)));
        this.codeIndicator.AddListener(new InputStatusIndicator.StateListener(this.CheckCode));
        child.GetChild(StringTable.igx(-474637834)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnLanguageClicked);
        child.GetChild(StringTable.igx(-474638036), StringTable.igx(-474624505)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnCreateClicked);
        // Defaults to the first entry, so Guild.Languages must hold at least one item or this
        // throws.
        this.SetSelectedLanguage(Guild.Languages[0]);
    }

    public string GetSelectedLanguage()
    {
        return this.selectedLanguage;
    }

    public void SetSelectedLanguage(string language)
    {
        this.selectedLanguage = language;
        // The label shows the localized text for the key, while the raw key is what gets sent.
        base.UIObject.GetChild<UILabel>(StringTable.igx(-474637834), StringTable.igx(-474624785)).text = Localization.Get(this.selectedLanguage);
    }

    private void CreateGuild()
    {
        // Checks run in a fixed order and stop at the first failure, each with its own message:
        // not already in a guild, the main city condition, gold, name length, name state, code
        // presence and then code state.
        if (Player.Current.GuildInfo == null)
        {
            // On failure the message names formation cell (0, 5) and the number 5, matching the
            // arguments checked here.
            if (Player.Current.MainCity.CheckSelfCondition(0L, 5L))
            {
                // Gold must reach RequestTimeoutMs. With less, the else branch offers to buy the
                // difference.
                if (Player.Current.MainCity.GoldAvailable >= GameSettings2.Current.RequestTimeoutMs)
                {
                    // A name is long enough when its length is at least MaxSquadCount. With a
                    // value of 3, "ab" fails and "abc" passes.
                    if (!string.IsNullOrEmpty(this.nameIndicator.GetInput().value) && this.nameIndicator.GetInput().value.Length >= GameSettings2.Current.MaxSquadCount)
                    {
                        // Any state other than Correct, including Verifying while a check is still
                        // in flight, is reported as the name already existing.
                        if (this.nameIndicator.GetState() == InputStatusIndicator.IndicatorState.Correct)
                        {
                            if (!string.IsNullOrEmpty(this.codeIndicator.GetInput().value))
                            {
                                // As with the name, a pending or failed code check is reported as
                                // the code already existing.
                                if (this.codeIndicator.GetState() == InputStatusIndicator.IndicatorState.Correct)
                                {
                                    GuildCreatePanel.CreateGuildContext context = new GuildCreatePanel.CreateGuildContext();
                                    context.owner = this;
                                    // The blocking dialog stays up until
                                    // CreateGuildContext.OnResponse closes it.
                                    context.blockingDialog = BlockingDialog.CreateBlockingDialog();
                                    // The fields of ProfileUpdateRequest carry the form: Token
                                    // holds the name, DeviceId the code, Version the packed emblem
                                    // and Locale the language key.
                                    new GuildCreateRequest().WithRequest(new ProfileUpdateRequest
                                    {
                                        Token = this.nameIndicator.GetInput().value,
                                        DeviceId = this.codeIndicator.GetInput().value,
                                        Version = this.emblemView.GetEmblem().ToPacked(),
                                        Locale = this.selectedLanguage
                                    }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(context.OnResponse));
                                }
                                else
                                {
                                    MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS);
                                }
                            }
                            else
                            {
                                MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474637861)));
                            }
                        }
                        else
                        {
                            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NAME_ALREADY_EXISTS);
                        }
                    }
                    else
                    {
                        MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474637895)));
                    }
                }
                else
                {
                    // The shortfall is mapped through the ScoutTiers curve and rounded up. For
                    // example, a cost of 1000 with 400 gold gives 600, and a curve value of 12.2
                    // for it becomes 13. BuyGoldAndCreate runs when this dialog closes.
                    ResourceShortageDialog.Open((long)Math.Ceiling((double)GeometryUtil.InterpolateCurve(GameSettings2.Current.ScoutTiers, GameSettings2.Current.RequestTimeoutMs - Player.Current.MainCity.GoldAvailable))).AddCloseListener(new Action(this.BuyGoldAndCreate));
                }
            }
            else
            {
                MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474637926), new object[]
                {
                    FormationTable.Current.GetCell(0L, 5L).Name,
                    5
                }));
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED);
        }
    }

    protected override void _DisposeInternal()
    {
        // Both indicators are released before the base disposal; passing them by ref lets the
        // helper reset the fields.
        ResourceHelper.DestroyAndClear<InputStatusIndicator>(ref this.nameIndicator);
        ResourceHelper.DestroyAndClear<InputStatusIndicator>(ref this.codeIndicator);
        base._DisposeInternal();
    }

    private void OnEmblemClicked(GameObject sender)
    {
        // The current emblem is passed in packed form so the selector opens on it. The choice is
        // applied in OnEmblemDialogClosed.
        EmblemSelectDialog.Open(this.emblemView.GetEmblem().ToPacked()).OnDialogClosed += new UIDialog.OnDialogClosedHandler(this.OnEmblemDialogClosed);
    }

    private void CheckName(InputStatusIndicator indicator)
    {
        GuildCreatePanel.NameSubmitContext context = new GuildCreatePanel.NameSubmitContext();
        context.input = indicator;
        context.owner = this;
        // Uses the same length rule as CreateGuild, so a name that fails here fails there too, and
        // no request is sent for it.
        if (!string.IsNullOrEmpty(context.input.GetInput().value) && context.input.GetInput().value.Length >= GameSettings2.Current.MaxSquadCount)
        {
            // Verifying holds until the reply reaches NameSubmitContext.OnResponse, which sets
            // Correct or Error.
            context.input.SetState(InputStatusIndicator.IndicatorState.Verifying);
            // Only Token is filled, so the server check receives the name alone.
            new TroopListPanel().WithRequest(new ProfileUpdateRequest
            {
                Token = context.input.GetInput().value
            }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(context.OnResponse));
        }
        else
        {
            context.input.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }

    private void CheckCode(InputStatusIndicator indicator)
    {
        GuildCreatePanel.CodeSubmitContext context = new GuildCreatePanel.CodeSubmitContext();
        context.input = indicator;
        context.owner = this;
        // The code has no length rule, only a non-empty check.
        if (!string.IsNullOrEmpty(context.input.GetInput().value))
        {
            // Verifying holds until CodeSubmitContext.OnResponse sets Correct or Error.
            context.input.SetState(InputStatusIndicator.IndicatorState.Verifying);
            new KingdomInfoRequest().WithRequest(new ProfileUpdateRequest
            {
                DeviceId = context.input.GetInput().value
            }).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(context.OnResponse));
        }
        else
        {
            context.input.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }

    private void OnLanguageClicked(GameObject sender)
    {
        // names runs parallel to Guild.Languages, so the index the choice dialog returns maps
        // straight back to a language key.
        string[] names = new string[Guild.Languages.Length];
        for (int i = 0; i < Guild.Languages.Length; i++)
        {
            names[i] = Localization.Get(Guild.Languages[i]);
        }
        // IndexOf gives -1 when the current language is not in the list, and that -1 is passed as
        // the preselected index.
        ChoiceDialog.Show(Localization.Get(StringTable.igx(-474637704)), names, 600, 128, Array.IndexOf<string>(Guild.Languages, this.GetSelectedLanguage())).OnDialogClosed += new UIDialog.OnDialogClosedHandler(this.OnLanguageDialogClosed);
    }

    private void OnCreateClicked(GameObject sender)
    {
        this.CreateGuild();
    }

    private void BuyGoldAndCreate()
    {
        // The amount bought is recomputed at this point rather than taken from when the dialog
        // opened. CreateGuild then reruns every check.
        Player.Current.MainCity.BuyResource(Player.Current, 0L, 0L, GameSettings2.Current.RequestTimeoutMs - Player.Current.MainCity.GoldAvailable);
        this.CreateGuild();
    }

    private void OnEmblemDialogClosed(UIDialog dialog)
    {
        // The selector's result is applied on any close of the dialog.
        this.emblemView.SetEmblem((dialog as EmblemSelectDialog).GetResult());
    }

    private void OnLanguageDialogClosed(UIDialog dialog)
    {
        ChoiceDialog choiceDialog = dialog as ChoiceDialog;
        // A negative index means nothing was chosen, and the language stays as it was.
        if (choiceDialog.GetSelectedIndex() >= 0)
        {
            this.SetSelectedLanguage(Guild.Languages[choiceDialog.GetSelectedIndex()]);
        }
    }

    private sealed partial class NameSubmitContext
    {
        internal InputStatusIndicator input;
        internal GuildCreatePanel owner;
        public NameSubmitContext()
        {

        }

        /// <summary>
        /// The server answers success while the name is still free.
        /// </summary>
        internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
        {
            // Any reply that SUCCESS rejects leaves the field in Error, which CreateGuild then
            // reports as a name clash.
            input.SetState(Mineria.Network.BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error);
        }
    }
    private sealed partial class CodeSubmitContext
    {
        internal InputStatusIndicator input;
        internal GuildCreatePanel owner;
        public CodeSubmitContext()
        {

        }

        /// <summary>
        /// The server answers success while the short code is still free.
        /// </summary>
        internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
        {
            // A rejected reply leaves Error, which CreateGuild then reports as a taken short code.
            input.SetState(Mineria.Network.BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error);
        }
    }
    private sealed partial class CreateGuildContext
    {
        internal BlockingDialog blockingDialog;
        internal GuildCreatePanel owner;
        public CreateGuildContext()
        {

        }

        /// <summary>
        /// The created guild becomes the player's, and the guild dialog reopens on it.
        /// </summary>
        internal void OnResponse(PlayerSyncResponse response, ManagedSocket socket)
        {
            // Closed before the outcome check so the screen unblocks on failure as well. A failed
            // create changes no player state.
            blockingDialog.CloseDialog();
            if (Mineria.Network.BaseResponse.SUCCESS(response))
            {
                // Troops from the reply becomes CurrentGuild and Guild becomes GuildInfo. With
                // GuildInfo set, a later CreateGuild stops at the already-joined check.
                Player.Current.CurrentGuild = response.Troops;
                Player.Current.GuildInfo = response.Guild;
                owner.guildDialog.ReopenDialog();
            }
        }
    }
}
