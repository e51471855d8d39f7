/*
 * Disposable back step for a dialog type, returning the dialog shown next.
 */
namespace Mineria.GUI {

    public interface IHostedDialogBackAction : System.IDisposable {
        System.Type DialogType { get; }
        IHostedDialog GoBack(IHostingDialog host, IHostedDialog fromDialog);
    }

}
