using System;
using UnityEngine;

namespace Mineria.Data
{
	/// <summary>
	/// A script that ends like a DisposableObject: by Dispose, or at the latest when the engine
	/// destroys it (OnDestroy). _DisposeInternal runs once, while the game object still exists.
	/// </summary>
	public class DisposableMonoBehavior : MonoBehaviour, IDisposable
	{

		public void Dispose()
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				_DisposeInternal();
			}
		}

		protected virtual void OnDestroy()
		{
			Dispose();
		}

		protected virtual void _DisposeInternal()
		{
		}

		protected bool _isDisposed;
	}
}
