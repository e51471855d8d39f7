/*
 * Drives one arena panel whose meaning is fixed by the state passed at construction: a clan or
 * player faction switch, a player or clan arena signup, or a player or clan faction selection.
 * OnUpdate repaints the time label and the two button sprites from the current player or guild. It
 * keeps the panel registered with UpdateManager only while that state still applies. Clicks on the
 * two sprites go through the same state to checks that show an error code, open a confirm dialog
 * or open TabSelectionDialog. Confirmed actions send a request behind a BlockingDialog, and the
 * signup responses call OnUpdate again to refresh the panel.
 */
using System;
using Mineria.GUI;
using SH.Model;
using Mineria.Utils;
using Mineria.Data;

/// <summary>
/// Shows the arena faction switch and signup state and handles the related confirmations.
/// </summary>
public sealed partial class ArenaFactionPanel : UIControl, IUpdatable
{
    /// <summary>
    /// Fixed for the panel's life, and every switch in the class branches on it. A value outside 0
    /// to 5 clears both sprites and unregisters on the first OnUpdate, and clicks then do nothing.
    /// </summary>
    private int m_state;
    private UILabel m_remainingTimeLabel;
    private UISprite m_switchSprite;
    private UISprite m_switchStartSprite;


    /// <summary>
    /// Each handler is created on first use and shared by every panel. Both wrap static methods, so
    /// they hold no panel reference and the switch responses cannot refresh a panel.
    /// </summary>
    private static ConfirmDialog2.DialogCallback m_playerSwitchConfirmationHandler;
    private static ConfirmDialog2.DialogCallback m_clanSwitchConfirmationHandler;

    /// <summary>
    /// a_state picks the subject as in OnUpdate: 0 clan and 1 player switch, 2 player and 3 clan
    /// signup, 4 player and 5 clan faction selection.
    /// </summary>
    public ArenaFactionPanel(UnityEngine.GameObject a_parent, int a_state)
        : base("ArenaFactionPanel", a_parent)
    {
        m_state = a_state;
        m_remainingTimeLabel = UIObject.GetChild<UILabel>("Time");
        m_switchSprite = UIObject.GetChild<UISprite>("Switch");
        m_switchStartSprite = UIObject.GetChild<UISprite>("SwitchStart");
        m_switchSprite.gameObject.GetEventListener().onClick = _OnSwitchClick;
        m_switchStartSprite.gameObject.GetEventListener().onClick = _OnSwitchStartClick;
        // Registering before the first OnUpdate lets that call unregister at once if nothing
        // applies. If the order were swapped, the panel would stay registered.
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        OnUpdate();
    }

    /// <summary>
    /// Main button action for each state. For states 4 and 5 the mode handed to
    /// TabSelectionDialog.Open equals the state, and the start actions reuse 0 and 1 the same way.
    /// </summary>
    private void _OnSwitchClick(UnityEngine.GameObject a_go)
    {
        switch(m_state)
        {
            case 0: _CreateClanSwitchWarning(); break;
            case 1: _CreatePlayerSwitchWarning(); break;
            case 2: _CreatePlayerSignupWarning(); break;
            case 3: _CreateClanSignupWarning(); break;
            case 4: _ShowPlayerFactionSelection(); break;
            case 5: _ShowClanFactionSelection(); break;
        }
    }

    /// <summary>
    /// Only the switch states 0 and 1 have a start action; any other state ignores the click.
    /// </summary>
    private void _OnSwitchStartClick(UnityEngine.GameObject a_go)
    {
        switch(m_state)
        {
            case 0: _CreateClanStartWarning(); break;
            case 1: _CreatePlayerStartWarning(); break;
        }
    }

    public void OnUpdate()
    {
        // Both sprites go back to None on every pass, so a branch below only has to set the
        // sprites that apply to it. The Unity truth test also skips this once the sprite object
        // has been destroyed.
        if(m_switchSprite)
        {
            m_switchSprite.spriteName = KnightSpiritResources.None;
            m_switchStartSprite.spriteName = KnightSpiritResources.None;
        }

        // Stays false when the panel is disposed, the label is gone or the state's conditions
        // fail. A false value ends the per-stage callbacks below.
        bool keepUpdating = false;
        if(!IsDisposed && m_remainingTimeLabel)
        {
            switch(m_state)
            {
                // While a switch is scheduled ahead for the guild's faction, the label shows the
                // remaining cooldown. If that cooldown is over but the faction is still within the
                // cooldown window, it shows the elapsed cooldown as a start countdown with the
                // Cancel sprite. When scheduled ahead but in neither case, the label keeps its old
                // text while updates continue.
                case 0:
                    {
                        var clan = Player.Current.CurrentGuild;
                        if(clan != null && clan.CurrentContinent.Details != null)
                        {
                            var continent = clan.CurrentContinent;
                            if(continent.Details.IsScheduledAhead(clan.Faction))
                            {
                                if(continent.Details.IsCoolingDown(clan.Faction))
                                {
                                    m_remainingTimeLabel.text = Localization.Format("GUI_REMAINING_TIME_FORMAT", TextHelper.FormatSeconds((float)continent.Details.GetRemainingCooldown(clan.Faction)));
                                }
                                else if(continent.Details.IsWithinCooldown(clan.Faction))
                                {
                                    m_remainingTimeLabel.text = Localization.Format("GUI_CLAN_BATTLE_START_IN_FORMAT", TextHelper.FormatSeconds((float)continent.Details.GetElapsedCooldown(clan.Faction)));
                                    m_switchSprite.spriteName = KnightSpiritResources.Cancel;
                                }

                                keepUpdating = true;
                            }
                        }
                        break;
                    }
                // Same steps as case 0, applied to the player's own faction and current continent.
                case 1:
                    {
                        var player = Player.Current;
                        if(player != null && player.CurrentContinent.Details != null)
                        {
                            var continent = player.CurrentContinent;
                            if(continent.Details.IsScheduledAhead(player.Faction))
                            {
                                if(continent.Details.IsCoolingDown(player.Faction))
                                {
                                    m_remainingTimeLabel.text = Localization.Format("GUI_REMAINING_TIME_FORMAT", TextHelper.FormatSeconds((float)continent.Details.GetRemainingCooldown(player.Faction)));
                                }
                                else if(continent.Details.IsWithinCooldown(player.Faction))
                                {
                                    m_remainingTimeLabel.text = Localization.Format("GUI_CLAN_BATTLE_START_IN_FORMAT", TextHelper.FormatSeconds((float)continent.Details.GetElapsedCooldown(player.Faction)));
                                    m_switchSprite.spriteName = KnightSpiritResources.Cancel;
                                }

                                keepUpdating = true;
                            }
                        }
                        break;
                    }
                // Runs only while player signup is enabled; otherwise updates stop.
                case 2:
                    {
                        var player = Player.Current;
                        if(player != null && player.IsArenaSignupEnabled)
                        {
                            var label = MineriaExtensions.GetChild<UILocalize>(m_switchSprite, "Label");
                            // The current key is the default, so an unchanged signup state sends
                            // no Localize message.
                            var key = label.key;

                            if(player.IsArenaSignedUp)
                            {
                                m_remainingTimeLabel.text = Localization.Format("GUI_SIGNED_UP_FOR_ARENA_CALENDAR_WEEK_FORMAT", TextHelper.FormatSecondsAs(player.ArenaSignupTime, TextHelper.DurationFormat.Compact));
                                key = "GUI_CANCEL_SIGNUP_FOR_THE_ARENA";
                            }
                            else
                            {
                                m_remainingTimeLabel.text = Localization.Get("GUI_NOT_SIGNED_UP_FOR_ARENA_THIS_WEEK");
                                key = "GUI_SIGNUP_FOR_THE_ARENA";
                            }

                            // The key is swapped only when it differs. This makes Localize run
                            // once per change instead of on every update.
                            if (key != label.key)
                            {
                                label.key = key;
                                label.SendMessage("Localize");
                            }

                            // Matches the label: SelectNormal marks a signed-up player and Cancel
                            // one who is not.
                            m_switchSprite.spriteName = player.IsArenaSignedUp ? KnightSpiritResources.SelectNormal : KnightSpiritResources.Cancel;
                            keepUpdating = true;
                        }
                        break;
                    }
                // Same steps as case 2, using the current guild's signup flags and signup time.
                case 3:
                    {
                        var clan = Player.Current.CurrentGuild;
                        if(clan != null && clan.IsArenaSignupEnabled)
                        {
                            var label = MineriaExtensions.GetChild<UILocalize>(m_switchSprite, "Label");
                            var key = label.key;

                            if(clan.IsArenaSignedUp)
                            {
                                m_remainingTimeLabel.text = Localization.Format("GUI_SIGNED_UP_FOR_ARENA_CALENDAR_WEEK_FORMAT", TextHelper.FormatSecondsAs(clan.ArenaSignupTime, TextHelper.DurationFormat.Compact));
                                key = "GUI_CANCEL_SIGNUP_FOR_THE_ARENA";
                            }
                            else
                            {
                                m_remainingTimeLabel.text = Localization.Get("GUI_NOT_SIGNED_UP_FOR_ARENA_THIS_WEEK");
                                key = "GUI_SIGNUP_FOR_THE_ARENA";
                            }

                            if (key != label.key)
                            {
                                label.key = key;
                                label.SendMessage("Localize");
                            }

                            m_switchSprite.spriteName = clan.IsArenaSignedUp ? KnightSpiritResources.SelectNormal : KnightSpiritResources.Cancel;
                            keepUpdating = true;
                        }
                        break;
                    }

                // During faction selection the label counts down ArenaFactionSelectionTime and
                // both buttons get sprites. Only the main button has a click action in this state.
                case 4:
                    {
                        var player = Player.Current;
                        if(player != null && player.IsArenaFactionSelectionEnabled)
                        {
                            m_remainingTimeLabel.text = Localization.Format("GUI_CLAN_BATTLE_START_IN_FORMAT", TextHelper.FormatSeconds(player.ArenaFactionSelectionTime));
                            m_switchSprite.spriteName = KnightSpiritResources.SelectNormal;
                            m_switchStartSprite.spriteName = KnightSpiritResources.Cancel;
                            keepUpdating = true;
                        }
                        break;
                    }
                case 5:
                    {
                        var clan = Player.Current.CurrentGuild;
                        if(clan != null && clan.IsArenaFactionSelectionEnabled)
                        {
                            m_remainingTimeLabel.text = Localization.Format("GUI_CLAN_BATTLE_START_IN_FORMAT", TextHelper.FormatSeconds(clan.ArenaFactionSelectionTime));
                            m_switchSprite.spriteName = KnightSpiritResources.SelectNormal;
                            m_switchStartSprite.spriteName = KnightSpiritResources.Cancel;
                            keepUpdating = true;
                        }
                        break;
                    }
            }
        }

        // Once nothing applies, the panel stops its callbacks. After that it changes only when
        // OnUpdate is called directly, as the signup response handlers do.
        if(!keepUpdating)
        {
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        }
    }

    protected override void _DisposeInternal()
    {
        // Unregisters before the base disposal so the manager no longer calls OnUpdate on a
        // disposed panel.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
    }

    /// <summary>
    /// Checks in order: faction selection enabled, then no guild. Only when both pass is a confirm
    /// dialog shown. A guild member gets ERROR_USER_STILL_IN_GUILD, and a disabled or absent player
    /// gets ERROR_FACTION_SWITCH_DISABLED.
    /// </summary>
    private void _CreatePlayerSwitchWarning()
    {
        Player player = Player.Current;
        if(player != null && player.IsArenaFactionSelectionEnabled)
        {
            if(player.GuildInfo == null)
            {
                ConfirmDialog2 box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Get("GUI_WARNING_FACTION_CHANGE"));
                // Built once and reused for every dialog opened by any panel.
                if(m_playerSwitchConfirmationHandler == null)
                {
                    m_playerSwitchConfirmationHandler = new ConfirmDialog2.DialogCallback(_OnPlayerSwitchConfirmed);
                }
                box.AddSelectionHandler(m_playerSwitchConfirmationHandler);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_STILL_IN_GUILD);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    /// <summary>
    /// The clan variant uses HasGuildPermission(1024) on the current player in place of the
    /// no-guild rule.
    /// </summary>
    private void _CreateClanSwitchWarning()
    {
        var guildInfo = Player.Current.CurrentGuild;
        if(guildInfo != null && guildInfo.IsArenaFactionSelectionEnabled)
        {
            if(Player.Current.HasGuildPermission(1024))
            {
                var box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Get("GUI_WARNING_FACTION_CHANGE"));
                if(m_clanSwitchConfirmationHandler == null)
                {
                    m_clanSwitchConfirmationHandler = new ConfirmDialog2.DialogCallback(_OnClanSwitchConfirmed);
                }
                box.AddSelectionHandler(m_clanSwitchConfirmationHandler);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    private void _ShowPlayerFactionSelection()
    {
        var player = Player.Current;
        if(player != null && player.IsArenaFactionSelectionEnabled)
        {
            if(player.GuildInfo == null)
            {
                // Opens the selection dialog in mode 4, matching this state, on the continent
                // looked up from the player continent's jpf value.
                TabSelectionDialog.Open(WorldMap.Current.FindContinent(player.Continent.Details.jpf), 4);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_STILL_IN_GUILD);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    private void _ShowClanFactionSelection()
    {
        var guildInfo = Player.Current.CurrentGuild;
        if(guildInfo != null && guildInfo.IsArenaFactionSelectionEnabled)
        {
            if(Player.Current.HasGuildPermission(1024))
            {
                // Mode 5, matching the clan selection state, on the continent looked up from the
                // guild continent's jpf value.
                TabSelectionDialog.Open(WorldMap.Current.FindContinent(guildInfo.Continent.Details.jpf), 5);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    /// <summary>
    /// Requires a switch scheduled ahead and IsWithinCooldown for the guild's faction, the same
    /// tests OnUpdate uses for its countdown branch. The guildInfo check comes first in the
    /// condition, so a null continent is never read.
    /// </summary>
    private void _CreateClanStartWarning()
    {
        var guildInfo = Player.Current.CurrentGuild;
        Continent continent = guildInfo != null ? guildInfo.CurrentContinent : null;
        if(guildInfo != null && continent.Details != null && continent.Details.IsScheduledAhead(guildInfo.Faction) && continent.Details.IsWithinCooldown(guildInfo.Faction))
        {
            if(Player.Current.HasGuildPermission(1024))
            {
                TabSelectionDialog.Open(continent, 0);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    /// <summary>
    /// Player counterpart of the clan start check. It opens mode 1 and requires the player to have
    /// no guild.
    /// </summary>
    private void _CreatePlayerStartWarning()
    {
        var player = Player.Current;
        Continent continent = player != null ? player.CurrentContinent : null;
        if(player != null && continent.Details != null && continent.Details.IsScheduledAhead(player.Faction) && continent.Details.IsWithinCooldown(player.Faction))
        {
            if(player.GuildInfo == null)
            {
                TabSelectionDialog.Open(continent, 1);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_STILL_IN_GUILD);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    /// <summary>
    /// The closure captures this panel and the guild at click time, so the confirm and its response
    /// act on that guild even if the current guild changes meanwhile. A signed-up guild gets a
    /// cancel dialog quoting one day length, and any other guild gets a signup dialog naming the
    /// arena faction of the player's continent. A disabled signup shows ERROR_NO_PERMISSION here.
    /// </summary>
    private void _CreateClanSignupWarning()
    {
        var closure = new SignupStateClosure();
        closure.owner = this;
        closure.guild = Player.Current.CurrentGuild;
        if(closure.guild != null && closure.guild.IsArenaSignupEnabled)
        {
            if(Player.Current.HasGuildPermission(1024))
            {
                if(closure.guild.IsArenaSignedUp)
                {
                    var box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Format("GUI_CANCEL_SIGNUP_FOR_THE_ARENA_FORMAT", TextHelper.FormatSecondsAs((float)GameSettings2.Current.DayLengthSeconds, TextHelper.DurationFormat.Full)));
                    box.AddSelectionHandler(new ConfirmDialog2.DialogCallback(closure.OnCancelConfirmed));
                }
                else
                {
                    var box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Format("GUI_SIGNING_UP_FOR_ARENA_CALENDAR_WEEK_FORMAT", Player.GetFactionName(Player.Current.Continent.Details.ArenaFactionId)));
                    box.AddSelectionHandler(new ConfirmDialog2.DialogCallback(closure.OnSignupConfirmed));
                }
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_PERMISSION);
        }
    }

    /// <summary>
    /// Mirrors the clan signup with the player in place of the guild, the no-guild rule in place of
    /// the permission check, and ERROR_FACTION_SWITCH_DISABLED when signup is off.
    /// </summary>
    private void _CreatePlayerSignupWarning()
    {
        var closure = new SignupClosure();
        closure.owner = this;
        closure.session = Player.Current;
        if(closure.session != null && closure.session.IsArenaSignupEnabled)
        {
            if(closure.session.GuildInfo == null)
            {
                if(closure.session.IsArenaSignedUp)
                {
                    var box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Format("GUI_CANCEL_SIGNUP_FOR_THE_ARENA_FORMAT", TextHelper.FormatSecondsAs((float)GameSettings2.Current.DayLengthSeconds, TextHelper.DurationFormat.Full)));
                    box.AddSelectionHandler(new ConfirmDialog2.DialogCallback(closure.OnCancelConfirmed));
                }
                else
                {
                    var box = ConfirmDialog2.CreateConfirmDialog(Localization.Get(KnightSpiritResources.Confirm), Localization.Format("GUI_SIGNING_UP_FOR_ARENA_CALENDAR_WEEK_FORMAT", Player.GetFactionName(Player.Current.Continent.Details.ArenaFactionId)));
                    box.AddSelectionHandler(new ConfirmDialog2.DialogCallback(closure.OnSignupConfirmed));
                }
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_STILL_IN_GUILD);
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_SWITCH_DISABLED);
        }
    }

    /// <summary>
    /// Button index 0 is the confirming choice, and any other index sends nothing. The blocking
    /// dialog is closed only by the response callback, and the request carries the player's current
    /// faction in Count.
    /// </summary>
    private static void _OnPlayerSwitchConfirmed(int a_buttonindex)
    {
        if(a_buttonindex == 0)
        {
            var closure = new FactionClosure();
            closure.callContext = BlockingDialog.CreateBlockingDialog();
            new StatusQueryHandler().WithRequest(new PlayerActionRequest() { Count = Player.Current.Faction }).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(closure.OnResponse));
        }
    }

    /// <summary>
    /// Sends the guild ID in Build and the guild's current faction through WriteVersion. As in the
    /// player path, the response only closes the blocking dialog and refreshes no panel.
    /// </summary>
    private static void _OnClanSwitchConfirmed(int a_buttonindex)
    {
        if(a_buttonindex == 0)
        {
            var closure = new GuildIdClosure();
            closure.callContext = BlockingDialog.CreateBlockingDialog();
            BoundListView sender = new BoundListView();
            ProfileUpdateRequest request = new ProfileUpdateRequest();
            request.Build = Player.Current.GuildInfo.GuildID;
            request.WriteVersion(Player.Current.CurrentGuild.Faction);
            sender.WithRequest(request).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(closure.OnResponse));
        }
    }

    private sealed class ArenaTextClosure
    {
        internal string text;
        internal ArenaFactionPanel owner;
    }

    private sealed partial class GuildIdClosure
    {
        /// <summary>
        /// Holds the blocking dialog from send to response so the callback can close it.
        /// </summary>
        internal BlockingDialog callContext;

        internal void OnResponse(PlayerSyncResponse a_response, ManagedSocket a_socket)
        {
            callContext.CloseDialog();
        }
    }

    private sealed partial class FactionClosure
    {
        internal BlockingDialog callContext;

        internal void OnResponse(CityOverviewResponse a_response, ManagedSocket a_socket)
        {
            callContext.CloseDialog();
        }
    }

    private sealed partial class SignupClosure
    {
        /// <summary>
        /// Captured when the signup dialog opens. The owner lets the response refresh the panel
        /// that started it.
        /// </summary>
        internal Player session;
        internal ArenaFactionPanel owner;

        private sealed class SignupConfirmClosure
        {
            internal BlockingDialog callContext;
            internal SignupClosure parent;

            /// <summary>
            /// Closes the blocking dialog first, then repaints the owning panel so the label, key
            /// and sprite show the new signup state. This works even after the panel has
            /// unregistered.
            /// </summary>
            internal void OnResponse(CityOverviewResponse a_response, ManagedSocket a_socket)
            {
                callContext.CloseDialog();
                parent.owner.OnUpdate();
            }
        }

        private sealed class SignupDeclineClosure
        {
            internal BlockingDialog callContext;
            internal SignupClosure parent;
        }

        /// <summary>
        /// The player's own signup goes through request 149 with 1 to sign up and 0 to cancel.
        /// </summary>
        internal void OnSignupConfirmed(int a_buttonindex)
        {
            _Send(a_buttonindex, 1);
        }

        internal void OnCancelConfirmed(int a_buttonindex)
        {
            _Send(a_buttonindex, 0);
        }

        /// <summary>
        /// a_signup is 1 from OnSignupConfirmed and 0 from OnCancelConfirmed and goes out in Count.
        /// Any button index other than 0 sends nothing.
        /// </summary>
        private void _Send(int a_buttonindex, int a_signup)
        {
            if(a_buttonindex == 0)
            {
                var closure = new SignupConfirmClosure();
                closure.parent = this;
                closure.callContext = BlockingDialog.CreateBlockingDialog();
                new GetArenaInfoProtocol().WithRequest(new PlayerActionRequest() { Count = a_signup }).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(closure.OnResponse));
            }
        }
    }

    private sealed partial class SignupStateClosure
    {
        /// <summary>
        /// Captured at click time, so _Send always uses this guild's Id.
        /// </summary>
        internal Guild guild;
        internal ArenaFactionPanel owner;

        private sealed class SignupPrimaryClosure
        {
            internal BlockingDialog callContext;
            internal SignupStateClosure parent;

            /// <summary>
            /// Same order as the player response: close the blocking dialog, then call OnUpdate on
            /// the owning panel.
            /// </summary>
            internal void OnResponse(PlayerSyncResponse a_response, ManagedSocket a_socket)
            {
                callContext.CloseDialog();
                parent.owner.OnUpdate();
            }
        }

        private sealed class SignupSecondaryClosure
        {
            internal BlockingDialog callContext;
            internal SignupStateClosure parent;
        }

        /// <summary>
        /// The guild's signup goes through request 934 with the guild id and 1 to sign up, 0 to
        /// cancel.
        /// </summary>
        internal void OnSignupConfirmed(int a_buttonindex)
        {
            _Send(a_buttonindex, 1);
        }

        internal void OnCancelConfirmed(int a_buttonindex)
        {
            _Send(a_buttonindex, 0);
        }

        /// <summary>
        /// Build carries the captured guild's Id and WriteVersion carries the 1 or 0 signup flag.
        /// This is the same layout the clan switch uses, where that slot holds the faction.
        /// </summary>
        private void _Send(int a_buttonindex, int a_signup)
        {
            if(a_buttonindex == 0)
            {
                var closure = new SignupPrimaryClosure();
                closure.parent = this;
                closure.callContext = BlockingDialog.CreateBlockingDialog();
                ProfileUpdateRequest request = new ProfileUpdateRequest();
                request.Build = guild.Id;
                request.WriteVersion(a_signup);
                new PvpRequest().WithRequest(request).SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(closure.OnResponse));
            }
        }
    }
}
