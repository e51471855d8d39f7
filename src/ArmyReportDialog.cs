/*
 * Side panel listing the player's active marches, one row per march, kept in step with the march
 * collection through its CollectionChanged event. _InitializeDialog subscribes to that event,
 * stretches the header sprite to screen height and parks the dialog just past the left edge. It
 * then builds the rows through RefreshList and queues a ToggleSlide that moves the panel into
 * view. RefreshList reuses, adds or disposes rows to match the march count, and re-expands the
 * remembered army if it is still listed. _DestroyDialog detaches the handler and disposes every
 * row before the base teardown.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed partial class ArmyReportDialog : UIDialog
{
    // Fields
    private int mMessageListV0;
    private Player mOwner;
    private Army mExpandedArmy;
    private UILabel mHeader;
    private UIScrollView mScrollViewMessageList;
    private List<ArmyListItem2> mReports;

    // Methods
    protected void _InitializeDialog(Player a)
    {
        // Shared by the toggle click handler and the deferred ToggleSlide call, so both see the
        // same screen size and header sprite for their position maths.
        DialogClosure box = new DialogClosure();
        box.Dialog = this;
        this.mOwner = a;
        // Paired with the removal in _DestroyDialog; without it the player's march list would keep
        // calling RefreshList on this dialog after it is gone.
        this.mOwner.Report.ActiveMarches.CollectionChanged += new EventHandler<CollectionChangedEventArgs>(this.OnReportsChanged);
        base._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        base._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        box.ScreenSize = AppEnvironment.GetManualScreenSize();
        box.HeaderSprite = this.DialogObject.GetChild<UISprite>(StringTable.igx(-474648822));
        ((UIWidget)box.HeaderSprite).height = (int)box.ScreenSize.y;
        // Starting x is the hidden position ToggleSlide also computes: a 1280-wide screen with a
        // 300-wide sprite gives -640 - 150 = -790.
        this.DialogObject.transform.localPosition = new Vector3((float)box.ScreenSize.x / -2 - ((UIWidget)box.HeaderSprite).width / 2, 0f, this.DialogObject.transform.localPosition.z);
        this.mHeader = this.DialogObject.GetChild<UILabel>(StringTable.igx(-474648826));
        this.mScrollViewMessageList = this.DialogObject.GetChild<UIScrollView>(StringTable.igx(-474624463));
        // Top y of the first row. For a 720-high screen: (int)(720 - 350) / 2 - 80 = 185 - 80 =
        // 105.
        this.mMessageListV0 = (int)(box.ScreenSize.y - 350.0) / 2 - 80;
        this.mReports = new List<ArmyListItem2>();
        // Must come after mReports and mMessageListV0 are set, since RefreshList reads both.
        this.RefreshList();
        MineriaExtensions.GetEventListener(this.DialogObject, StringTable.igx(-474648815)).onClick = new UIEventListener.VoidDelegate(box.OnToggleClicked);
        // Queued on the update loop instead of run now; the first toggle finds x at the hidden
        // position and slides the panel in.
        UpdateManager.BeginInvoke(new Action(box.ToggleSlide));
    }

    protected override void _DestroyDialog()
    {
        // Delegates built from the same instance method compare equal, so this removes the handler
        // added in _InitializeDialog.
        this.mOwner.Report.ActiveMarches.CollectionChanged -= new EventHandler<CollectionChangedEventArgs>(this.OnReportsChanged);
        for (int i = 0; i < this.mReports.Count; i++)
        {
            this.mReports[i].Dispose();
        }
        base._DestroyDialog();
    }

    private void OnReportsChanged(object sender, CollectionChangedEventArgs args)
    {
        this.RefreshList();
    }

    private void RefreshList()
    {
        // Header shows the active march count against MainCity.MaxMarchQueue through a
        // two-argument format string.
        this.mHeader.text = string.Format(StringTable.igx(-474632796), (object)this.mOwner.Report.ActiveMarches.Count, (object)this.mOwner.MainCity.MaxMarchQueue);
        // Surplus rows are taken from the front and disposed. The remaining rows are reassigned to
        // marches below, so a row object doesn't stay tied to one march.
        while (this.mReports.Count > this.mOwner.Report.ActiveMarches.Count)
        {
            ArmyListItem2 reportEntry = this.mReports[0];
            this.mReports.RemoveAt(0);
            reportEntry.Dispose();
        }
        // New rows are created under the scroll view, and each routes its clicks to ExpandItem.
        while (this.mReports.Count < this.mOwner.Report.ActiveMarches.Count)
        {
            ArmyListItem2 reportEntry2 = new ArmyListItem2(((Component)this.mScrollViewMessageList).gameObject);
            reportEntry2.AddClickListener(new ValueCallback<ArmyListItem2>(this.ExpandItem));
            this.mReports.Add(reportEntry2);
        }
        // Set on the first row whose army matches mExpandedArmy, so at most one row is re-expanded
        // per refresh.
        bool flag = false;
        for (int i = 0; i < this.mOwner.Report.ActiveMarches.Count; i++)
        {
            this.mReports[i].SetArmy(this.mOwner.Report.ActiveMarches[i]);
            // Rows stack downward 240 units apart: with mMessageListV0 at 105, row 0 sits at 105
            // and row 2 at -375.
            this.mReports[i].UIObject.transform.localPosition = new Vector3(0f, (float)(this.mMessageListV0 - 240 * i), 0f);
            if (!flag && this.mExpandedArmy != null && this.mExpandedArmy.ArmyID == this.mReports[i].GetArmy().ArmyID)
            {
                this.ExpandItem(this.mReports[i]);
                flag = true;
            }
        }
        // The remembered army is no longer among the marches (or none was expanded), so it is
        // forgotten and the highlight child is hidden.
        if (!flag)
        {
            this.mExpandedArmy = null;
            ((MonoBehaviour)this.mScrollViewMessageList).GetChild(new object[] { StringTable.igx(-474633952) }).SetActive(false);
        }
    }

    private void ExpandItem(ArmyListItem2 a)
    {
        // Stores the army rather than the row, because RefreshList may hand rows to different
        // marches and matches by ArmyID.
        this.mExpandedArmy = a.GetArmy();
        ((MonoBehaviour)this.mScrollViewMessageList).GetChild(new object[] { StringTable.igx(-474633952) }).SetActive(true);
        // The highlight child slides over 0.2 s to the clicked row's local position.
        TweenPosition.Begin(((MonoBehaviour)this.mScrollViewMessageList).GetChild(new object[] { StringTable.igx(-474633952) }), 0.2f, a.UIObject.transform.localPosition);
    }

    public static ArmyReportDialog ShowDialog(Player a)
    {
        // Creates the dialog under the game root with the player passed as the dialog argument.
        return UIDialog.CreateDialog<ArmyReportDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474648606), (object)a);
    }

    private sealed partial class DialogClosure
    {
        // Fields
        internal Vector2 ScreenSize;
        internal UISprite HeaderSprite;
        internal ArmyReportDialog Dialog;

        internal void OnToggleClicked(GameObject go)
        {
            ToggleSlide();
        }

        /// <summary>
        /// Slides the panel in from the left screen edge, or back out when it is in.
        /// </summary>
        internal void ToggleSlide()
        {
            // This runs from the update loop or a click, so the dialog may already be disposed.
            if (Dialog.IsDisposed)
            {
                return;
            }
            // Same off-screen x that _InitializeDialog set.
            float hidden = ScreenSize.x / -2 - ((UIWidget)HeaderSprite).width / 2;
            Vector3 position = Dialog.DialogObject.transform.localPosition;
            // Midpoint test. Left of hidden + w/2 moves the panel to hidden + w, one sprite width
            // into view; otherwise it goes back to hidden. With hidden -790 and w 300, -790 goes
            // to -490, and -490 (not below -640) returns to -790.
            position.x = position.x < hidden + ((UIWidget)HeaderSprite).width / 2 ? hidden + ((UIWidget)HeaderSprite).width : hidden;
            TweenPosition.Begin(Dialog.DialogObject, 0.2f, position);
        }
    }
}
