/*
 * Shows a popup for one map cell as a banner panel with a column of info boxes beneath it; which
 * boxes appear depends on the cell's type, marching army, lord and temple state. Show creates the
 * dialog, and _InitializeDialog stores the cell, subscribes to its PropertyChanged and builds the
 * first layout. RebuildLayout runs again on every property change; it first clears the old boxes
 * and then calls Create* methods that instantiate prefab children of the panel. Some of those
 * methods cache sliders and labels in fields and register the dialog for the per-second update
 * stage, where OnUpdate refreshes the cached widgets or rebuilds the whole layout. The nested
 * capture classes keep the values that click handlers and a deferred server reply need later.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using SH.Scene;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public sealed partial class MapCellDialog : UIDialog, IUpdatable
{
    /// <summary>
    /// Widgets cached from the boxes of the current layout so that the per-second update can write
    /// into them. Only the Create* method that built a matching box assigns each field, and
    /// ClearWidgets sets all of them back to null. UpdateResourceInfo tests its fields for null so
    /// it can skip the parts a box lacks.
    /// </summary>
    private UISlider timerSlider;
    private UISlider harvestSlider;
    private UISlider loadSlider;
    private UILabel timerLabel;
    private UILabel titleLabel;
    private UILabel harvestLabel;
    private UILabel harvestTimeLabel;
    private UILabel amountLabel;
    private UILabel loadLabel;
    /// <summary>
    /// Set once in _InitializeDialog. Its PropertyChanged event drives every rebuild until
    /// _DestroyDialog unsubscribes.
    /// </summary>
    private MapCell cell;
    /// <summary>
    /// The "Main" sprite of the dialog. Every box is created as its child, and RebuildLayout
    /// recomputes its height from the boxes it holds.
    /// </summary>
    private UISprite panel;
    /// <summary>
    /// Boxes in stacking order, top to bottom. ClearWidgets destroys their game objects and empties
    /// the list.
    /// </summary>
    private List<UIWidget> widgets;

    public MapCellDialog()
    {
    }

    /// <summary>
    /// Runs while the dialog is registered for UpdateStage.Second. The branches are tested in
    /// priority order, so a marching army wins over temple state, temple state over resource info,
    /// and resource info over the gift timer.
    /// </summary>
    public void OnUpdate()
    {
        // After disposal the boxes have been destroyed by _DestroyDialog, so nothing is written.
        if (!base.IsDisposed)
        {
            if (this.cell.Army != null && this.cell.Army.IsMarching)
            {
                // Uses the timer widgets cached by CreateMarchingArmyBox, which RebuildLayout adds
                // whenever the army is marching.
                this.UpdateMarchTimer();
            }
            else if (this.cell.IsTempleContested || this.cell.IsTempleProtected)
            {
                // Needs titleLabel, which only the temple contest and protection boxes assign.
                this.UpdateTempleTimer();
            }
            else if (this.cell.HasOwner && this.cell.Resource != null)
            {
                // The same HasOwner test decides whether the resource boxes register for ticks at
                // all.
                this.UpdateResourceInfo();
            }
            else if (this.cell.Type == 21)
            {
                // Type 21 is the cell type for which RebuildLayout adds the gift box that owns
                // these timer widgets.
                this.UpdateGiftTimer();
            }
            else
            {
                // Reached when none of the timed states applies any more, for example when a march
                // has ended on a cell with nothing else to tick. The rebuild unregisters through
                // ClearWidgets and registers again only if a newly built box needs ticking, so the
                // repeated rebuilds stop once no timed box is created.
                this.RebuildLayout();
            }
        }
    }

    /// <summary>
    /// Sets the dialog behaviour before any layout is built: no animation, a light-dismiss
    /// background on the given layer and no full-screen effect. The widget list has to exist before
    /// RebuildLayout, because ClearWidgets iterates it.
    /// </summary>
    protected void _InitializeDialog(MapCell cell, int layer)
    {
        this._animation = UIDialog.AnimationType.None;
        this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        this._lightDismissLayer = layer;
        this.panel = base.DialogObject.GetChild<UISprite>(new object[] { "Main" });
        this.widgets = new List<UIWidget>();
        this.cell = cell;
        // From here on the cell calls into this dialog, so the matching unsubscribe in
        // _DestroyDialog is required to stop changes from rebuilding a destroyed dialog.
        this.cell.PropertyChanged += new PropertyChangedEventHandler(this.HandleCellPropertyChanged);
        this.RebuildLayout();
    }

    /// <summary>
    /// The rebuild does not depend on which property changed, because e.PropertyName is never read.
    /// </summary>
    private void HandleCellPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.RebuildLayout();
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribing before clearing keeps a change raised during teardown from rebuilding the
        // boxes.
        this.cell.PropertyChanged -= new PropertyChangedEventHandler(this.HandleCellPropertyChanged);
        // Also takes the dialog off the per-second update stage.
        this.ClearWidgets();
        base._DestroyDialog();
    }

    /// <summary>
    /// Contested is tested before protected, in the same order RebuildLayout uses when it picks the
    /// temple box.
    /// </summary>
    private void UpdateTempleTimer()
    {
        if (this.cell.IsTempleContested)
        {
            this.titleLabel.text = string.Format(Localization.Get("Text_TempleContestedPrep"), this.cell.Info.Name);
            // The label shows the remaining contest seconds, and the slider takes
            // ContestPeriodElapsedPercent as it is.
            this.timerLabel.text = TextHelper.FormatSeconds((float) this.cell.ContestPeriodRemaining);
            this.timerSlider.value = this.cell.ContestPeriodElapsedPercent;
            (this.timerSlider.foregroundWidget as UISprite).spriteName = "custom_bar_6";
        }
        else if (this.cell.IsTempleProtected)
        {
            // The remaining protection time is clamped at zero. For example, ProtectedUntil 90 s
            // after server now gives 90, and a time already passed gives 0. At zero nothing is
            // written, so the previous title, text and bar stay as they were.
            long remaining = (long) Math.Max(0.0, (this.cell.ProtectedUntil - ServerClock.GetServerNow()).TotalSeconds);
            if (remaining > 0L)
            {
                this.titleLabel.text = string.Format(Localization.Get("Text_TempleProtected"), this.cell.Info.Name);
                this.timerLabel.text = TextHelper.FormatSeconds((float) remaining);
                // The bar fills as time runs out: one minus remaining over
                // GameSettings2.Current.MaxQueueSize. For example, 900 remaining with a setting of
                // 3600 gives 1 - 0.25 = 0.75.
                this.timerSlider.value = 1f - ((float) remaining / (float) GameSettings2.Current.MaxQueueSize);
                (this.timerSlider.foregroundWidget as UISprite).spriteName = "custom_bar_7";
            }
        }
    }

    private void UpdateGiftTimer()
    {
        // Resets to the no-gift text and an empty bar first, so this is what shows whenever the
        // next gift is unavailable or Gift is null.
        this.timerLabel.text = Localization.Get("Label_NoGift");
        this.timerSlider.value = 0f;
        if (this.cell.IsNextGiftAvailable && (this.cell.Gift != null))
        {
            this.timerLabel.text = Localization.Format("Text_BarbarianAttack", new object[] { TextHelper.FormatSeconds(this.cell.Gift.NextGiftWaitSeconds) });
            // The wait is rounded up to whole seconds before dividing by the cooldown. For
            // example, a wait of 29.2 s with a cooldown of 120 gives 1 - 30/120 = 0.75, so the bar
            // fills as the wait shrinks.
            this.timerSlider.value = 1f - (Mathf.Ceil(this.cell.Gift.NextGiftWaitSeconds) / this.cell.Gift.Cooldown);
        }
    }

    private void UpdateMarchTimer()
    {
        // The label shows the remaining march time inside the localized format.
        this.timerLabel.text = string.Format(Localization.Get("Text_BarbarianAttack"), TextHelper.FormatSeconds(this.cell.Army.RemainingTime));
        // Elapsed time is rounded up before dividing by total time. For example, 44.3 s of a 180 s
        // march gives 45/180 = 0.25.
        this.timerSlider.value = Mathf.Ceil(this.cell.Army.ElapsedTime) / this.cell.Army.TotalTime;
    }

    private void UpdateResourceInfo()
    {
        // amount carries the whole accumulated units into the stock and load steps below. It stays
        // 0 when the harvest part is skipped, which happens for the box built without an army.
        long amount = 0L;
        if ((this.harvestLabel != null) && (this.harvestTimeLabel != null) && (this.harvestSlider != null) && (this.cell.Resource != null) && (this.cell.Army != null))
        {
            // The truncating cast keeps whole units; for example, 12.4 accumulated becomes 12.
            amount = (long) this.cell.Resource.CalculateAccumulatedResource();
            if (this.cell.Type == 19)
            {
                // Type 19 shows no number. Its bar shows only the fractional part of the
                // accumulated amount; for example, 12.4 - 12 gives 0.4.
                this.harvestLabel.text = string.Empty;
                this.harvestSlider.value = this.cell.Resource.CalculateAccumulatedResource() - amount;
            }
            else
            {
                this.harvestLabel.text = string.Format(Localization.Get("Text_HarvestAvi"), amount);
                // The bar is the accumulated amount over the harvest capacity, with the capacity
                // floored at 1 so the division never uses zero. For example, 300 of 1200 gives
                // 0.25.
                this.harvestSlider.value = ((float) amount) / ((float) Math.Max(1L, this.cell.Resource.HarvestCapacity));
            }
            float secondsLeft = 0f;
            if (this.cell.Resource.Production > 0L)
            {
                // Full capacity takes HarvestCapacity * 3600 / Production, minus the time already
                // passed since LastHarvest. For example, capacity 1200 and production 600 give
                // 7200; with 1800 s since the last harvest, 5400 s are left. When Production is 0
                // or negative, the value stays 0.
                secondsLeft = (float) ((this.cell.Resource.HarvestCapacity * 3600f) / this.cell.Resource.Production - (ServerClock.GetServerNow() - this.cell.Resource.LastHarvest).TotalSeconds);
            }
            // Zero or a negative time, meaning already full or overdue, leaves the label empty
            // instead of showing a negative duration.
            this.harvestTimeLabel.text = (secondsLeft > 0f) ? TextHelper.FormatSeconds(secondsLeft) : string.Empty;
        }
        if (this.amountLabel != null)
        {
            // Shows the cell's inventory minus the accumulated amount, or 0 without a resource.
            // For example, inventory 5000 with 300 accumulated shows 4700.
            this.amountLabel.text = string.Format(Localization.Get("Text_HarvestAvi"), (this.cell.Resource != null) ? (this.cell.Resource.Inventory - amount) : 0L);
        }
        if ((this.loadLabel != null) && (this.loadSlider != null) && (this.cell.Army != null))
        {
            // For types 6, 7 and 17, amount is replaced by the army's carried stock of that kind.
            // For type 19 the gem count is added to the accumulated amount instead; for example,
            // 12 accumulated plus 30 gems gives 42. Other types keep the accumulated amount.
            switch (this.cell.Type)
            {
                case 6:
                    amount = this.cell.Army.Crystal;
                    break;

                case 7:
                    amount = this.cell.Army.Mithril;
                    break;

                case 17:
                    amount = this.cell.Army.Gold;
                    break;

                case 19:
                    amount += this.cell.Army.Gem;
                    break;
            }
            // Default capacity for an army the current player does not own is the resource
            // Capacity divided by GameSettings2.Current.ZoomDefault, or 0 without a resource.
            float capacity = (this.cell.Resource != null) ? (this.cell.Resource.Capacity / GameSettings2.Current.ZoomDefault) : 0f;
            // For the player's own army, the default is replaced by the army's carry load for
            // gold, for gems or for resources, chosen by cell type.
            if (this.cell.Army.IsOwnedBy(Player.Current))
            {
                if (this.cell.Type == 17)
                {
                    capacity = this.cell.Army.GetArmyGoldLoad(Player.Current);
                }
                else if (this.cell.Type == 19)
                {
                    capacity = this.cell.Army.GetArmyGemLoad(Player.Current);
                }
                else
                {
                    capacity = this.cell.Army.GetArmyResourceLoad(Player.Current);
                }
            }
            // The floor of 1 keeps the division below off zero. For example, 42 carried with a
            // load of 168 gives a bar of 0.25.
            capacity = Math.Max(1f, capacity);
            this.loadSlider.value = amount / capacity;
            // Only the owner of the army sees the carried number; for anyone else the label is
            // empty.
            this.loadLabel.text = this.cell.Army.IsOwnedBy(Player.Current) ? string.Format(Localization.Get("Text_HarvestAvi"), amount) : string.Empty;
        }
    }

    /// <summary>
    /// Undoes a layout so that RebuildLayout and _DestroyDialog start from nothing. It stops the
    /// per-second tick, destroys every box and nulls each cached widget field so no stale reference
    /// outlives its box. Any Create* method that needs ticking registers again.
    /// </summary>
    private void ClearWidgets()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        for (int i = 0; i < this.widgets.Count; i++)
        {
            // Unity's Object.Destroy takes effect at the end of the frame, so the old boxes still
            // exist while the new ones are added during the same rebuild.
            UnityEngine.Object.Destroy(this.widgets[i].gameObject);
        }
        this.widgets.Clear();
        this.timerSlider = null;
        this.timerLabel = null;
        this.titleLabel = null;
        this.harvestSlider = null;
        this.loadSlider = null;
        this.harvestLabel = null;
        this.harvestTimeLabel = null;
        this.amountLabel = null;
        this.loadLabel = null;
    }

    private void RebuildLayout()
    {
        this.ClearWidgets();
        // The name and the default banner are reset on every rebuild, because later steps may
        // switch the banner to the loot sprite or retitle the cell.
        this.panel.GetChild<UILabel>(new object[] { "txt_Name" }).text = this.cell.Name;
        this.panel.spriteName = "custom_banner_9";
        // The marching box, when present, is always added first and so sits at the top of the
        // column.
        if ((this.cell.Army != null) && this.cell.Army.IsMarching)
        {
            this.widgets.Add(this.CreateMarchingArmyBox());
        }
        // Resource types 6, 7, 17 and 19 add their resource box and show the change-map button.
        // Types 5, 9 and 10 add a loot box and switch to the loot banner. Any other type adds
        // nothing here.
        switch (this.cell.Type)
        {
            case 6:
                this.widgets.Add(this.CreateCrystalResourceBox());
                this.ShowChangeMapButton();
                break;

            case 7:
                this.widgets.Add(this.CreateMithrilResourceBox());
                this.ShowChangeMapButton();
                break;

            case 17:
                this.widgets.Add(this.CreateGoldResourceBox());
                this.ShowChangeMapButton();
                break;

            case 19:
                this.widgets.Add(this.CreateGemResourceBox());
                this.ShowChangeMapButton();
                break;

            case 5:
            case 9:
            case 10:
                this.widgets.Add(this.CreateLootBox());
                this.panel.spriteName = "custom_banner_loot";
                break;
        }
        // Exactly one owner or info box is added. With a lord, type 8 gets the temple lord box,
        // type 21 the lord box and every other type the player box. Without a lord, type 16 shows
        // the kingdom owner and anything else the general cell info.
        if (this.cell.Lord != null)
        {
            if (this.cell.Type == 8)
            {
                this.widgets.Add(this.CreateTempleLordBox());
            }
            else if (this.cell.Type == 21)
            {
                this.widgets.Add(this.CreateLordBox());
            }
            else
            {
                this.widgets.Add(this.CreatePlayerBox());
            }
        }
        else if (this.cell.Type == 16)
        {
            this.widgets.Add(this.CreateKingdomOwnerBox());
        }
        else
        {
            this.widgets.Add(this.CreateCellInfoBox());
        }
        // Type 8 adds one temple status box, contested before protected before occupied. The loot
        // banner marks a temple that has no owner or is owned by another faction.
        if (this.cell.Type == 8)
        {
            if (this.cell.IsTempleContested)
            {
                this.widgets.Add(this.CreateTempleContestBox());
            }
            else if (this.cell.IsTempleProtected)
            {
                this.widgets.Add(this.CreateTempleProtectionBox());
            }
            else
            {
                this.widgets.Add(this.CreateTempleOccupiedBox());
            }
            if (!this.cell.HasOwner || this.cell.IsOwnedByOtherFaction(Player.Current))
            {
                this.panel.spriteName = "custom_banner_loot";
            }
        }
        else if (this.cell.IsInsideTempleArea)
        {
            // Other cells inside a temple area get the loot banner unless a member of the player's
            // guild owns them. An unowned type 0 cell there is retitled with the temple text and
            // shows which temple protects it.
            if (!this.cell.IsOwnedByGuildMember(Player.Current))
            {
                this.panel.spriteName = "custom_banner_loot";
            }
            if ((this.cell.Type == 0) && !this.cell.HasOwner)
            {
                this.panel.GetChild<UILabel>(new object[] { "txt_Name" }).text = Localization.Get("Text_Temple");
                this.widgets.Add(this.CreateTempleProtectedByBox());
            }
        }
        if (this.cell.Type == 21)
        {
            // The gift box, when added, always comes last in the column.
            this.widgets.Add(this.CreateGiftBox());
        }
        // The panel starts 140 high, and each box is placed directly below the previous one,
        // starting at y -100. For example, boxes 200 and 150 high sit at -100 and -300, and the
        // panel grows to 140 + 350 = 490.
        this.panel.height = 140;
        int top = -100;
        for (int i = 0; i < this.widgets.Count; i++)
        {
            Vector3 localPosition = this.widgets[i].transform.localPosition;
            localPosition.y = top;
            this.widgets[i].transform.localPosition = localPosition;
            top -= this.widgets[i].height;
            this.panel.height += this.widgets[i].height;
        }
        // Places the dialog half the manual screen height downward, plus 220, plus the panel
        // height, and keeps z. For example, a screen height of 1080 with a panel of 490 gives -540
        // + 220 + 490 = 170, so taller panels sit higher.
        base.DialogObject.transform.localPosition = new Vector3(0f, (AppEnvironment.GetManualScreenSize().y / -2f) + 220f + this.panel.height, base.DialogObject.transform.localPosition.z);
    }

    private void ShowChangeMapButton()
    {
        // The handler is assigned, not added, so repeated rebuilds leave one click handler on the
        // button.
        GameObject button = this.panel.GetChild(new object[] { "ButtonChangeMap" });
        button.SetActive(true);
        button.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.HandleButtonChangeMapPressed);
    }

    private UIWidget CreateKingdomOwnerBox()
    {
        // The owner block is shown only when the section exists, its OwnerFaction is not -1 and
        // equals ownerFaction, it has an ownerGuild, and ownerName is not empty. In every other
        // case the owner rows are hidden.
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxTempleOwner", this.panel.gameObject);
        UIWidget widget = box.GetComponent<UIWidget>();
        Continent continent = WorldMap.Current.FindContinent(this.cell.CityID);
        if ((continent.CurrentSection != null) && (continent.CurrentSection.OwnerFaction != -1) && (continent.CurrentSection.OwnerFaction == continent.CurrentSection.ownerFaction) && (continent.CurrentSection.ownerGuild != null) && !string.IsNullOrEmpty(continent.CurrentSection.ownerName))
        {
            // The guild tag row is hidden because the short code already appears in front of the
            // owner name through the ValueXSSSS format.
            box.GetChild(new object[] { "guild_tag" }).SetActive(false);
            box.GetChild<UILabel>(new object[] { "owner_title", "occupant_name", "label_name" }).text = string.Format(Localization.Get("ValueXSSSS"), continent.CurrentSection.ownerGuild.GuildShortCode, continent.CurrentSection.ownerName);
            box.GetChild<UISprite>(new object[] { "icon_faction" }).spriteName = Player.GetFactionSymbol(continent.CurrentSection.OwnerFaction);
            box.GetChild<UILabel>(new object[] { "icon_faction", "label_guild" }).text = Player.GetFactionName(continent.CurrentSection.OwnerFaction);
            UILabel guildLabel = box.GetChild<UILabel>(new object[] { "coa", "label_guild" });
            guildLabel.text = continent.CurrentSection.ownerGuild.GuildName;
            guildLabel.color = Color.white;
            EmblemView emblem = new EmblemView(box.GetChild(new object[] { "coa" }));
            emblem.SetEmblem(Emblem.FromPacked(continent.CurrentSection.ownerGuild.CoA));
            // Shows how long it has been since continent.Details.jos, on server time.
            box.GetChild<UILabel>(new object[] { "occupationsince_title", "label_guild" }).text = TextHelper.FormatDuration(ServerClock.GetServerNow() - continent.Details.jos);
            // Takes 64 off the prefab height for the hidden guild tag row. The fallback below
            // hides three rows and takes off 192, which is three times that 64.
            widget.height -= 64;
        }
        else
        {
            box.GetChild(new object[] { "owner_title" }).SetActive(false);
            box.GetChild(new object[] { "coa" }).SetActive(false);
            box.GetChild(new object[] { "icon_faction" }).SetActive(false);
            // The guild tag and occupation rows move up into the places of the hidden owner and
            // emblem rows; the positions are read from the inactive objects, whose transforms
            // still hold them.
            box.GetChild(new object[] { "guild_tag" }).transform.localPosition = box.GetChild(new object[] { "owner_title" }).transform.localPosition;
            box.GetChild(new object[] { "occupationsince_title" }).transform.localPosition = box.GetChild(new object[] { "coa" }).transform.localPosition;
            box.GetChild<UILabel>(new object[] { "occupationsince_title", "label_guild" }).text = TextHelper.FormatDuration(ServerClock.GetServerNow() - continent.Details.jos);
            widget.height -= 192;
        }
        if (GameSettings2.Current.HideKingdomAge)
        {
            // Hiding the occupation row takes a further 64 off the height, in either branch.
            box.GetChild(new object[] { "occupationsince_title" }).SetActive(false);
            widget.height -= 64;
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateGiftBox()
    {
        // Reuses the protection-duration prefab under a remaining-time title. The timer widgets
        // are filled once right away, and after registration OnUpdate refreshes them through
        // UpdateGiftTimer while no higher-priority branch applies.
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxProtectionDuration", this.panel.gameObject);
        box.GetChild<UILabel>(new object[] { "protectionduration_title", "info2" }).text = Localization.Get("label_TempleRemainingTime");
        this.timerSlider = box.GetChild<UISlider>(new object[] { "timeclock" });
        this.timerLabel = this.timerSlider.GetChild<UILabel>(new object[] { "label" });
        this.UpdateGiftTimer();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateMarchingArmyBox()
    {
        GameObject box = null;
        // Only the current player's own army shows its target coordinates in brackets, and a click
        // on the title focuses the map on that target. Other armies use a different prefab. Both
        // prefabs must provide a "timeclock" slider with a "label" child.
        if (this.cell.Army.IsOwnedBy(Player.Current))
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxProtectionDuration", this.panel.gameObject);
            box.GetChild<UILabel>(new object[] { "protectionduration_title", "info2" }).text = "[" + this.cell.Army.Target.Coords + "]";
            box.GetChild(new object[] { "protectionduration_title" }).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.HandleMarchingArmyPressed);
        }
        else
        {
            box = ResourceHelper.AddResourceChild(StringTable.igx(-474666178), this.panel.gameObject);
        }
        this.timerSlider = box.GetChild<UISlider>(new object[] { "timeclock" });
        this.timerLabel = this.timerSlider.GetChild<UILabel>(new object[] { "label" });
        // Filled once before registering, so the first frame already shows the right time.
        this.UpdateMarchTimer();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateTempleOccupiedBox()
    {
        // Fills the shared status box with the temple name, owner title and region title.
        return this.CreateTempleStatusBox(string.Format(Localization.Get("Text_TempleOccupied"), this.cell.Info.Name, this.cell.Info.TempleOwnerTitle, this.cell.Info.TempleRegionTitle));
    }

    private UIWidget CreateTempleProtectedByBox()
    {
        // Uses the section's temple name so the box shows which temple covers the cell.
        return this.CreateTempleStatusBox(TextHelper.FormatLocalized("Text_TempleProtectedBy", new object[] { this.cell.SectionTempleInfo.Name }));
    }

    private UIWidget CreateTempleStatusBox(string text)
    {
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxTempleStatus", this.panel.gameObject);
        UILabel label = box.GetChild<UILabel>(new object[] { "bg" });
        label.text = text;
        UIWidget widget = box.GetComponent<UIWidget>();
        // The box height follows the printed text height plus 72, so longer text gives a taller
        // box. For example, text printed 60 high gives a box 132 high, which RebuildLayout then
        // uses for stacking.
        widget.height = ((int) label.printedSize.y) + 72;
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateTempleProtectionBox()
    {
        // Reuses the contest prefab but, unlike the contest box, sets neither the wait text nor
        // the faction icon. UpdateTempleTimer writes the protection title, time and bar.
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxTempleContested", this.panel.gameObject);
        this.titleLabel = box.GetChild<UILabel>(new object[] { "title_prefix", "label_guild" });
        this.timerSlider = box.GetChild<UISlider>(new object[] { "timeclock" });
        this.timerLabel = this.timerSlider.GetChild<UILabel>(new object[] { "label" });
        this.UpdateTempleTimer();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateTempleContestBox()
    {
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxTempleContested", this.panel.gameObject);
        this.titleLabel = box.GetChild<UILabel>(new object[] { "title_prefix", "label_guild" });
        this.timerSlider = box.GetChild<UISlider>(new object[] { "timeclock" });
        this.timerLabel = this.timerSlider.GetChild<UILabel>(new object[] { "label" });
        // The wait text is set once here, while UpdateTempleTimer writes the title, time and bar
        // on every tick.
        box.GetChild<UILabel>(new object[] { "title_prefix", "bg" }).text = string.Format(Localization.Get("Text_TempleContestedWait"), this.cell.Info.Name);
        // An owner faction of -1 gets the generic faction icon prefab; any other faction gets its
        // own background.
        if (this.cell.OwnerFaction == -1)
        {
            box.GetComponent<UIPrefabLoader>().Prefab = "UIFactionIcon";
        }
        else
        {
            box.GetComponent<UIPrefabLoader>().Prefab = Player.GetFactionBackground(this.cell.OwnerFaction);
        }
        this.UpdateTempleTimer();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateCrystalResourceBox()
    {
        GameObject box = null;
        // Without an army, the plain prefab shows only the stock row. With an army, the army
        // prefab also provides the harvest and load widgets, so both parts of UpdateResourceInfo
        // have something to fill.
        if (this.cell.Army == null)
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfo", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_favor";
        }
        else
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfoArmy", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_favor";
            box.GetChild<UIPrefabLoader>(new object[] { "army_info" }).Prefab = "smallarmy";
            box.GetChild<UISprite>(new object[] { "army_info", "troop capacity" }).spriteName = "icon_cargo1";
            box.GetChild<UISprite>(new object[] { "army_info_detail", "troop capacity" }).spriteName = "icon_cargo1";
            this.loadLabel = box.GetChild<UILabel>(new object[] { "army_info_detail", "label" });
            this.loadSlider = box.GetChild<UISlider>(new object[] { "army_info_detail" });
            this.harvestLabel = box.GetChild<UILabel>(new object[] { "army_info", "label" });
            this.harvestTimeLabel = box.GetChild<UILabel>(new object[] { "army_info", "label_time" });
            this.harvestSlider = box.GetChild<UISlider>(new object[] { "army_info" });
        }
        this.amountLabel = box.GetChild<UILabel>(new object[] { "amount_title", "label" });
        // Filled once at creation. Registering only for owned cells matches OnUpdate, which
        // reaches UpdateResourceInfo only when HasOwner is true.
        this.UpdateResourceInfo();
        if (this.cell.HasOwner)
        {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateMithrilResourceBox()
    {
        GameObject box = null;
        // Same structure as the crystal box; only the icon, the army prefab and the bar sprites
        // differ.
        if (this.cell.Army == null)
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfo", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_mithril";
        }
        else
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfoArmy", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_mithril";
            box.GetChild<UIPrefabLoader>(new object[] { "army_info" }).Prefab = "smallarmy_crystal";
            box.GetChild<UISprite>(new object[] { "army_info", "troop capacity" }).spriteName = "custom_bar_7";
            box.GetChild<UISprite>(new object[] { "army_info_detail", "troop capacity" }).spriteName = "custom_bar_7";
            this.loadLabel = box.GetChild<UILabel>(new object[] { "army_info_detail", "label" });
            this.loadSlider = box.GetChild<UISlider>(new object[] { "army_info_detail" });
            this.harvestLabel = box.GetChild<UILabel>(new object[] { "army_info", "label" });
            this.harvestTimeLabel = box.GetChild<UILabel>(new object[] { "army_info", "label_time" });
            this.harvestSlider = box.GetChild<UISlider>(new object[] { "army_info" });
        }
        this.amountLabel = box.GetChild<UILabel>(new object[] { "amount_title", "label" });
        this.UpdateResourceInfo();
        if (this.cell.HasOwner)
        {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateGoldResourceBox()
    {
        GameObject box = null;
        if (this.cell.Army == null)
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfo", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_timbermill";
        }
        else
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfoArmy", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_timbermill";
            UIPrefabLoader loader = box.GetChild<UIPrefabLoader>(new object[] { "army_info" });
            // Unlike the other resource boxes, the gold box also moves and resizes the army prefab
            // loader to a 120 by 120 area offset by 24 and 10.
            loader.Offset.x = 24f;
            loader.Offset.y = 10f;
            loader.Width = loader.Height = 120;
            loader.Prefab = "smallarmy_mithril";
            box.GetChild<UISprite>(new object[] { "army_info", "troop capacity" }).spriteName = "icon_cargo2";
            box.GetChild<UISprite>(new object[] { "army_info_detail", "troop capacity" }).spriteName = "icon_cargo2";
            this.loadLabel = box.GetChild<UILabel>(new object[] { "army_info_detail", "label" });
            this.loadSlider = box.GetChild<UISlider>(new object[] { "army_info_detail" });
            this.harvestLabel = box.GetChild<UILabel>(new object[] { "army_info", "label" });
            this.harvestTimeLabel = box.GetChild<UILabel>(new object[] { "army_info", "label_time" });
            this.harvestSlider = box.GetChild<UISlider>(new object[] { "army_info" });
        }
        this.amountLabel = box.GetChild<UILabel>(new object[] { "amount_title", "label" });
        this.UpdateResourceInfo();
        if (this.cell.HasOwner)
        {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateGemResourceBox()
    {
        GameObject box = null;
        if (this.cell.Army == null)
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfo", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_gems";
        }
        else
        {
            box = ResourceHelper.AddResourceChild("NGUI/UIBoxResourceInfoArmy", this.panel.gameObject);
            box.GetChild<UISprite>(new object[] { "amount_title", "icon_resource" }).spriteName = "button_gems";
            UIPrefabLoader loader = box.GetChild<UIPrefabLoader>(new object[] { "army_info" });
            // The gem army prefab gets a 120 by 74 loader area.
            loader.Width = 120;
            loader.Height = 74;
            loader.Prefab = "smallarmy_gem";
            box.GetChild<UISprite>(new object[] { "army_info", "troop capacity" }).spriteName = "icon_cart_gems";
            box.GetChild<UISprite>(new object[] { "army_info_detail", "troop capacity" }).spriteName = "icon_cart_gems";
            this.loadLabel = box.GetChild<UILabel>(new object[] { "army_info_detail", "label" });
            this.loadSlider = box.GetChild<UISlider>(new object[] { "army_info_detail" });
            this.harvestLabel = box.GetChild<UILabel>(new object[] { "army_info", "label" });
            this.harvestTimeLabel = box.GetChild<UILabel>(new object[] { "army_info", "label_time" });
            this.harvestSlider = box.GetChild<UISlider>(new object[] { "army_info" });
        }
        this.amountLabel = box.GetChild<UILabel>(new object[] { "amount_title", "label" });
        this.UpdateResourceInfo();
        if (this.cell.HasOwner)
        {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateLootBox()
    {
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxLoot", this.panel.gameObject);
        // Three rows show crystal, mithril and gold, in the prefab order amount_2, amount_3 and
        // amount_1. Each shows 0 when the cell has no loot.
        box.GetChild<UILabel>(new object[] { "amount_2", "label" }).text = string.Format(Localization.Get("Text_HarvestAvi"), (this.cell.Loot != null) ? this.cell.Loot.Crystal : 0L);
        box.GetChild<UILabel>(new object[] { "amount_3", "label" }).text = string.Format(Localization.Get("Text_HarvestAvi"), (this.cell.Loot != null) ? this.cell.Loot.Mithril : 0L);
        box.GetChild<UILabel>(new object[] { "amount_1", "label" }).text = string.Format(Localization.Get("Text_HarvestAvi"), (this.cell.Loot != null) ? this.cell.Loot.Gold : 0L);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateCellInfoBox()
    {
        // The capture object keeps the faction so the icon's click handler can name it after this
        // method returns.
        FactionCapture capture = new FactionCapture();
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxCellInfo", this.panel.gameObject);
        box.GetChild<UILabel>(new object[] { "info1", "label_guild" }).text = this.cell.Continent.KingdomNameWithID;
        box.GetChild<UILabel>(new object[] { "info2", "label_guild" }).text = this.cell.Coords;
        capture.faction = this.cell.OwnerFaction;
        box.GetChild<UISprite>(new object[] { "info3" }).spriteName = Player.GetFactionBanner(capture.faction);
        box.GetChild<UILabel>(new object[] { "info3", "label_guild" }).text = string.Format(Localization.Get("ValueX"), this.cell.Zone);
        if (this.cell.Continent.IsUnderGuildWar && (this.cell.Section != null))
        {
            // During a guild war the sector layer is appended shown one lower, so Layer 3 appears
            // as 2.
            box.GetChild<UILabel>(new object[] { "info3", "label_guild" }).text += string.Format(Localization.Get("valueX"), Localization.Format("ValueX_LayerofSector", new object[] { this.cell.Section.Layer - 1 }));
        }
        box.GetChild<UISprite>(new object[] { "info4" }).spriteName = Player.GetFactionSymbol(capture.faction);
        // During a guild war the faction icon is hidden; otherwise it shows the faction background
        // and names the faction when pressed.
        if (this.cell.Continent.IsUnderGuildWar)
        {
            box.GetChild(new object[] { "icon" }).SetActive(false);
        }
        else
        {
            box.GetChild(new object[] { "icon" }).SetActive(true);
            box.GetChild<UIPrefabLoader>(new object[] { "icon" }).Prefab = Player.GetFactionBackground(capture.faction);
            box.GetEventListener(new object[] { "icon" }).onClick = new UIEventListener.VoidDelegate(capture.HandleFactionIconPressed);
        }
        // The homeland suffix appears only inside a homeland whose faction is the current player's
        // own.
        if (this.cell.IsInsideHomeland && (capture.faction == Player.Current.Faction))
        {
            box.GetChild<UILabel>(new object[] { "info4", "label_guild" }).text = string.Format(Localization.Get("txt_PlayerNameFactionR"), Player.GetFactionName(capture.faction), Localization.Get("Text_FactionHomeland"));
        }
        else
        {
            box.GetChild<UILabel>(new object[] { "info4", "label_guild" }).text = Player.GetFactionName(capture.faction);
        }
        // In element-resource guild-war mode, the fourth row is retitled through its localize key
        // and shows the section's contesting faction instead of the owner.
        if (this.cell.Continent.IsUnderGuildWar && this.cell.Continent.Details.IsElementResourceMode && (this.cell.Section != null))
        {
            box.GetChild<UILocalize>(new object[] { "info4", "txt_Name" }).key = "Title_TempleOwner";
            box.GetChild<UISprite>(new object[] { "info4" }).spriteName = Player.GetFactionSymbol(this.cell.Section.contestingFaction);
            box.GetChild<UILabel>(new object[] { "info4", "label_guild" }).text = Player.GetFactionName(this.cell.Section.contestingFaction);
        }
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreateLordBox()
    {
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxCellInfoLord", this.panel.gameObject);
        this.FillLordTile(box, this.cell.Lord);
        return box.GetComponent<UIWidget>();
    }

    private UIWidget CreatePlayerBox()
    {
        // The capture keeps both the box and this dialog, so the deferred lord reply can refill
        // the same box and reach the panel's clock.
        PanelCapture capture = new PanelCapture();
        capture.owner = this;
        capture.element = ResourceHelper.AddResourceChild("NGUI/UIBoxCellInfoPlayer", this.panel.gameObject);
        this.FillLordTile(capture.element, this.cell.Lord);
        if (!this.cell.Continent.IsUnderGuildWar)
        {
            // Outside a guild war, pressing the icon opens the territory of the cell's continent.
            capture.element.GetEventListener(new object[] { "icon" }).onClick = new UIEventListener.VoidDelegate(capture.HandlePlayerKingdomIconPressed);
        }
        // Only for type 1 cells whose lord is not cached and that are outside the tutorial: the
        // panel clock is shown, and a request is sent with the continent id and the cell's X and
        // Y. The reply handler hides the clock and refills the tile.
        if ((this.cell.Type == 1) && (this.cell.Lord != null) && !this.cell.Lord.IsCached && !this.cell.Continent.IsTutorial)
        {
            this.panel.GetChild(new object[] { "timeclock" }).SetActive(true);
            new GuildQueryRequest3().WithRequest(new LordInfoRequest { PlayerName = this.cell.Continent.Id, Season = this.cell.X, Count = this.cell.Y, Info = this.cell.Lord }).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(capture.HandleLordInfoReceived));
        }
        return capture.element.GetComponent<UIWidget>();
    }

    private UIWidget CreateTempleLordBox()
    {
        GameObject box = ResourceHelper.AddResourceChild("NGUI/UIBoxCellInfoTemple", this.panel.gameObject);
        this.FillLordTile(box, this.cell.Lord);
        // The banner and zone rows repeat the cell info box logic, including the layer shown one
        // lower during a guild war.
        int faction = this.cell.OwnerFaction;
        box.GetChild<UISprite>(new object[] { "info3" }).spriteName = Player.GetFactionBanner(faction);
        box.GetChild<UILabel>(new object[] { "info3", "label_guild" }).text = string.Format(Localization.Get("ValueX"), this.cell.Zone);
        if (this.cell.Continent.IsUnderGuildWar && (this.cell.Section != null))
        {
            box.GetChild<UILabel>(new object[] { "info3", "label_guild" }).text += string.Format(Localization.Get("valueX"), Localization.Format("ValueX_LayerofSector", new object[] { this.cell.Section.Layer - 1 }));
        }
        return box.GetComponent<UIWidget>();
    }

    /// <summary>
    /// Called when a box is created and again from the deferred lord reply, so it must overwrite
    /// every value it sets. Parts looked up by path are null-checked where the box may lack them;
    /// the info4 and coa parts are used without a check.
    /// </summary>
    private void FillLordTile(GameObject box, LordInfo info)
    {
        LordCapture capture = new LordCapture();
        capture.lord = info;
        GameObject occupant = box.GetChild(new object[] { "owner_title", "occupant_name" });
        if (occupant != null)
        {
            LordNameplate nameplate = new LordNameplate(occupant);
            nameplate.SetLordInfo(capture.lord);
            if (this.cell.Type == 8)
            {
                // NGUI's UILocalize sets a label's text from its key, so it is disabled here to
                // keep the temple owner title from being replaced.
                box.GetChild<UILocalize>(new object[] { "owner_title", "txt_Name" }).enabled = false;
                box.GetChild<UILabel>(new object[] { "owner_title", "txt_Name" }).text = this.cell.Info.TempleOwnerTitle + "Text_TempleOwnerTitlePart2";
            }
        }
        UIPrefabLoader factionIcon = box.GetChild<UIPrefabLoader>(new object[] { "icon" });
        if (factionIcon != null)
        {
            if (this.cell.Continent.IsUnderGuildWar)
            {
                factionIcon.gameObject.SetActive(false);
            }
            else
            {
                factionIcon.gameObject.SetActive(true);
                // A contested temple keeps whatever icon prefab it already has; every other case
                // gets the lord's medium faction icon.
                if ((this.cell.Type != 8) || !this.cell.IsTempleContested)
                {
                    factionIcon.Prefab = capture.lord.MediumFactionIcon;
                }
            }
        }
        UILabel kingdomLabel = box.GetChild<UILabel>(new object[] { "info1", "label_guild" });
        if (kingdomLabel != null)
        {
            kingdomLabel.text = capture.lord.Continent.KingdomNameWithID;
        }
        box.GetChild<UISprite>(new object[] { "info4" }).spriteName = capture.lord.FactionSymbol;
        box.GetChild<UILabel>(new object[] { "info4", "label_guild" }).text = capture.lord.FactionName;
        // The same element-resource override as in CreateCellInfoBox, so the fourth row shows the
        // contesting faction during that guild-war mode.
        if (this.cell.Continent.IsUnderGuildWar && this.cell.Continent.Details.IsElementResourceMode && (this.cell.Section != null))
        {
            box.GetChild<UILocalize>(new object[] { "info4", "txt_Name" }).key = "Title_TempleOwner";
            box.GetChild<UISprite>(new object[] { "info4" }).spriteName = Player.GetFactionSymbol(this.cell.Section.contestingFaction);
            box.GetChild<UILabel>(new object[] { "info4", "label_guild" }).text = Player.GetFactionName(this.cell.Section.contestingFaction);
        }
        if (occupant != null)
        {
            // Clicking the owner row opens the lord's profile, and the name set by the nameplate
            // is wrapped in brackets.
            box.GetChild(new object[] { "owner_title" }).GetEventListener().onClick = new UIEventListener.VoidDelegate(capture.HandlePlayerBoxPressed);
            UILabel nameLabel = box.GetChild<UILabel>(new object[] { "owner_title", "occupant_name", "label_name" });
            nameLabel.text = "[" + nameLabel.text + "]";
        }
        if (capture.lord.GuildInfo != null)
        {
            UILabel guildLabel = box.GetChild<UILabel>(new object[] { "coa", "label_guild" });
            guildLabel.text = capture.lord.GuildInfo.GuildName;
            guildLabel.color = Color.white;
            EmblemView emblem = new EmblemView(box.GetChild(new object[] { "coa" }));
            emblem.SetEmblem(Emblem.FromPacked(capture.lord.GuildInfo.CoA));
        }
        else
        {
            UILabel guildLabel = box.GetChild<UILabel>(new object[] { "coa", "label_guild" });
            guildLabel.text = Localization.Get("Text_NoGuild");
            // Without a guild, the label reads as no guild in light gray at 0.6 alpha, instead of
            // the white used for a guild name.
            guildLabel.color = new Color(GameViewHelper.GetLightGrayColor().r, GameViewHelper.GetLightGrayColor().g, GameViewHelper.GetLightGrayColor().b, 0.6f);
        }
        UILabel statLabel = box.GetChild<UILabel>(new object[] { "power", "label_guild" });
        if (statLabel != null)
        {
            // Power is converted with Player.ComputeLevel before it is formatted.
            statLabel.text = TextHelper.FormatLocalized("UI_AtlasIcon", new object[] { Player.ComputeLevel(capture.lord.Power) });
        }
        statLabel = box.GetChild<UILabel>(new object[] { "honorpoints", "label_guild" });
        if (statLabel != null)
        {
            // Honor gets group separators from the current culture; for example, 1234567 shows as
            // 1,234,567 with a comma separator.
            statLabel.text = capture.lord.Honor.ToString("#,0");
        }
    }

    public static MapCellDialog Show(MapCell cell, int layer)
    {
        // Creates the dialog from its prefab under the game's root object, passing the cell and
        // layer on as creation arguments.
        return UIDialog.CreateDialog<MapCellDialog>(GameViewHelper.GetRootObject(), "NGUI/UIDialogBoxCellInfo5", cell, layer);
    }

    private void HandleButtonChangeMapPressed(GameObject sender)
    {
        string title = this.cell.Name;
        // The title is the cell name. Type 19 uses the harvest-mine text and every other type the
        // detail text.
        string message = (this.cell.Type == 19) ? Localization.Get("Button_HarvestMine") : Localization.Get("label_Detail");
        MessageDialog4.Create(title, message);
    }

    private void HandleMarchingArmyPressed(GameObject sender)
    {
        // The army may have left the cell since the box was built, so a null army does nothing.
        if (this.cell.Army != null)
        {
            MainScene.FocusTileAt(this.cell.Army.Target.Continent, new Vector2((float) this.cell.Army.Target.X, (float) this.cell.Army.Target.Y));
        }
    }

    private sealed partial class FactionCapture
    {
        /// <summary>
        /// Copied from the cell when the info box is built, so later changes to the cell do not
        /// alter the faction named on click.
        /// </summary>
        internal int faction;

        public FactionCapture()
        {
        }

        /// <summary>
        /// Names the faction whose symbol was pressed.
        /// </summary>
        internal void HandleFactionIconPressed(GameObject go)
        {
            MessageDialog2.ShowMessage(Player.GetFactionName(faction));
        }
    }

    private sealed partial class PanelCapture
    {
        /// <summary>
        /// The player box that the lord reply refills; it stays the same object for the life of
        /// that layout.
        /// </summary>
        internal GameObject element;
        /// <summary>
        /// Gives the handlers access to the dialog's cell, panel and FillLordTile.
        /// </summary>
        internal MapCellDialog owner;

        public PanelCapture()
        {
        }

        /// <summary>
        /// Opens the territory of the kingdom the cell lies in.
        /// </summary>
        internal void HandlePlayerKingdomIconPressed(GameObject go)
        {
            TerritoryDialog.ShowFor(owner.cell.Continent, null);
        }

        /// <summary>
        /// Hides the clock and fills the lord's tile again from the fresh lord data.
        /// </summary>
        internal void HandleLordInfoReceived(MapCellResponse2 response, ManagedSocket socket)
        {
            // The clock is hidden on every reply, successful or not. The tile is refilled only on
            // success with a lord in the response.
            owner.panel.GetChild(new object[] { "timeclock" }).SetActive(false);
            if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Cell != null && response.Cell.Lord != null)
            {
                owner.FillLordTile(element, response.Cell.Lord);
            }
        }
    }

    private sealed partial class LordCapture
    {
        /// <summary>
        /// The lord whose tile was filled, kept for the profile click.
        /// </summary>
        internal LordInfo lord;

        public LordCapture()
        {
        }

        internal void HandlePlayerBoxPressed(GameObject go)
        {
            // Opens the profile of the lord captured when the tile was filled, including one
            // refilled from a server reply.
            LordProfileDialog.ShowForLord(lord);
        }
    }
}
