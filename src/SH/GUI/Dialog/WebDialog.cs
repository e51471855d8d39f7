using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;
using Mineria.Data;

namespace SH.GUI.Dialog
{

  /// <summary>
  /// IHostedDialog showing a web page.  To be hosted with FullScreenDialog.
  /// </summary>
  public class WebDialog : UIDialog, IHostedDialog
  {
    /// <summary>
    /// Receives script from webview
    /// </summary>
    public event System.Action<string> OnScriptNotify
    {
      add { _event.Register( value ); }
      remove { _event.Unregister( value ); }
    }
    private DisposableEvent _event = new DisposableEvent();

    #region IHostedDialog methods

    /// <summary>
    /// Called when back is pressed and this is the top-most dialog being hosted by the specified host.
    /// </summary>
    public bool OnBack( IHostingDialog a_host )
    {
      //  user should not be able to back up on webview
      return true;
    }

    /// <summary>
    /// Called when this dialog is removed from the host.
    /// </summary>
    public void OnRemoved( IHostingDialog a_host, IHostedDialog a_dialog )
    {
      Dispose();
    }

    /// <summary>
    /// Gets the dialog
    /// </summary>
    /// <value>The dialog.</value>
    public UIDialog Dialog { get { return this; } }

    /// <summary>
    /// Gets the back action.
    /// </summary>
    /// <value>The back action.</value>
    public IHostedDialogBackAction BackAction { get {
      // The URL is copied into a local so the back action reopens the page this dialog was showing
      // when the action was built.
      string _backUrl = _url;
      return new SimpleGoBackAction( () =>
      {
        return WebDialog.Show( _backUrl );
      }, GetType() ); } }
    #endregion

    /// <summary>
    /// UniWebView object
    /// </summary>
    private UniWebView _uniWebView;
    private string _url;

    /// <summary>
    /// Initialize this dialog to display the specified url
    /// </summary>
    protected void _InitializeDialog( string a_url )
    {
      _url = a_url;
      // Idle detection is switched on while the page is open and switched off again in
      // _DestroyDialog, so the two calls must stay paired.
      ManagedSocket.SetIdleDetectionEnabled( true );
      // The top inset scales the host view's top offset from the manual design height to the real
      // screen height in pixels, so the page starts below the host's header.
      int _offsetTop = (int)( UniWebViewHelper.screenHeight * ( _host.ViewRect.y / AppEnvironment.GetManualScreenSize().y ));
      // A ten-unit margin in design space is scaled to screen pixels and rounded up, so it is at
      // least one pixel whenever the design height is positive.
      int _offsetBottom = Mathf.CeilToInt(UniWebViewHelper.screenHeight * ( 10/AppEnvironment.GetManualScreenSize().y ));
      
      _uniWebView = DialogObject.GetComponentInChildren<UniWebView>();
      _uniWebView.url = a_url;
      _uniWebView.autoShowWhenLoadComplete = true;
      _uniWebView.insets = new UniWebViewEdgeInsets( _offsetTop, _offsetBottom, _offsetBottom, _offsetBottom );
      _uniWebView.SetBackgroundColor( new Color(0f,0f,0f) );
      // Load is called last, after the URL, insets and background are set, so the first load
      // already uses them.
      _uniWebView.Load();
    }

    /// <summary>
    /// Called after the dialog is removed, to dispose any resources it needed.
    /// </summary>
    protected override void _DestroyDialog()
    {
      // The native view is hidden before the event is disposed, so nothing is left on screen once
      // the dialog is gone.
      _uniWebView.Hide();
      ManagedSocket.SetIdleDetectionEnabled( false );
      _event.Dispose();
      base._DestroyDialog();
    }

    /// <summary>
    /// Shows a web dialog with the specified url on the specified dialog host
    /// </summary>
    public static WebDialog Show( string a_url )
    {
      // An open full-screen host is reused, and a new one is shown only when none exists.
      IHostingDialog _fsd = UIDialog.GetFirstDialogOfType( typeof( FullScreenDialog ) ) as IHostingDialog;
      if( _fsd == null )
        _fsd = FullScreenDialog.ShowBlue();

      return Show( _fsd, a_url );
    }

    public static WebDialog Show( IHostingDialog _host, string a_url )
    {
      WebDialog _dialog = UIDialog.CreateDialog<WebDialog>( _host, "WebDialog", a_url );
      _host.HostDialog( _dialog );
      return _dialog;
    }
  }
}
