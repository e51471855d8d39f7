/*
 * A container dialog with a title, title color, loading flag and view rectangle. It holds one
 * hosted dialog through Hosted. HostDialog replaces that dialog, and a dialog can be closed either
 * by instance or by type.
 */
using Mineria.Data;

namespace Mineria.GUI {

    public interface IHostingDialog {
        string Title {
          get; set;
        }
        UnityEngine.Color TitleColor {
          get; set;
        }
        bool IsLoading {
          get; set;
        }

        UnityEngine.Rect ViewRect {
          get;
        }
        UIDialog Dialog { get; }

        IHostedDialog Hosted {
          get;
        }

        void HostDialog(IHostedDialog dlg);
        void CloseHostedDialogOfType(System.Type t);
        void CloseHostedDialog(IHostedDialog dlg);
    }
}
