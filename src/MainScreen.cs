/*
 * Keeps an arena status panel and its countdown up to date once per update tick, and routes clicks
 * on that panel to the matching dialog. Each tick hides the panel, then checks the arena phases in
 * a fixed order and shows the panel for the first one that applies. The phases are a scheduled
 * arena, solo or guild sign-up, and solo or guild faction selection. The sign-up and scheduled
 * phases also open a one-time confirmation dialog, remembered in PlayerPrefs and guarded by a flag
 * while it is pending. OnPanelClicked checks the same phases in the same order, so a click opens
 * the dialog for the state the panel currently shows.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI.Dialog;
using SH.Model;

public sealed class ArenaStatusLabel : DisposableObject, IUpdatable
{
    private GameObject panel;
    private UILabel timer;
    private ArrowPointer arrowPointer;
    /// <summary>
    /// Set while a confirmation dialog is open so the per-tick update does not open another one;
    /// the dialog's selection handler clears it.
    /// </summary>
    private bool arenaConfirmOpenQueued;
    
    public ArenaStatusLabel(GameObject panel)
    {
        this.panel = panel;
        this.timer = panel.GetChild<UILabel>("CONTAINER/SIGNUP/TIMER");
        
        this.panel.GetEventListener().onClick = OnPanelClicked;
        
        // Registers for the update manager's Second stage; _DisposeInternal unregisters the same
        // stage, so dispose must run to stop the callbacks.
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
    }

    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        
        // DestroyAndClear takes the field by ref so arrowPointer is cleared as well as destroyed.
        ResourceHelper.DestroyAndClear(ref arrowPointer);
    }
    
    public void OnUpdate()
    {
        // The panel check uses Unity's bool conversion, so a destroyed panel also stops the
        // update.
        if (IsDisposed || !panel)
            return;
        
        // Hiding first means the panel stays hidden unless a branch below shows it again,
        // including on the early return for no player or a tutorial continent.
        panel.SetActive(false);
        
        var player = Player.Current;
        if (player == null || player.Continent.IsTutorial)
            return;
        
        var continent = player.CurrentContinent;

        // The first matching branch wins: a scheduled arena takes precedence over solo sign-up,
        // guild sign-up, solo faction selection and guild faction selection.
        if (continent.Details != null && continent.Details.IsScheduledAhead(player.Faction))
        {
            // The key is per continent and faction, for example continent 7 and faction 2 give
            // "arena_confirmation_7_2". A stored 0 (the default) means not yet shown, and the
            // handler writes 1 whichever choice is made, so it appears once per key.
            if (!arenaConfirmOpenQueued && PlayerPrefs.GetInt(string.Format("arena_confirmation_{0}_{1}", continent.Id, player.Faction), 0) == 0)
            {
                arenaConfirmOpenQueued = true;
                
                ConfirmDialog2.CreateConfirmDialog(Localization.Get("AncientRuins"), Localization.Get("ArenaInfo"))
                    .AddSelectionHandler(confirmed =>
                    {
                        arenaConfirmOpenQueued = false;
                        PlayerPrefs.SetInt(string.Format("arena_confirmation_{0}_{1}", continent.Id, Player.Current.Faction), 1);
                    });
            }
            
            panel.SetActive(true);
            
            if (timer)
            {
                // Cooling down shows the remaining cooldown in blue, within cooldown shows the
                // elapsed time in red; if neither holds, the timer keeps whatever it last showed.
                if (continent.Details.IsCoolingDown(player.Faction))
                {
                    timer.color = GameViewHelper.GetBlueColor();
                    timer.text = TextHelper.FormatSeconds((float)continent.Details.GetRemainingCooldown(player.Faction));
                }
                else if (continent.Details.IsWithinCooldown(player.Faction))
                {
                    timer.color = Color.red;
                    timer.text = TextHelper.FormatSeconds((float)continent.Details.GetElapsedCooldown(player.Faction));
                }
            }
        }
        else if (player.GuildInfo == null && player.IsArenaSignupEnabled)
        {
            // This key is built from Details.jor and Details.jpj of the player's Continent instead
            // of the continent id and faction used above.
            if (!arenaConfirmOpenQueued && PlayerPrefs.GetInt(string.Format("arena_confirmation_{0}_{1}", player.Continent.Details.jor, player.Continent.Details.jpj), 0) == 0)
            {
                arenaConfirmOpenQueued = true;
                
                ConfirmDialog2.CreateConfirmDialog(Localization.Get("AncientRuins"), Localization.Get("ArenaInfo"))
                    .AddSelectionHandler(confirmed =>
                    {
                        arenaConfirmOpenQueued = false;
                        PlayerPrefs.SetInt(string.Format("arena_confirmation_{0}_{1}", Player.Current.Continent.Details.jor, Player.Current.Continent.Details.jpj), 1);
                    });
            }
            
            panel.SetActive(true);
            
            if (timer)
            {
                // Signed up with a positive signup time shows a blue countdown; otherwise the
                // label invites the player to sign up in pale yellow.
                if (player.IsArenaSignedUp && player.ArenaSignupTime > 0f)
                {
                    timer.color = GameViewHelper.GetBlueColor();
                    timer.text = TextHelper.FormatSeconds(player.ArenaSignupTime);
                }
                else
                {
                    timer.color = GameViewHelper.GetPaleYellowColor();
                    timer.text = Localization.Get("SignUp");
                }
            }
        }
        else if (player.CurrentGuild != null && player.CurrentGuild.IsArenaSignupEnabled)
        {
            // Same as solo sign-up, but the key and the timer come from the current guild and the
            // guild's continent.
            if (!arenaConfirmOpenQueued && PlayerPrefs.GetInt(string.Format("arena_confirmation_{0}_{1}", player.CurrentGuild.Continent.Details.jor, player.CurrentGuild.Continent.Details.jpj), 0) == 0)
            {
                arenaConfirmOpenQueued = true;
                
                ConfirmDialog2.CreateConfirmDialog(Localization.Get("AncientRuins"), Localization.Get("ArenaInfo"))
                    .AddSelectionHandler(confirmed =>
                    {
                        arenaConfirmOpenQueued = false;
                        PlayerPrefs.SetInt(string.Format("arena_confirmation_{0}_{1}", Player.Current.CurrentGuild.Continent.Details.jor, Player.Current.CurrentGuild.Continent.Details.jpj), 1);
                    });
            }

            panel.SetActive(true);
            
            if (timer)
            {
                if (player.CurrentGuild.IsArenaSignedUp && player.CurrentGuild.ArenaSignupTime > 0f)
                {
                    timer.color = GameViewHelper.GetBlueColor();
                    timer.text = TextHelper.FormatSeconds(player.CurrentGuild.ArenaSignupTime);
                }
                else
                {
                    timer.color = GameViewHelper.GetPaleYellowColor();
                    timer.text = Localization.Get("SignUp");
                }
            }
        }
        else if (player.GuildInfo == null && player.IsArenaFactionSelectionEnabled)
        {
            // Faction selection phases show an orange countdown and never open the confirmation
            // dialog.
            panel.SetActive(true);

            if (timer)
            {
                timer.color = GameViewHelper.GetOrangeColor();
                timer.text = TextHelper.FormatSeconds(player.ArenaFactionSelectionTime);
            }
        }
        else if (player.CurrentGuild != null && player.CurrentGuild.IsArenaFactionSelectionEnabled)
        {
            panel.SetActive(true);

            if (timer)
            {
                timer.color = GameViewHelper.GetOrangeColor();
                timer.text = TextHelper.FormatSeconds(player.CurrentGuild.ArenaFactionSelectionTime);
            }
        }
        
        // Runs on every tick that gets past the player and tutorial check, whichever branch
        // matched.
        player.CheckCrossKingdomTeleport();
    }
    
    private void OnPanelClicked(GameObject target)
    {
        // The arrow pointer is removed on any click, even when no dialog opens afterwards.
        ResourceHelper.DestroyAndClear(ref arrowPointer);
        
        var player = Player.Current;
        if (player == null || player.Continent.IsTutorial)
            return;
        
        var continent = player.CurrentContinent;
        
        if (continent.Details != null && continent.Details.IsScheduledAhead(player.Faction))
        {
            ChoiceDialog2.Open();
        }
        else if (player.GuildInfo == null && player.IsArenaSignupEnabled)
        {
            // A signed-up solo player goes to the lord profile's Members action; one not signed up
            // gets the guild prompt.
            if (player.IsArenaSignedUp)
            {
                LordProfileDialog.ShowForPlayer(player).SelectAction("Members");
            }
            else
            {
                GuildPromptDialog.Create();
            }
        }
        else if (player.CurrentGuild != null && player.CurrentGuild.IsArenaSignupEnabled)
        {
            // A signed-up guild goes to the guild dialog's Members page; otherwise the guild
            // prompt opens.
            if (player.CurrentGuild.IsArenaSignedUp)
            {
                GuildDialog.Show(player.CurrentGuild).SelectPage("Members");
            }
            else
            {
                GuildPromptDialog.Create();
            }
        }
        else if (player.GuildInfo == null && player.IsArenaFactionSelectionEnabled)
        {
            LordProfileDialog.ShowForPlayer(player).SelectAction("EnvoyFaction");
        }
        else if (player.CurrentGuild != null && player.CurrentGuild.IsArenaFactionSelectionEnabled)
        {
            GuildDialog.Show(player.CurrentGuild).SelectPage("EnvoyFaction");
        }
    }
}

/// <summary>
/// Supplies list items for a virtualized list; every item it creates shares the one click handler
/// given to the constructor.
/// </summary>
public sealed class ArmyListItemFactory : IVirtualizedItemFactory
{
    private GuildMemberListItem2.ItemSelectedHandler buttonClickedCB;
    
    public ArmyListItemFactory(GuildMemberListItem2.ItemSelectedHandler buttonClicked)
    {
        this.buttonClickedCB = buttonClicked;
    }
    
    /// <summary>
    /// Wraps the pooled prefab in a new GuildMemberListItem2 bound to the stored handler.
    /// </summary>
    public IVirtualizedListItem Create(GameObject prefab)
    {
        return new GuildMemberListItem2(prefab, buttonClickedCB);
    }
}
