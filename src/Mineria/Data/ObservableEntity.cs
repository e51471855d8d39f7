using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mineria.Data
{
	/// <summary>
	/// A model object that raises PropertyChanged when a property set through _SetProperty takes a
	/// different value. A clone starts with no listeners.
	/// </summary>
	public class ObservableEntity : CloneableObject, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public override object Clone()
		{
			ObservableEntity copy = (ObservableEntity)base.Clone();
			copy.PropertyChanged = null;
			return copy;
		}

		/// <summary>
		/// Stores value and raises PropertyChanged with name, unless value equals the stored one.
		/// </summary>
		protected void _SetProperty<T>(string name, ref T field, T value)
		{
			if (!object.Equals(field, value))
			{
				field = value;
				_NotifyPropertyChanged(name);
			}
		}

		/// <summary>
		/// _SetProperty that also disposes the value it replaces.
		/// </summary>
		protected void _SetPropertyAndDispose<T>(string name, ref T field, T value)
		{
			if (!object.Equals(field, value))
			{
				IDisposable old = field as IDisposable;
				_SetProperty(name, ref field, value);
				if (old != null)
				{
					old.Dispose();
				}
			}
		}

		/// <summary>
		/// _SetProperty under the calling property's name.
		/// </summary>
		protected void _SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			_SetProperty(name, ref field, value);
		}

		protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			_SetProperty(name, ref field, value);
		}

		/// <summary>
		/// Holds back PropertyChanged until the matching EndUpdate, which then raises one change
		/// without a name (every property) if anything changed in between. Pairs may nest.
		/// </summary>
		public void BeginUpdate()
		{
			_updateDepth++;
		}

		public void EndUpdate()
		{
			if (_updateDepth > 0 && --_updateDepth == 0 && _changedInUpdate)
			{
				_changedInUpdate = false;
				_NotifyPropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
			}
		}

		protected void _NotifyPropertyChanged(string name)
		{
			_NotifyPropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Passes on a change, keeping its sender and arguments.
		/// </summary>
		protected void _NotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_updateDepth > 0)
			{
				_changedInUpdate = true;
				return;
			}
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		private int _updateDepth;
		private bool _changedInUpdate;
	}
}
