/*
 * Runs the store service's initialize-then-login sequence and records its outcome. Initialize
 * starts it, and OnInitialized requests login right away. The failure callbacks store the state
 * and the error text, which are read through GetState and GetErrorMessage. A successful login sets
 * the state and invokes every registered callback with the user info.
 */
using System;
using System.Threading;
using AppStoresSupport;
using UnityEngine.Store;

public sealed partial class StoreLoginHandler : ILoginListener {
	[System.Diagnostics.DebuggerBrowsableAttribute( System.Diagnostics.DebuggerBrowsableState.Never )]
	private Action<UserInfo> loginCallback;

	/// <summary>
	/// Holds Initialized, the enum's first member, even before Initialize is called.
	/// </summary>
	private LoginState state;

	private String errorMessage;

	public  StoreLoginHandler() {
	}

	public  void AddLoginCallback(
		Action<UserInfo> callback
	) {
		Action<UserInfo> current = this.loginCallback;
		Action<UserInfo> previous;
		do
		{
			previous = current;
			// Stores the combined delegate only if the field still holds the value just read;
			// otherwise it retries with the newer value, so concurrent adds are not lost.
			current = Interlocked.CompareExchange( ref this.loginCallback, (Action<UserInfo>)Delegate.Combine( previous, callback ), previous );
		}
		while( current != previous );
	}

	public  void RemoveLoginCallback(
		Action<UserInfo> callback
	) {
		Action<UserInfo> current = this.loginCallback;
		Action<UserInfo> previous;
		do
		{
			previous = current;
			// The same retry loop as AddLoginCallback, used for removal.
			current = Interlocked.CompareExchange( ref this.loginCallback, (Action<UserInfo>)Delegate.Remove( previous, callback ), previous );
		}
		while( current != previous );
	}

	public  LoginState GetState() {
		return this.state;
	}

	public  String GetErrorMessage() {
		return this.errorMessage;
	}

	public  void Initialize(
		AppStoreSettings settings
	) {
		UnityEngine.Store.StoreService.Initialize( settings.getAppInfo(), this );
	}

	public  void OnInitialized () {
		this.state = LoginState.Initialized;
		// Login starts as soon as initialization succeeds.
		UnityEngine.Store.StoreService.Login( this );
	}

	public  void OnInitializeFailed (
		String aString
	) {
		this.state = LoginState.Failed;
		this.errorMessage = aString;
	}

	public  void OnLogin (
		UserInfo aInfo
	) {
		this.state = LoginState.Login;
		if( this.loginCallback != null ) {
			this.loginCallback( aInfo );
		}
	}

	public  void OnLoginFailed (
		String aString
	) {
		this.state = LoginState.Failed;
		this.errorMessage = aString;
	}

	public enum LoginState {
		Initialized,
		Failed,
		Login
	}
}
