/*
 * Runs a blocking dialog where the player types a name, which an input indicator checks, and sends
 * it through one of two confirm-then-request flows. The confirm flow starts a two-minute cooldown,
 * stored as JSON in PlayerPrefs so it survives restarts. While the cooldown runs, a per-second
 * update callback shows the remaining time and disables a button. The rename flow sends the name
 * with the device id, the second input's value and device info, and holds a blocking dialog until
 * the reply. _InitializeDialog must look up the widgets before OnUpdate reads them.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed class NameChangeDialog : UIDialog, IUpdatable
{
    private InputStatusIndicator _inputCheckControl;
    
    /// <summary>
    /// Second text input; its value is sent as the Locale field of the rename request.
    /// </summary>
    private UIInput _inviteCode;
    
    private UISprite _buttonSprite;
    
    private UILabel _statusLabel;
    
    private Collider _buttonCollider;
    
    /// <summary>
    /// Cached cooldown end; null until first read from PlayerPrefs.
    /// </summary>
    private DateTime? _inviteTimer = null;
    
    public NameChangeDialog()
    {
    }
    
    protected DateTime GetCooldownEnd()
    {
        DateTime? inviteTimer = _inviteTimer;
        if (!inviteTimer.HasValue)
        {
            // With no saved value the default is now, so the cooldown reads as already over.
            SetCooldownEnd(JsonHelper.DeserializeGeneric<DateTime>(PlayerPrefs.GetString(StringTable.Get(-474624810), DateTime.UtcNow.ToJson())));
        }
        return _inviteTimer.Value;
    }
    
    protected void SetCooldownEnd(DateTime value)
    {
        // The field is set before OnUpdate because OnUpdate calls GetCooldownEnd; with the field
        // still null that path would call SetCooldownEnd again without end.
        _inviteTimer = new DateTime?(value);
        PlayerPrefs.SetString(StringTable.Get(-474624810), value.ToJson());
        OnUpdate();
        // Only a future end needs ticking; OnUpdate unregisters the callback once that time has
        // passed.
        if (value > DateTime.UtcNow)
        {
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
    }
    
    protected void _InitializeDialog()
    {
        _backgroundMode = UIDialog.BackgroundMode.Blocked;
        UIWidget child = this.DialogObject.GetChild<UIWidget>(StringTable.Get(-474625320));
        _inviteCode = child.GetChild<UIInput>(new string[]
        {
            StringTable.Get(-474624211)
        });
        _inputCheckControl = new InputStatusIndicator(child.GetChild<UIInput>(new string[]
        {
            StringTable.Get(-474624989)
        }));
        _inputCheckControl.AddListener(new InputStatusIndicator.StateListener(InviteCodeValidator));
        _buttonCollider = child.GetChild<Collider>(new string[]
        {
            StringTable.Get(-474624211),
            StringTable.Get(-474632034)
        });
        _buttonSprite = child.GetChild<UISprite>(new string[]
        {
            StringTable.Get(-474624211),
            StringTable.Get(-474632034)
        });
        _statusLabel = child.GetChild<UILabel>(new string[]
        {
            StringTable.Get(-474624211),
            StringTable.Get(-474632034),
            StringTable.Get(-474624785)
        });
        child.GetChild(new string[]
        {
            StringTable.Get(-474632034)
        }).GetEventListener().onClick = new UIEventListener.VoidDelegate(OnConfirmButtonClicked);
        child.GetChild(new string[]
        {
            StringTable.Get(-474631840)
        }).GetEventListener().onClick = new UIEventListener.VoidDelegate(OnRenameButtonClicked);
        // Draws the initial state after every widget field is set; this is also where the saved
        // cooldown is first read.
        OnUpdate();
    }
    
    protected override void _DestroyDialog()
    {
        // Stops the per-second callback so it no longer runs for this dialog after destruction.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        ResourceHelper.DestroyAndClear(ref _inputCheckControl);
    }
    
    public void OnUpdate()
    {
        bool flag = true;
        if (!this._isDisposed)
        {
            // While the end is still ahead, the button takes a different sprite and loses its
            // collider so clicks miss it, and the label counts down the remaining time.
            if (this.GetCooldownEnd() > DateTime.UtcNow)
            {
                _buttonSprite.spriteName = StringTable.Get(-474624883);
                if (_buttonCollider.enabled)
                {
                    _buttonCollider.enabled = false;
                }
                _statusLabel.text = string.Format(Localization.Get(StringTable.Get(-474624877)), TextHelper.FormatDuration(this.GetCooldownEnd() - DateTime.UtcNow));
                flag = false;
            }
            else
            {
                _statusLabel.text = Localization.Get(StringTable.Get(-474631862));
                _buttonSprite.spriteName = StringTable.Get(-474624671);
                if (!_buttonCollider.enabled)
                {
                    _buttonCollider.enabled = true;
                }
            }
            // flag stays true only when the cooldown is over, so ticking stops at that point.
            if (flag)
            {
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            }
        }
    }
    
    public static NameChangeDialog ShowDialog()
    {
        return UIDialog.CreateDialog<NameChangeDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474649251));
    }
    
    private static void InviteCodeValidator(InputStatusIndicator sender)
    {
        // Empty input is marked Error silently. Non-empty input passes through Verifying and ends
        // as Correct or Error by the filter on its trimmed lowercase form, with a notice shown on
        // Error.
        if (!string.IsNullOrEmpty(sender.GetInput().value))
        {
            sender.SetState(InputStatusIndicator.IndicatorState.Verifying);
            if (TextHelper.MatchesFilter(sender.GetInput().value.Trim().ToLower()))
            {
                sender.SetState(InputStatusIndicator.IndicatorState.Correct);
            }
            else
            {
                sender.SetState(InputStatusIndicator.IndicatorState.Error);
                MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474632113)));
            }
        }
        else
        {
            sender.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }
    
    private void OnConfirmButtonClicked(GameObject go)
    {
        // Both buttons require non-empty input already marked Correct; otherwise a notice appears
        // and no confirm dialog opens.
        if (!string.IsNullOrEmpty(this._inputCheckControl.GetInput().value) && this._inputCheckControl.GetState() == InputStatusIndicator.IndicatorState.Correct)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474625232)), string.Format(Localization.Get(StringTable.Get(-474625252)), this._inputCheckControl.GetInput().value)).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnConfirmMessageBoxResult));
        }
        else
        {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474632113)));
        }
    }
    
    private void OnRenameButtonClicked(GameObject go)
    {
        if (!string.IsNullOrEmpty(this._inputCheckControl.GetInput().value) && this._inputCheckControl.GetState() == InputStatusIndicator.IndicatorState.Correct)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474631910)), string.Format(Localization.Get(StringTable.Get(-474631706)), this._inputCheckControl.GetInput().value)).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnRenameMessageBoxResult));
        }
        else
        {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474632113)));
        }
    }
    
    private void OnConfirmMessageBoxResult(int code)
    {
        // Only code 0 proceeds; any other result does nothing.
        if (code == 0)
        {
            ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new SimpleRequest().WithRequest(new PlayerActionRequest
            {
                Title = this._inputCheckControl.GetInput().value.Trim().ToLower()
            });
            // Adding to the existing deferred handler keeps any handler already set.
            request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(OnResponseOfConfirmInvitationCode));
            // The cooldown starts at once, before any reply; 120000 ms is two minutes.
            this.SetCooldownEnd(DateTime.UtcNow.AddMilliseconds(120000.0));
            MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474625094)), this._inputCheckControl.GetInput().value));
        }
    }
    
    private void OnRenameMessageBoxResult(int code)
    {
        if (code == 0)
        {
            // The reply callback closes the blocking dialog whatever the response.
            BlockingDialog blockingDialog = BlockingDialog.CreateBlockingDialog();
            ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new ProfileQueryRequest2().WithRequest(new PlayerActionRequest
            {
                Key = AppEnvironment.GetDeviceId(),
                Title = this._inputCheckControl.GetInput().value.Trim().ToLower(),
                Locale = this._inviteCode.value,
                Filter = DeviceInfo.Collect()
            });
            ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback callback = delegate(CityOverviewResponse response, ManagedSocket socket)
            {
                ResourceHelper.DestroyAndClear(ref blockingDialog);
            };
            request.SetDeferredHandler(request.GetDeferredHandler() + callback);
        }
    }
    
    private void OnResponseOfConfirmInvitationCode(CityOverviewResponse response, ManagedSocket socket)
    {
        // A failed reply sets the end to now, which clears the cooldown so the player can retry.
        if (!BaseResponse.SUCCESS(response))
        {
            this.SetCooldownEnd(DateTime.UtcNow);
        }
    }
}
