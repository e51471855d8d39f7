/*
 * Drives a rename panel with two rate-limited buttons: a name check that, once confirmed, starts a
 * two-minute cooldown kept in PlayerPrefs, and a name change that stays locked for
 * HistoryWindowHours after the last change time the server reports. The name field is validated by
 * an InputStatusIndicator listener, and each button acts only while that state is Correct, asking
 * for confirmation before it sends a request. OnUpdate repaints both buttons and countdowns: it
 * runs at construction, whenever the cooldown is set and each second while registered with
 * UpdateManager, and it unregisters itself once neither countdown is running.
 */
using System;
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;
using Mineria.Network;

public sealed partial class CooldownButtonControl : UIControl, IUpdatable
{
	/// <summary>
	/// Wraps the "e-mail" input that holds the requested name; its state gates both buttons.
	/// </summary>
	InputStatusIndicator nameIndicator;
	
	UIInput passwordInput;
    UISprite checkSprite;
    UILabel checkLabel;                          
    Collider checkCollider;
    /// <summary>
    /// Null until first read; GetCooldownEnd then loads it from PlayerPrefs.
    /// </summary>
    DateTime? cooldownEnd;
    UISprite changeSprite;
    UILabel changeLabel;
    Collider changeCollider;
	/// <summary>
	/// Filled from the server reply; while it holds the default zero ticks, the change button stays
	/// unlocked.
	/// </summary>
	DateTime lastChange;
	
	public CooldownButtonControl (GameObject parent, UIDialog dialog) : base("ci", parent)
	{
		Vector2 view = AppEnvironment.GetManualScreenSize();
		
		UIWidget body = UIObject.GetChild<UIWidget>("body");
		body.width = (int)(view.x - 580); // GUI Elements - margins
		// For example, a body 400 high on a 768-high screen gives y = (400 - 768 + 128) / -2 =
		// 120.
		body.transform.localPosition = new Vector3(0, (body.height - view.y + 128) / -2, 0); // 128 is the size of the header/title
		
		UIObject.GetChild<UILabel>("info").text = TextHelper.FormatLocalized("Changing name may affect leaderboard rankings. New name may be approved within {0}.", new object[] { GameSettings2.Current.HistoryWindowHours });
		
		passwordInput = body.GetChild<UIInput>("pwd");
		nameIndicator = new InputStatusIndicator(body.GetChild<UIInput>("e-mail"));
		nameIndicator.AddListener(ValidateName);
		checkCollider = body.GetChild<Collider>("pwd", "checker");
		checkSprite = body.GetChild<UISprite>("pwd", "checker");
	    checkLabel = body.GetChild<UILabel>("pwd", "checker", "Label");
	    body.GetChild("checker").GetEventListener().onClick = OnCheckClicked;
	    
	    changeCollider = body.GetChild<Collider>("btn-change");
	    changeSprite = body.GetChild<UISprite>("btn-change");
	    changeLabel = body.GetChild<UILabel>("btn-change", "Label");
	    body.GetChild("btn-change").GetEventListener().onClick = OnChangeClicked;
	    
	    // populating previous values
	    var request = new GuildSearchRequest().WithRequest(new PlayerActionRequest
	    {
			Key = AppEnvironment.GetDeviceId()
		});
		// OnInfoLoaded is added to the request's deferred handler; with it the last change time and
		// change timer are loaded.
		request.SetDeferredHandler(request.GetDeferredHandler() + OnInfoLoaded);
		
		// Paints both buttons right away from the current state.
		OnUpdate();
	}
	
	protected DateTime GetCooldownEnd ()
	{
		if(!cooldownEnd.HasValue)
		{
			// With nothing stored, the default is the current time, which counts as expired.
			// SetCooldownEnd assigns the field before calling OnUpdate, so the nested
			// GetCooldownEnd call does not come back here.
			SetCooldownEnd(JsonHelper.DeserializeGeneric<DateTime>(PlayerPrefs.GetString("name_check_cooldown", DateTime.UtcNow.ToJson())));
		}
		return cooldownEnd.Value;
	}
	protected void SetCooldownEnd (DateTime value)
	{
		cooldownEnd = value;
		PlayerPrefs.SetString("name_check_cooldown", value.ToJson());
		OnUpdate();
		// Only a future end needs per-second refreshes; OnUpdate unregisters once both countdowns
		// are over.
		if(value > DateTime.UtcNow)
			UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
	}
	
	protected override void _DisposeInternal ()
	{
		// Unregistering stops further per-second OnUpdate calls on this control.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		
		ResourceHelper.DestroyAndClear(ref nameIndicator);
		base._DisposeInternal();
	}
	
	public void OnUpdate()
	{
		bool stop = true;
		if(!_isDisposed)
		{
			if(GetCooldownEnd() > DateTime.UtcNow)
			{
				checkSprite.spriteName = "square_red";
				if(checkCollider.enabled)
					checkCollider.enabled = false;
				checkLabel.text = string.Format(Localization.Get("lbl_countdown_frmt"), TextHelper.FormatDuration(GetCooldownEnd() - DateTime.UtcNow));
				stop = false;
			}
			else
			{
				checkLabel.text = Localization.Get("lbl_click_here");
				checkSprite.spriteName = "butt_tickmark_s";
				if(!checkCollider.enabled)
					checkCollider.enabled = true;
			}
			// Zero ticks means no change time was loaded; otherwise the button stays locked while
			// the last change is more recent than HistoryWindowHours ago.
			if(lastChange.Ticks > 0 && lastChange > DateTime.UtcNow.AddHours(-GameSettings2.Current.HistoryWindowHours))
			{
				changeSprite.spriteName = "square_red";
				if(changeCollider.enabled)
					changeCollider.enabled = false;
				// Remaining lock time: with a 24-hour window and a change 20 hours ago, lastChange
				// - (now - 24h) gives 4 hours.
				changeLabel.text = string.Format(Localization.Get("lbl_countdown_frmt"), TextHelper.FormatDuration(lastChange - DateTime.UtcNow.AddHours(-GameSettings2.Current.HistoryWindowHours)));
				stop = false;
			}
			else
			{
				changeLabel.text = Localization.Get("lbl_change");
				changeSprite.spriteName = "butt_red";
				if(!changeCollider.enabled)
					changeCollider.enabled = true;
			}
			// Neither countdown is running, so per-second updates stop until SetCooldownEnd or
			// OnInfoLoaded registers again.
			if(stop)
				UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		}
	}
	/// <summary>
	/// Listener on the name indicator; empty input is marked Error without a notice.
	/// </summary>
	private static void ValidateName (InputStatusIndicator a)
	{
		if(!string.IsNullOrEmpty(a.GetInput().value))
		{
			a.SetState(InputStatusIndicator.IndicatorState.Verifying);
			// Whitespace is stripped from the field itself, so the cleaned name is what the user
			// sees and what the later requests read.
			a.GetInput().value = a.GetInput().value.RemoveWhitespace();
			// Reusing the current secondaryId, in any letter case, is rejected.
			if(string.Equals(Player.Current.secondaryId, a.GetInput().value, StringComparison.OrdinalIgnoreCase))
			{
				a.SetState(InputStatusIndicator.IndicatorState.Error);
				MessageDialog2.ShowNotice(Localization.Get("txt_prev_err"));
			}
			else if(TextHelper.MatchesFilter(a.GetInput().value.Trim().ToLower())) // Validated
			{
				a.SetState(InputStatusIndicator.IndicatorState.Correct);
			}
			else
			{
				a.SetState(InputStatusIndicator.IndicatorState.Error);
				MessageDialog2.ShowNotice(Localization.Get("txt_other_err"));
			}
		}
		else
			a.SetState(InputStatusIndicator.IndicatorState.Error);
	}
	/// <summary>
	/// Opens the confirmation only for a non-empty name whose indicator is Correct; anything else
	/// shows the generic error notice.
	/// </summary>
	private void OnCheckClicked (GameObject gameObject)
	{
		if(!string.IsNullOrEmpty(nameIndicator.GetInput().value) && nameIndicator.GetState() == InputStatusIndicator.IndicatorState.Correct)
		{
			ConfirmDialog2.CreateConfirmDialog(Localization.Get("txt_r_u_sure"), string.Format(Localization.Get("txt_the_name_is_not"), nameIndicator.GetInput().value)).AddSelectionHandler(OnCheckConfirmed);
		}
		else
		{
			MessageDialog2.ShowNotice(Localization.Get("txt_other_err"));
		}
	}
	/// <summary>
	/// Uses the same gate as OnCheckClicked but leads to the change confirmation.
	/// </summary>
	private void OnChangeClicked (GameObject gameObject)
	{
		if(!string.IsNullOrEmpty(nameIndicator.GetInput().value) && nameIndicator.GetState() == InputStatusIndicator.IndicatorState.Correct)
		{
			ConfirmDialog2.CreateConfirmDialog(Localization.Get("lbl_a_to_continue2"), string.Format(Localization.Get("txt_by_tapping_ok"), nameIndicator.GetInput().value)).AddSelectionHandler(OnChangeConfirmed);
		}
		else
		{
			MessageDialog2.ShowNotice(Localization.Get("txt_other_err"));
		}
	}
	
	private void OnInfoLoaded(CityOverviewResponse obj, ManagedSocket eh) { 
		if(BaseResponse.SUCCESS(obj))
		{
			// A successful reply's ServerTime becomes the last change time; a failed reply leaves
			// lastChange as it was.
			lastChange = obj.ServerTime;
			if(lastChange.Ticks > 0)
			{
				// Only a change inside the history window needs the per-second countdown.
				if(lastChange > DateTime.UtcNow.AddHours(-GameSettings2.Current.HistoryWindowHours))
				{
					UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
				}
			}
		} 
	}
	private void OnCheckConfirmed (int code)
	{ // lock name, their choice
		// Code 0 is taken as confirmation; any other code does nothing.
		if (code == 0) 
		{
			var request = new SimpleRequest().WithRequest(new PlayerActionRequest
				{
				Title = nameIndicator.GetInput().value.Trim().ToLower()
				});
			request.SetDeferredHandler(request.GetDeferredHandler() + OnCheckResponse);
			// The cooldown starts as soon as the check is sent, not when the reply arrives;
			// OnCheckResponse lifts it on failure.
			SetCooldownEnd(DateTime.UtcNow.AddMilliseconds(120000d)); // 2 minutes
			MessageDialog2.ShowMessage(string.Format(Localization.Get("txt_frmt_lock"), nameIndicator.GetInput().value));
		}
	}
	private void OnChangeConfirmed (int code)
	{ // confirmed, here we go
		if (code == 0) 
		{
			var context = new RequestContext();
			// The blocking dialog is kept in a RequestContext so that the response handler can
			// close it.
			context.Token = BlockingDialog.CreateBlockingDialog();
			// The name is sent trimmed and lowercased, the pwd input's value goes in Locale, and
			// DeviceInfo.Collect() fills Filter.
			var request = new ProfileQueryRequest2().WithRequest(new PlayerActionRequest
				{
				Key = AppEnvironment.GetDeviceId(),
				Title = nameIndicator.GetInput().value.Trim().ToLower(),
				Locale = passwordInput.value,
				Filter = DeviceInfo.Collect()
				});
			request.SetDeferredHandler(request.GetDeferredHandler() + context.OnChangeResponse);
		}
	}
	/// <summary>
	/// A failed check resets the cooldown end to now, and SetCooldownEnd repaints so that the check
	/// button is usable again.
	/// </summary>
	private void OnCheckResponse (CityOverviewResponse obj, ManagedSocket eh) { if(!BaseResponse.SUCCESS(obj)) { SetCooldownEnd(DateTime.UtcNow); } }
	
	private sealed partial class RequestContext
	{
		internal BlockingDialog Token;

		/// <summary>
		/// Closes the blocking dialog for any reply, whether it succeeded or failed.
		/// </summary>
		internal void OnChangeResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			Token.CloseDialog();
		}
	}
}
