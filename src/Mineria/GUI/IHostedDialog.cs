/*
 * Content shown inside a hosting dialog, with a back action, a bool-returning back handler, and a
 * removal notice naming its replacement.
 */
using Mineria.Data;

namespace Mineria.GUI {

    public interface IHostedDialog {
        UIDialog Dialog { get; }
        IHostedDialogBackAction BackAction { get; }

        bool OnBack(IHostingDialog host);

        void OnRemoved(IHostingDialog host, IHostedDialog newDialog);
    }
}
