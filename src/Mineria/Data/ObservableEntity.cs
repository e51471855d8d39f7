using System.ComponentModel;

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

		protected void _NotifyPropertyChanged(string name)
		{
			_NotifyPropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Passes on a change, keeping its sender and arguments.
		/// </summary>
		protected void _NotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
