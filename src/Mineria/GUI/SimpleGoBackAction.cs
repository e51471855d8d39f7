using System;

namespace Mineria.GUI {

	/// <summary>
	/// Back action that rebuilds the dialog it was made for through a handler.
	/// </summary>
	public class SimpleGoBackAction : IHostedDialogBackAction {
		public delegate IHostedDialog CreateHostedDialogHandler(IHostingDialog host, IHostedDialog fromDialog);

		private CreateHostedDialogHandler _handler;
		private Type _dialogType;

		public SimpleGoBackAction(CreateHostedDialogHandler handler, Type dialogType) {
			_handler = handler;
			_dialogType = dialogType;
		}

		/// <summary>
		/// For a dialog that reopens itself on its own, outside the host.
		/// </summary>
		public SimpleGoBackAction(Func<IHostedDialog> show, Type dialogType)
			: this((host, from) => show(), dialogType) {
		}

		/// <summary>
		/// For a dialog that hosts itself in the host; the host's new dialog is the result.
		/// </summary>
		public SimpleGoBackAction(Action<IHostingDialog, Type> hostAgain, Type dialogType)
			: this((host, from) => { hostAgain(host, dialogType); return host.Hosted; }, dialogType) {
		}

		public Type DialogType {
			get { return _dialogType; }
		}

		public IHostedDialog GoBack(IHostingDialog host, IHostedDialog fromDialog) {
			return _handler != null ? _handler(host, fromDialog) : null;
		}

		public void Dispose() {
			_handler = null;
		}
	}
}
