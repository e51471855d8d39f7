/*
 * Shows a guild's region capacity and donation progress, and drives the donation button. It
 * refreshes every second through UpdateManager and again whenever the donation dialog pushes a
 * pending amount or status text through CurrentDonation. A pending donation is added to the
 * guild's experience to preview the region level it would reach. Cost, progress and button labels
 * all come from that level. Disposal unregisters the per-second callback.
 */
using System;
using SH.Model;
using SH.GUI.Dialog;
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;

public sealed class GuildData : UIControl, IUpdatable
{
    GuildDialog guild;
    bool _created;
    GameObject button;
    UISlider progress;
    UILabel btn_label;
    UILabel capacity;
    UILabel progress_label;
    UILabel region_capacity;
    UILabel capacity_free;
    /// <summary>
    /// Pending donation previewed by the dialog; 0 means the plain server values are used.
    /// </summary>
    int _delta;
    /// <summary>
    /// When not empty, this text replaces the button label after every refresh.
    /// </summary>
    string _overrideprogress;

    public GuildData(GameObject parent, GuildDialog dialog) : base("GuildData", parent)
    {
        this.guild = dialog;
        this.button = UIObject.GetChild("Donate");
        this.btn_label = this.button.GetChild<UILabel>("Label");
        this.progress = UIObject.GetChild<UISlider>("Progress");
        this.progress_label = this.progress.GetChild<UILabel>("Label");
        this.capacity = UIObject.GetChild<UILabel>("Capacity");
        this.region_capacity = UIObject.GetChild<UILabel>("RegionCapacity");
        this.capacity_free = UIObject.GetChild<UILabel>("CapacityFree");
        this.button.GetEventListener().onClick = this._OnDonateClick;
        UIObject.GetChild("Help").GetEventListener().onClick = ShowNoticeDialog;
        UIObject.GetChild("RegionHelp").GetEventListener().onClick = ShowNoticeDialog2;
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        // Fills every label once right away instead of waiting for the first per-second tick.
        this.OnUpdate();
    }

    void _OnDonateClick(GameObject go)
    {
        // The popup opens beside the button.
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(go.transform.position) / AppEnvironment.GetManualScale();
        // The button's screen point is divided by the manual UI scale to give the zero-size anchor
        // rectangle passed to the dialog.
        DonationDialog.Open(new Rect(pos.x, pos.y, 0, 0), this);
    }

    public Guild OwningGuild()
    {
        return this.guild.Data;
    }

    public int DonationValue()
    {
        return this._delta;
    }

    public void CurrentDonation(int value)
    {
        this._delta = value;
        this.OnUpdate();
    }

    public string StatusText()
    {
        return this._overrideprogress;
    }

    public void CurrentDonation(string value)
    {
        this._overrideprogress = value;
        this.OnUpdate();
    }

    /// <summary>
    /// With a pending donation and technology data, the level is the count reached in ItemGrid row
    /// 0 for experience plus donation; otherwise it is the guild's stored region level.
    /// </summary>
    int _getRegionLevel()
    {
        var info = this.guild.Data.GetTechnology(0);
        if (this.DonationValue() > 0 && info != null)
        {
            return ItemGrid.Current.CountReached(0, this.DonationValue() + info.experience);
        }
        return this.guild.Data.GuildRegionLevel;
    }

    public UnitTemplate CurrentRegion()
    {
        return ItemGrid.Current.GetEntry(0, this._getRegionLevel());
    }

    public UnitTemplate NextRegion()
    {
        // The next index is capped at row 0's length.
        return ItemGrid.Current.GetEntry(0, System.Math.Min(this._getRegionLevel() + 1, ItemGrid.Current.GetRowLength(0)));
    }

    public int CurrentCost()
    {
        // Integer division drops fractions, so a QuaternaryStat of 2500 gives a cost of 2.
        return this.CurrentRegion().QuaternaryStat / 1000;
    }

    public int NextCost()
    {
        return this.NextRegion().QuaternaryStat / 1000;
    }

    void _UpdateTitle()
    {
        string text = Localization.Format("G005", this.CurrentCost());
        // The "/next" part appears only when the next level raises the cost.
        if (this.CurrentCost() < this.NextCost())
        {
            text = text + "/" + Localization.Format("G005", this.NextCost());
        }
        this.capacity.text = text;
        this.region_capacity.text = Localization.Format("G015", this._getRegionLevel());
        this.capacity_free.text = string.Format("{0}/{1}", this.guild.Data.GuildRegionCount, this.CurrentCost());
        // Pale yellow while the region count is below the current cost, orange once it is reached
        // or exceeded.
        this.capacity_free.color = this.guild.Data.GuildRegionCount < this.CurrentCost() ? GameViewHelper.GetPaleYellowColor() : GameViewHelper.GetOrangeColor();
    }

    public void OnUpdate()
    {
        this._UpdateTitle();

        var info = this.guild.Data.GetTechnology(0);

        // Progress is measured within the current level. For example, experience 150 plus donation
        // 50, with a current cost of 100 and a next cost of 300, gives delta 100, total 200 and a
        // bar at 0.5.
        var delta = info.experience + this.DonationValue() - this.CurrentRegion().Cost;
        var total = this.NextRegion().Cost - this.CurrentRegion().Cost;
        // When the next level costs no more than the current one, the bar shows full and only the
        // current cost is printed.
        if (total > 0)
        {
            this.progress.value = (float)delta / total;
            this.progress_label.text = string.Format("{0}/{1}({2})", delta, total, Localization.Format("G007", this._getRegionLevel()));
        }
        else
        {
            this.progress.value = 1;
            this.progress_label.text = string.Format("{0}({1})", this.CurrentRegion().Cost, Localization.Format("G007", this._getRegionLevel()));
        }

        var now = ServerClock.GetServerNow();
        // Donation is open once the ready time is past: the button shows the cap against the
        // configured maximum, and otherwise it is grayed and shows the remaining wait.
        if (Player.Current.GuildDonationReady < now)
        {
            // Grayscale is switched only when it differs from the wanted state, so the
            // every-second refresh does not reapply it.
            if (button.IsGrayscale())
            {
                button.Grayscale(false);
            }
            this.btn_label.text = string.Format("{0}/{1}", Player.Current.GuildDonationCap, GameSettings2.Current.MaxNotifications);
        }
        else
        {
            if (!this.button.IsGrayscale())
            {
                this.button.Grayscale(true);
            }
            this.btn_label.text = Localization.Format("G099", TextHelper.FormatDuration(Player.Current.GuildDonationReady - now));
        }

        // Runs last, so the status text overrides either label set above.
        if (!string.IsNullOrEmpty(this._overrideprogress))
        {
            this.btn_label.text = this._overrideprogress;
        }
    }

    protected override void _DisposeInternal()
    {
        // Stops the per-second OnUpdate calls once this control is gone.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
    }

    static void ShowNoticeDialog(GameObject go)
    {
        MessageDialog4.Create(Localization.Get(StringTable.igx(-474641936)), Localization.Get(StringTable.igx(-474641957)));
    }

    static void ShowNoticeDialog2(GameObject go)
    {
        MessageDialog4.Create(Localization.Get(StringTable.igx(-474641936)), Localization.Get(StringTable.igx(-474641957)));
    }
}
