/*
 * Dialog that shows a number formatted onto its claim button, opened through Open with that
 * number; pressing the button closes the dialog and then calls every registered close listener.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using amc = StringTable;

sealed public class ResourceShortageDialog : UIDialog
{
    private Action _onClose;

	public void AddCloseListener(Action seen){
		// Listeners are combined into one multicast delegate, so a listener added twice runs
		// twice.
		this._onClose = (Action)Delegate.Combine(this._onClose, seen);
    }
    public void RemoveCloseListener(Action clear){
		this._onClose = (Action)Delegate.Remove(this._onClose, clear);
	}

    protected void _InitializeDialog(long xpAward)
    {
        // Tapping the blocked background dismisses the dialog without calling the close listeners.
        _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
        _position = DefaultPosition.Upper;
        MineriaExtensions.GetChild<UILabel>(DialogObject, amc.igx(-474659531), amc.igx(-474638029)).text = xpAward.ToString(amc.igx(-474631807));
		MineriaExtensions.GetEventListener(DialogObject, amc.igx(-474659531)).onClick = new UIEventListener.VoidDelegate(OnBtnClaim);
    }

	public static ResourceShortageDialog Open(long d){
		return ResourceShortageDialog.CreateDialog<ResourceShortageDialog>(GameViewHelper.GetRootObject(), amc.igx(-474659581), (object)d);
	}

	private void OnBtnClaim(UnityEngine.GameObject obj)
    {
		// With no listeners registered the press does nothing and the dialog stays open; otherwise
		// it closes first and the listeners run afterwards.
		if (_onClose != null)
        {
            CloseDialog();
            _onClose();
        }
    }
}
