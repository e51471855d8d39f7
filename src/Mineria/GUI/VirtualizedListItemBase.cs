using System;
using Mineria.GUI;
using UnityEngine;

namespace Mineria.GUI {
	/// <summary>
	/// Base class for creating a VirtualizedListItem.  Interfaces with
	/// UIControl to make creation of virtualized items easier.  Will
	/// automatically call _UpdateItem when the associated data changes
	/// (PropertyChangedEvent is called) as well as attaching a listener
	/// for when the data gets cleared out.
	/// </summary>
	public abstract class VirtualizedListItemBase : UIControl, IVirtualizedListItem {

		private UIWidget _widget;
		private UIButton _button;

		/// <summary>
		/// Keeps a reference to the associated Data object used for populating the
		/// item.  Mainly used for attaching / detaching event listener if the
		/// data gets set to null (used for pooling)
		/// </summary>
		private object _data;

		private int _index;
		private int _total;

		/// <summary>
		/// Constructor, calls base constructor with prefab and parent (will
		/// automatically create itself)
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="prefab"></param>
		public VirtualizedListItemBase(string prefab, GameObject parent) : base ( prefab, parent ) {
			// The root UIWidget is fetched once after the base class creates the prefab; it is
			// null if the root has no such widget.
			_widget = this.UIObject.GetComponent<UIWidget>();
		}

		/// <summary>
		/// Gets the UIWidget assocated with the item.  This is abstracted to make it easier
		/// to port no matter what the underlying widget type is.
		/// </summary>
		public UIWidget Item { 
			get { return _widget; }
		}

		/// <summary>
		/// Gets or sets the data used to populate the item
		/// </summary>
		public object Data { 
			get { return _data; }
			set {
				// Comparing by reference means setting the same instance again is a no-op, and
				// changes to its contents must arrive through PropertyChanged.
				if (!ReferenceEquals(_data, value)) {
					// Detach has to run while _data still holds the old object, otherwise the old
					// handler would stay attached.
					_DetachEventListener();
					_data = value;
					_AttachEventListener();
					// _UpdateItem is called for null too, so implementations must handle cleared
					// Data.
					_UpdateItem();
				}
			}
		}

		/// <summary>
		/// The index of the item in the list
		/// </summary>
		public int Index { 
			get { return _index; }
			set { 
				if (_index != value) {
					_index = value;
					_UpdateButton();
				}
			}
		}

		/// <summary>
		/// The total number of items in the full list that's being displayed
		/// </summary>
		public int Total { 
			get { return _total; }
			set { 
				if (_total != value) {
					_total = value;
					_UpdateButton();
				}
			}
		}

		/// <summary>
		/// Call this if you need any custom clean up to be performed and to
		/// get rid of the associated prefab object.  Detaches the event listener
		/// and sets the data to null.
		/// </summary>
		protected override void _DisposeInternal() {
			// Setting Data to null unsubscribes from the entity before the base disposal removes
			// the prefab.
			Data = null;
			base._DisposeInternal();
		}

		/// <summary>
		/// Attaches the PropertyChanged listner to the underlying data
		/// </summary>
		protected void _AttachEventListener() {
			// Subscribes only when the data is an ObservableEntity; other types are never watched
			// for changes.
			var entity = _data as Mineria.Data.ObservableEntity;
			if (entity != null) {
				entity.PropertyChanged += _HandlePropertyChanged;
			}
		}

		/// <summary>
		/// Detaches the PropertyChanged listener on the assocated data
		/// </summary>
		protected void _DetachEventListener() {
			var entity = _data as Mineria.Data.ObservableEntity;
			if (entity != null) {
				entity.PropertyChanged -= _HandlePropertyChanged;
			}
		}

		/// <summary>
		/// Property changed event handler for the data associated with this
		/// item, called when the underlying data changes.  Will call
		/// _UpdateItem by default.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void _HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			_UpdateItem();
		}

		/// <summary>
		/// Called when the Index or Total values change
		/// </summary>
		protected abstract void _UpdateButton();

		/// <summary>
		/// Called when the underlying Data changes, should call this yourself in
		/// the constructor as well
		/// </summary>
		protected abstract void _UpdateItem();
	}
}
