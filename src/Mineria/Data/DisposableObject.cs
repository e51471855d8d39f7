using System;

namespace Mineria.Data
{
	/// <summary>
	/// Base of the objects that release something when they end. Dispose sets _isDisposed before
	/// _DisposeInternal runs, and runs it once only; later calls do nothing.
	/// </summary>
	public class DisposableObject : IDisposable
	{
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void Dispose()
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				_DisposeInternal();
			}
		}

		protected virtual void _DisposeInternal()
		{
		}

		protected bool _isDisposed;
	}
}
