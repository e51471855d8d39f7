/*
 * Runs an account registration form with name, email, password and confirmation fields. Each field
 * is wrapped in an InputStatusIndicator whose state records whether its value passed checking.
 * Name and email changes are checked by server requests, and their callbacks set Correct or Error;
 * the password fields are checked locally. The send button sends a name request and starts a
 * two-minute cooldown kept in PlayerPrefs. While the cooldown runs, OnUpdate is registered once
 * per second to show the remaining time, and it enables the button again when the cooldown ends.
 * Registering needs every field in the Correct state, and a success stores the email as
 * secondaryId.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using UnityEngine;
using SH.Model;
using Mineria.Utils;
using Mineria.Data;

public sealed partial class RegistrationDialog : UIControl, IUpdatable
{
	private MainMenuDialog dialog;
	private InputStatusIndicator nameInput;
	private InputStatusIndicator emailInput;
	private InputStatusIndicator passwordInput;
	private InputStatusIndicator confirmPasswordInput;
	private UISprite sendButtonSprite;
	private UILabel sendButtonLabel;
	private Collider sendButtonCollider;
	/// <summary>
	/// Cached end of the send cooldown. It is null until GetCooldownEnd first reads it from
	/// PlayerPrefs.
	/// </summary>
	private DateTime? cachedCooldownEnd;
	public RegistrationDialog(GameObject gameObject, UIDialog dialog) : base(StringTable.igx(-474624367), gameObject)
	{
		this.dialog = dialog as MainMenuDialog;
		Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		UIWidget widget = UIObject.GetChild<UIWidget>(StringTable.igx(-474624897));
		widget.width = (int)(screenSize.x - 650);
		widget.transform.localPosition = new Vector3(-5, screenSize.y / 2 - 120, 0);
		nameInput = new InputStatusIndicator(widget.GetChild<UIInput>(StringTable.igx(-474624989)));
		nameInput.AddListener(OnNameChanged);
		// A stored referralCode, which a successful send sets, is placed in the name field and
		// marked Correct without a server check.
		if (!string.IsNullOrEmpty(Player.Current.referralCode))
		{
			nameInput.GetInput().value = Player.Current.referralCode;
			nameInput.SetState(InputStatusIndicator.IndicatorState.Correct);
		}
		sendButtonCollider = widget.GetChild<Collider>(StringTable.igx(-474624138), StringTable.igx(-474624505));
		sendButtonSprite = widget.GetChild<UISprite>(StringTable.igx(-474624138), StringTable.igx(-474624505));
		sendButtonLabel = widget.GetChild<UILabel>(StringTable.igx(-474624138), StringTable.igx(-474624505), StringTable.igx(-474624785));
		widget.GetChild(StringTable.igx(-474624138), StringTable.igx(-474624505)).GetEventListener().onClick = OnSendClicked;
		emailInput = new InputStatusIndicator(widget.GetChild<UIInput>(StringTable.igx(-474624162)));
		emailInput.AddListener(OnEmailChanged);
		passwordInput = new InputStatusIndicator(widget.GetChild<UIInput>(StringTable.igx(-474624211)));
		passwordInput.AddListener(OnPasswordChanged);
		confirmPasswordInput = new InputStatusIndicator(widget.GetChild<UIInput>(StringTable.igx(-474624204)));
		confirmPasswordInput.AddListener(OnConfirmPasswordChanged);
		widget.GetChild(StringTable.igx(-474624228), StringTable.igx(-474624505)).GetEventListener().onClick = OnRegisterClicked;
		// The first cooldown check loads any cooldown saved earlier. If that cooldown is still
		// running, the read also registers the per-second callback.
		OnUpdate();
	}
	protected DateTime GetCooldownEnd()
	{
		if (!cachedCooldownEnd.HasValue)
		{
			// When nothing is stored, the default is the current time, so no cooldown applies. The
			// value is written back through SetCooldownEnd.
			SetCooldownEnd(JsonHelper.DeserializeGeneric<DateTime>(PlayerPrefs.GetString(StringTable.igx(-474624025), DateTime.UtcNow.ToJson())));
		}
		return cachedCooldownEnd.Value;
	}
	protected void SetCooldownEnd(DateTime time)
	{
		cachedCooldownEnd = time;
		// Saved to PlayerPrefs so that the cooldown survives reopening the dialog.
		PlayerPrefs.SetString(StringTable.igx(-474624025), time.ToJson());
		OnUpdate();
		// Only a future time registers the once-per-second callback; OnUpdate unregisters it once
		// that time has passed.
		if (time > DateTime.UtcNow)
		{
			UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
		}
	}
	protected override void _DisposeInternal()
	{
		// Unregisters first, so no further OnUpdate call reaches the disposed controls.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		ResourceHelper.DestroyAndClear(ref nameInput);
		ResourceHelper.DestroyAndClear(ref emailInput);
		ResourceHelper.DestroyAndClear(ref passwordInput);
		ResourceHelper.DestroyAndClear(ref confirmPasswordInput);
		base._DisposeInternal();
	}
	private void ValidatePasswords()
	{
		if (!string.IsNullOrEmpty(passwordInput.GetInput().value))
		{
			passwordInput.SetState(InputStatusIndicator.IndicatorState.Verifying);
			// Passwords need at least 6 characters. A 5-character value, for example, sets Error
			// and shows a notice.
			if (!string.IsNullOrEmpty(passwordInput.GetInput().value) && passwordInput.GetInput().value.Length >= 6)
			{
				passwordInput.SetState(InputStatusIndicator.IndicatorState.Correct);
			}
			else
			{
				passwordInput.SetState(InputStatusIndicator.IndicatorState.Error);
				MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474624035)));
			}
		}
		else
		{
			passwordInput.SetState(InputStatusIndicator.IndicatorState.Error);
		}
		// Both fields are rechecked on every change to either one, so editing the password
		// rechecks the confirmation against it.
		if (!string.IsNullOrEmpty(confirmPasswordInput.GetInput().value))
		{
			confirmPasswordInput.SetState(InputStatusIndicator.IndicatorState.Verifying);
			if (!string.IsNullOrEmpty(confirmPasswordInput.GetInput().value) && confirmPasswordInput.GetInput().value == passwordInput.GetInput().value)
			{
				confirmPasswordInput.SetState(InputStatusIndicator.IndicatorState.Correct);
			}
			else
			{
				confirmPasswordInput.SetState(InputStatusIndicator.IndicatorState.Error);
				MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474624079)));
			}
		}
		else
		{
			confirmPasswordInput.SetState(InputStatusIndicator.IndicatorState.Error);
		}
	}
	public void OnUpdate()
	{
		// Protects against update callbacks that arrive after disposal.
		if (!_isDisposed)
		{
			if (GetCooldownEnd() > DateTime.UtcNow)
			{
				DisableSendButton();
				// Shows the time left; right after a send this counts down from 2 minutes.
				sendButtonLabel.text = TextHelper.FormatDuration(GetCooldownEnd() - DateTime.UtcNow);
			}
			else
			{
				EnableSendButton();
				sendButtonLabel.text = Localization.Get(StringTable.igx(-474632082));
				// Stops the per-second updates once the cooldown has passed.
				UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			}
		}
	}
	private void EnableSendButton()
	{
		sendButtonSprite.spriteName = StringTable.igx(-474624671);
		if (!sendButtonCollider.enabled)
		{
			sendButtonCollider.enabled = true;
		}
	}
	private void DisableSendButton()
	{
		sendButtonSprite.spriteName = StringTable.igx(-474624883);
		if (sendButtonCollider.enabled)
		{
			sendButtonCollider.enabled = false;
		}
	}
	private void OnNameChanged(InputStatusIndicator input)
	{
		NameSubmitContext context = new NameSubmitContext();
		context.Input = input;
		context.Owner = this;
		if (!string.IsNullOrEmpty(context.Input.GetInput().value))
		{
			context.Input.SetState(InputStatusIndicator.IndicatorState.Verifying);
			// Whitespace is stripped and written back into the field before filtering; the request
			// then sends the name trimmed and lowercased.
			context.Input.GetInput().value = MineriaExtensions.RemoveWhitespace(context.Input.GetInput().value);
			if (TextHelper.MatchesFilter(context.Input.GetInput().value.Trim().ToLower()))
			{
				var request = new LoginRequest2().WithRequest(new AccountRequestBody()
				{
					Title = nameInput.GetInput().value.Trim().ToLower()
				});
				// Adds this callback to any handler the request already has, rather than replacing
				// it.
				request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(context.OnResponse));
			}
			else
			{
				context.Input.SetState(InputStatusIndicator.IndicatorState.Error);
				MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474632113)));
			}
		}
		else
		{
			context.Input.SetState(InputStatusIndicator.IndicatorState.Error);
		}
	}
	private void OnSendClicked(GameObject sender)
	{
		// Sending is refused once secondaryId is set, which a successful registration does.
		if (Player.Current.secondaryId == null)
		{
			if (!string.IsNullOrEmpty(nameInput.GetInput().value) && TextHelper.MatchesFilter(nameInput.GetInput().value.Trim().ToLower()))
			{
				var request = new RegisterRequest().WithRequest(new PlayerActionRequest()
				{
					Title = nameInput.GetInput().value.Trim().ToLower()
				});
				request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(OnSendResponse));
				// The cooldown starts when the request is sent, and 120000 ms is 2 minutes.
				SetCooldownEnd(DateTime.UtcNow.AddMilliseconds(120000));
				MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474632148)));
			}
			else
			{
				MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474632113)));
			}
		}
		else
		{
			MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474624308)));
		}
	}
	private void OnEmailChanged(InputStatusIndicator input)
	{
		EmailSubmitContext context = new EmailSubmitContext();
		context.Input = input;
		context.Owner = this;
		if (!string.IsNullOrEmpty(context.Input.GetInput().value))
		{
			context.Input.SetState(InputStatusIndicator.IndicatorState.Verifying);
			context.Input.GetInput().value = MineriaExtensions.RemoveWhitespace(context.Input.GetInput().value);
			// The email is sent in the Region field; the callback only marks the field Correct or
			// Error.
			new CheckNameRequest().WithRequest(new PlayerActionRequest()
			{
				Region = context.Input.GetInput().value
			}).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));
		}
		else
		{
			context.Input.SetState(InputStatusIndicator.IndicatorState.Error);
		}
	}
	private void OnPasswordChanged(InputStatusIndicator input)
	{
		ValidatePasswords();
	}
	private void OnConfirmPasswordChanged(InputStatusIndicator input)
	{
		ValidatePasswords();
	}
	private void OnRegisterClicked(GameObject sender)
	{
		// Requires that no account is stored yet and that a referralCode exists, which a
		// successful send provides. Otherwise the click does nothing.
		if (Player.Current.secondaryId == null && Player.Current.referralCode != null)
		{
			// Fields are checked in form order, and only the first failing field produces a
			// notice.
			if (!string.IsNullOrEmpty(nameInput.GetInput().value) && nameInput.GetState() == InputStatusIndicator.IndicatorState.Correct)
			{
				if (!string.IsNullOrEmpty(emailInput.GetInput().value) && emailInput.GetState() == InputStatusIndicator.IndicatorState.Correct)
				{
					if (!string.IsNullOrEmpty(passwordInput.GetInput().value) && passwordInput.GetState() == InputStatusIndicator.IndicatorState.Correct)
					{
						if (!string.IsNullOrEmpty(confirmPasswordInput.GetInput().value) && confirmPasswordInput.GetState() == InputStatusIndicator.IndicatorState.Correct)
						{
							RegisterContext context = new RegisterContext();
							context.Owner = this;
							// The blocking dialog stays up until RegisterContext.OnResponse closes
							// it, whether the response succeeds or fails.
							context.Blocker = BlockingDialog.CreateBlockingDialog();
							// The email travels as Region and the password as Locale.
							var request = new ProfileQueryRequest().WithRequest(new PlayerActionRequest()
							{
								Region = emailInput.GetInput().value,
								Locale = passwordInput.GetInput().value
							});
							request.SetDeferredHandler(request.GetDeferredHandler() + new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(context.OnResponse));
						}
						else
						{
							MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474624079)));
						}
					}
					else
					{
						MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474624035)));
					}
				}
				else
				{
					MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474632192)));
				}
			}
			else
			{
				MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474632113)));
			}
		}
	}
	private void OnSendResponse(CityOverviewResponse response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response))
		{
			// Stores the trimmed, lowercased name. This allows OnRegisterClicked to proceed and
			// pre-fills the name the next time the dialog is built.
			Player.Current.referralCode = nameInput.GetInput().value.Trim().ToLower();
		}
		else
		{
			// Resetting the cooldown to now runs OnUpdate at once, which enables the send button
			// again and stops the per-second callback.
			SetCooldownEnd(DateTime.UtcNow);
		}
	}
	private sealed partial class NameSubmitContext
	{
		internal InputStatusIndicator Input;
		internal RegistrationDialog Owner;

		internal void OnResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
		{
			// Responses that arrive after the dialog is disposed are ignored, and the same check
			// is used for the email response.
			if (!Owner._isDisposed)
			{
				Input.SetState(BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error);
			}
		}
	}
	private sealed partial class EmailSubmitContext
	{
		internal InputStatusIndicator Input;
		internal RegistrationDialog Owner;

		internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			if (!Owner._isDisposed)
			{
				Input.SetState(BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error);
			}
		}
	}
	private sealed partial class RegisterContext
	{
		internal BlockingDialog Blocker;
		internal RegistrationDialog Owner;

		/// <summary>
		/// A success stores the account, which blocks sending and registering again.
		/// </summary>
		internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
		{
			Blocker.CloseDialog();
			if (BaseResponse.SUCCESS(response))
			{
				Player.Current.secondaryId = Owner.emailInput.GetInput().value;
			}
		}
	}
}
