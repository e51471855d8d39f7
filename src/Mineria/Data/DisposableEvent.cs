using System;
using System.Collections.Generic;

namespace Mineria.Data
{
	/// <summary>
	/// A list of handlers of any delegate type. Invoke calls each handler registered at that
	/// moment, in order, with the given arguments; Dispose drops them all.
	/// </summary>
	public class DisposableEvent : DisposableObject
	{
		public void Register(Delegate handler)
		{
			lock (_handlers)
			{
				_handlers.Add(handler);
			}
		}

		public void Unregister(Delegate handler)
		{
			lock (_handlers)
			{
				_handlers.Remove(handler);
			}
		}

		public void Invoke(params object[] args)
		{
			Delegate[] handlers;
			lock (_handlers)
			{
				handlers = _handlers.ToArray();
			}
			foreach (Delegate handler in handlers)
			{
				handler.DynamicInvoke(args);
			}
		}

		protected override void _DisposeInternal()
		{
			lock (_handlers)
			{
				_handlers.Clear();
			}
		}

		private List<Delegate> _handlers = new List<Delegate>();
	}
}
