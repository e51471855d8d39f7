/*
 * Shows a short message that is placed up the screen, hidden, faded in after 0.3 seconds, then
 * faded out from 2.5 seconds over 0.5 seconds and closed. Show closes the first WelcomeDialog it
 * finds before creating a new one.
 */
using UnityEngine;
using Mineria.Utils;
using Mineria.GUI;

namespace SH.GUI.Dialog
{
  /// <summary>
  /// WelcomeDialog.
  /// </summary>
  public class WelcomeDialog : UIDialog
  {
    /// <summary>
    /// Initializes the dialog.
    /// </summary>
    protected void _InitializeDialog( string a_message )
    {
      _backgroundMode = BackgroundMode.LightDismiss;

      Vector2 _rootVectors = AppEnvironment.GetManualScreenSize();
      // The y offset is the manual screen height divided by 3.5, e.g. 700 gives 200.
      DialogObject.transform.localPosition = new Vector3( 0,_rootVectors.y/3.5f, DialogObject.transform.localPosition.z);

      DialogObject.GetChild<UILabel>( "Label" ).text = a_message;
      DialogObject.SetActive( false );

      // Both delayed callbacks can fire after the dialog was closed, so each checks _isDisposed
      // before touching DialogObject.
      Mineria.Utils.UpdateManager.BeginInvoke( ()=>
      {
        if( _isDisposed )
          return;
       
        DialogObject.SetActive( true );
        TweenAlpha _tween = TweenAlpha.Begin( DialogObject, 0.3F, 1.0F );
        // Starting from 0 makes the fade begin fully transparent rather than at the current alpha.
        _tween.from = 0.0f;
      },0.3F );

      Mineria.Utils.UpdateManager.BeginInvoke( ()=>
      {
        if( _isDisposed )
          return;
        
        TweenAlpha _tween = TweenAlpha.Begin( DialogObject, 0.5F, 0.0F );
        // Closing waits for the fade-out to finish.
        _tween.AddOnFinished( new EventDelegate.Callback( ()=>
          {
            if( _isDisposed )
              return;
            CloseDialog();
          }));
      },2.5F );


    }
  

    /// <summary>
    /// Show the specified a_message
    /// </summary>
    public static WelcomeDialog Show( string a_message )
    {
      UIDialog _dialog = UIDialog.GetFirstDialogOfType( typeof(WelcomeDialog) );
      if( _dialog != null )
        _dialog.CloseDialog();

      return UIDialog.CreateDialog<WelcomeDialog>( GameViewHelper.GetRootObject(), "WelcomeDialog", a_message );
    }
  }
}
