/*
 * Shows the city relocation status screen, which has one region per faction. Setup highlights the
 * player's faction region, places a count label over it and sends a LordInfoRequest. The reply,
 * handled by a closure holding the label and the dialog, fills in the count, sets the countdown
 * end and registers the dialog for the Second update stage. Each update redraws the time remaining
 * until the end passes, then hides the counter and unregisters. Teardown unregisters as well, so
 * no update reaches a destroyed dialog.
 */
using System;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed partial class RelocationDialog : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog, IUpdatable
{
    private InventorySlot _alert;
    private UILabel _relocateCounter;
    /// <summary>
    /// MinValue means no countdown. Every server time is at or past it, so the counter stays hidden
    /// until a reply sets a real end.
    /// </summary>
    private DateTime _relocateCounterEnd = DateTime.MinValue;

    #region Static Fields

    /// <summary>
    /// Created once and shared by all instances, so every BackAction reuses the same delegate to
    /// _Show.
    /// </summary>
    private static Mineria.GUI.SimpleGoBackAction.CreateHostedDialogHandler _sCreateHandler;
    private static UIEventListener.VoidDelegate _sPopOutHandler;

    #endregion //Static Fields

    #region Public Constructor

    public RelocationDialog()
    { }

    #endregion //Public Constructor

    #region IHostedDialog Members

    public bool OnBack(Mineria.GUI.IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog other)
    {
        // Being removed disposes the dialog outright. Returning to it goes through BackAction,
        // which builds a new instance via _Show.
        Dispose();
    }

    public Mineria.GUI.UIDialog Dialog
    {
        get
        {
            return this;
        }
    }

    public Mineria.GUI.IHostedDialogBackAction BackAction
    {
        get
        {
            if (_sCreateHandler == null)
            {
                _sCreateHandler = new Mineria.GUI.SimpleGoBackAction.CreateHostedDialogHandler(_Show);
            }
            // Each read returns a new action object that recreates the dialog through the cached
            // handler.
            return new Mineria.GUI.SimpleGoBackAction(_sCreateHandler, GetType());
        }
    }

    #endregion //IHostedDialog

    #region Protected Dialog Updating

    public void OnUpdate()
    {
        UpdateRelocateCounter();
    }

    private void _InitializeDialog()
    {
        RelocationDialogClosure closure = new RelocationDialogClosure();
        closure.owner = this;

        _host.Title = Localization.Get("CityStatus");
        _relocateCounter = DialogObject.GetChild<UILabel>("RelocateCountdown", "Counter");
        GameObject relocateCount = DialogObject.GetChild("RelocateCountdown");
        Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        closure.label = relocateCount.GetChild<UILabel>("RelocateCounter");

        switch (Player.Current.Faction)
        {
            case Faction.KLINGON:
                // The x positions are 1/8, 3/8, 5/8 and 7/8 of the screen width, the centers of
                // four quarter-width columns. At width 1600 the Romulan label sits at x=600. Any
                // other faction leaves the label at its prefab position and dims no region sprite.
                closure.label.transform.localPosition = new Vector3(screenSize.x / 8f, 72f, 0f);
                DialogObject.GetChild<UISprite>("Realm_Klingon", "detail").color = new Color32(255, 255, 255, 128);

                break;
            case Faction.ROMULAN:
                closure.label.transform.localPosition = new Vector3(screenSize.x / 8f * 3f, 72f, 0f);
                DialogObject.GetChild<UISprite>("Realm_Romulan", "detail").color = new Color32(255, 255, 255, 128);

                break;
            case Faction.COALITION:
                closure.label.transform.localPosition = new Vector3(screenSize.x / 8f * 5f, 72f, 0f);
                DialogObject.GetChild<UISprite>("Realm_Coalition", "detail").color = new Color32(255, 255, 255, 128);

                break;
            case Faction.FEDERATION:
                closure.label.transform.localPosition = new Vector3(screenSize.x / 8f * 7f, 72f, 0f);
                DialogObject.GetChild<UISprite>("Realm_Federation", "detail").color = new Color32(255, 255, 255, 128);

                break;
        }

        // All four regions share one handler. It ignores which region was clicked and only reports
        // whether the player may relocate.
        DialogObject.GetEventListener("Realm_Klingon").onClick = new UIEventListener.VoidDelegate(OnRealmClicked);
        DialogObject.GetEventListener("Realm_Romulan").onClick = new UIEventListener.VoidDelegate(OnRealmClicked);
        DialogObject.GetEventListener("Realm_Coalition").onClick = new UIEventListener.VoidDelegate(OnRealmClicked);
        DialogObject.GetEventListener("Realm_Federation").onClick = new UIEventListener.VoidDelegate(OnRealmClicked);

        UIEventListener popOut = DialogObject.GetEventListener("PopOut");
        // Static and made once, because _ShowPopOutInfo needs no instance.
        if (_sPopOutHandler == null)
        {
            _sPopOutHandler = new UIEventListener.VoidDelegate(_ShowPopOutInfo);
        }
        popOut.onClick = _sPopOutHandler;

        // The closure carries the label and owner, so the deferred handler can reach them after
        // the request returns.
        ServerRequest<LordInfoRequest, MapCellResponse2> request = new BattleStartRequest().WithRequest(new LordInfoRequest());
        // The closure's callback is combined with any handler already set, so both run when the
        // reply arrives.
        request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(closure.OnResponse));
    }

    /// <summary>
    /// Shows the time left until _relocateCounterEnd while it lies in the future on the server
    /// clock. Once it passes, the counter is hidden and per-frame updates stop.
    /// </summary>
    private void UpdateRelocateCounter()
    {
        if (!IsDisposed)
        {
            // For example, an end of 12:05:00 with server time 12:03:30 shows a 90-second span in
            // short format. The remaining time is recomputed on every tick.
            if (ServerClock.GetServerNow() < _relocateCounterEnd)
            {
                _relocateCounter.gameObject.SetActive(true);
                _relocateCounter.text = Localization.Format(StringTable.igx(-474664584), new object[] { TextHelper.FormatDurationAs(_relocateCounterEnd - ServerClock.GetServerNow(), TextHelper.DurationFormat.Short) });
            }
            else
            {
                _relocateCounter.gameObject.SetActive(false);
                // Stops the ticks once the countdown expires. A later successful reply would
                // register the dialog again.
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            }
        }
    }

    private void OnRealmClicked(GameObject go)
    {
        if (Player.Current.IsEligibleForRelocation)
        {
            MessageDialog2.ShowMessage(Localization.Get("RelocatedCityWarning"));
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get("Error_NoRelocateMove"));
        }
    }

    #endregion //Protected Dialog Updating

    #region Protected Destruction

    protected override void _DestroyDialog()
    {
        // Unregistered before teardown so the update manager no longer calls OnUpdate on this
        // dialog.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);

        ResourceHelper.DestroyAndClear(ref _alert);
        base._DestroyDialog();
    }

    #endregion //Protected Destruction

    #region Show Methods

    public static RelocationDialog ShowRelocationDialog()
    {
        SH.GUI.Dialog.FullScreenDialog dialog = SH.GUI.Dialog.FullScreenDialog.ShowRed();

        return CreateRelocationDialog(dialog);
    }

    public static RelocationDialog CreateRelocationDialog(Mineria.GUI.IHostingDialog host)
    {
        // Builds the dialog from its prefab and then hands it to the host. ShowRelocationDialog
        // supplies a new red full-screen host.
        var dialog = Mineria.GUI.UIDialog.CreateDialog<RelocationDialog>(host, "GUI/Map/CityStatusDialog");
        host.HostDialog(dialog);

        return dialog;
    }

    private static Mineria.GUI.IHostedDialog _Show(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog existing)
    {
        // existing is ignored. Unlike CreateRelocationDialog, this path does not call HostDialog.
        return Mineria.GUI.UIDialog.CreateDialog<RelocationDialog>(host, "GUI/Map/CityStatusDialog");
    }

    private static void _ShowPopOutInfo(GameObject go)
    {
        MessageDialog4.Create(Localization.Get(StringTable.igx(-474633635)), Localization.Get(StringTable.igx(-474664449)));
    }

    #endregion //Show Methods

    private sealed partial class RelocationDialogClosure
    {
        internal UILabel label;
        internal RelocationDialog owner;

        /// <summary>
        /// Runs on success and failure alike; a successful reply that finds the dialog open shows
        /// the player's realm count and starts the relocation countdown.
        /// </summary>
        internal void OnResponse(MapCellResponse2 response, ManagedSocket socket)
        {
            if (Mineria.Network.BaseResponse.SUCCESS(response) && !owner.IsDisposed)
            {
                // Counts is indexed by the player's faction. N0 adds group separators and drops
                // decimals, so 12345 shows as 12,345 under an English culture.
                label.text = response.Event.Counts[Player.Current.Faction].ToString("N0");
                owner._relocateCounterEnd = response.Event.Timestamp;
                UpdateManager.RegisterCallback(owner, UpdateManager.UpdateStage.Second);
            }
        }
    }
}
