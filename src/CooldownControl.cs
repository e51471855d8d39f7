/// <summary>
/// Drives two buttons in the "cd" panel from time values. The request button is locked with a
/// countdown while an end time stored in PlayerPrefs lies in the future. The submit button is
/// locked for GameSettings2.Current.HistoryWindowHours after a time taken from a server response.
/// OnUpdate redraws both buttons. It runs once at construction, after each SaveEndTime, and on
/// every Second-stage tick from UpdateManager until disposal.
/// </summary>
public sealed class CooldownControl : Mineria.GUI.UIControl, IUpdatable {
    private UISprite cooldownSprite;

    private UILabel cooldownLabel;

    private UnityEngine.Collider cooldownCollider;

    private UISprite submitSprite;

    private UILabel submitLabel;

    private UnityEngine.Collider submitCollider;

    private System.DateTime lastSubmitTime;

    private System.Nullable<System.DateTime> endTime;

    private static UIEventListener.VoidDelegate submitClickHandler;

    /// <summary>
    /// The locked button opens the account request, the submit button the submit dialog.
    /// </summary>
    public CooldownControl(UnityEngine.GameObject parent, Mineria.GUI.UIDialog dialog) : base("cd", parent) {
        UIWidget body = UIObject.GetChild<UIWidget>("body");
        cooldownCollider = body.GetChild<UnityEngine.Collider>("btn-request");
        cooldownSprite = body.GetChild<UISprite>("btn-request");
        cooldownLabel = body.GetChild<UILabel>("btn-request", "Label");
        body.GetChild("btn-request").GetEventListener().onClick = OnRequestClicked;
        submitCollider = body.GetChild<UnityEngine.Collider>("btn-submit");
        submitSprite = body.GetChild<UISprite>("btn-submit");
        submitLabel = body.GetChild<UILabel>("btn-submit", "Label");
        // The static handler is wrapped in a delegate once and cached in submitClickHandler for
        // every later instance.
        body.GetChild("btn-submit").GetEventListener().onClick = submitClickHandler ?? (submitClickHandler = OnSubmitClicked);
        // Loads the last submit time, as CooldownButtonControl loads its last change.
        ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new GuildSearchRequest().WithRequest(new PlayerActionRequest { Key = AppEnvironment.GetDeviceId() });
        // OnInfoLoaded is combined with any handler already set, so both run when the response
        // arrives.
        request.SetDeferredHandler(request.GetDeferredHandler() + OnInfoLoaded);
        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        // Draws the buttons at once instead of waiting for the first tick.
        OnUpdate();
    }

    private static void OnRequestClicked(UnityEngine.GameObject sender) {
        RequestDialog.Show();
    }

    /// <summary>
    /// On first use the end time is read from PlayerPrefs, defaulting to the current UTC time, so a
    /// missing key leaves the button unlocked. SaveEndTime sets the cache before calling OnUpdate,
    /// which calls back here, so that call finds a value and does not loop.
    /// </summary>
    protected System.DateTime GetEndTime() {
        System.Nullable<System.DateTime> cached = endTime;
        if (!cached.HasValue) {
            SaveEndTime(JsonHelper.DeserializeGeneric<System.DateTime>(UnityEngine.PlayerPrefs.GetString(StringTable.igx(-474624810), MineriaExtensions.ToJson(System.DateTime.UtcNow))));
        }
        return endTime.Value;
    }

    protected void SaveEndTime(System.DateTime time) {
        endTime = time;
        UnityEngine.PlayerPrefs.SetString(StringTable.igx(-474624810), MineriaExtensions.ToJson(time));
        this.OnUpdate();
    }

    protected override void _DisposeInternal() {
        // Unregisters from the same stage used in the constructor, so ticks stop after disposal.
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
    }

    public void OnUpdate() {
        if (!_isDisposed) {
            if (GetEndTime() > System.DateTime.UtcNow) {
                cooldownSprite.spriteName = StringTable.igx(-474624883);
                if (cooldownCollider.enabled) {
                    cooldownCollider.enabled = false;
                }
                cooldownLabel.text = string.Format(Localization.Get(StringTable.igx(-474624877)), TextHelper.FormatDuration(GetEndTime() - System.DateTime.UtcNow));
            } else {
                cooldownLabel.text = Localization.Get(StringTable.igx(-474625232));
                cooldownSprite.spriteName = StringTable.igx(-474624671);
                if (!cooldownCollider.enabled) {
                    cooldownCollider.enabled = true;
                }
            }
            // A default lastSubmitTime with zero ticks means no time was loaded and keeps the
            // button open. The remaining time is lastSubmitTime minus the cut-off of now less the
            // window: with a 24-hour window and a submit 20 hours ago, 4 hours are shown.
            if (lastSubmitTime.Ticks > 0L && lastSubmitTime > System.DateTime.UtcNow.AddHours(-GameSettings2.Current.HistoryWindowHours)) {
                submitSprite.spriteName = StringTable.igx(-474624883);
                if (submitCollider.enabled) {
                    submitCollider.enabled = false;
                }
                submitLabel.text = string.Format(Localization.Get(StringTable.igx(-474624877)), TextHelper.FormatDuration(lastSubmitTime - System.DateTime.UtcNow.AddHours(-GameSettings2.Current.HistoryWindowHours)));
            } else {
                submitLabel.text = Localization.Get(StringTable.igx(-474625039));
                submitSprite.spriteName = StringTable.igx(-474624649);
                if (!submitCollider.enabled) {
                    submitCollider.enabled = true;
                }
            }
        }
    }

    private void OnInfoLoaded(CityOverviewResponse response, ManagedSocket socket) {
        if (Mineria.Network.BaseResponse.SUCCESS(response)) {
            // On failure lastSubmitTime keeps its previous value.
            lastSubmitTime = response.ServerTime;
        }
    }

    private static void OnSubmitClicked(UnityEngine.GameObject sender) {
        ConfirmSubmitDialog.CreateSubmitDialog();
    }

    private sealed class CooldownContext {
        internal UILabel label;

        internal CooldownControl owner;

        public CooldownContext() {
        }

        private sealed class CooldownRefs {
            internal BlockingDialog target;

            internal CooldownControl.CooldownContext context;

            public CooldownRefs() {
            }
        }
    }
}
