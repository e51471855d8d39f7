using System.Collections.Generic;
using System.ComponentModel;

namespace Mineria.Data
{
	/// <summary>
	/// The property names of one or more PropertyChanged events. An event without a name means
	/// that every property changed, so the collection then contains any name.
	/// </summary>
	public class PropertyNameCollection
	{
		public PropertyNameCollection(PropertyChangedEventArgs e)
		{
			_all = string.IsNullOrEmpty(e.PropertyName);
			_names.Add(e.PropertyName ?? string.Empty);
		}

		/// <summary>
		/// True when any one of the names is in the collection.
		/// </summary>
		public bool Contains(params object[] names)
		{
			foreach (object name in names)
			{
				if (_all || _names.Contains(name as string))
				{
					return true;
				}
			}
			return false;
		}

		public void Merge(PropertyNameCollection other)
		{
			_all |= other._all;
			_names.UnionWith(other._names);
		}

		private HashSet<string> _names = new HashSet<string>();
		private bool _all;
	}
}
