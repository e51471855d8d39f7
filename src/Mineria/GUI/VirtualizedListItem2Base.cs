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
	public abstract class VirtualizedListItem2Base : UIControl, IVirtualizedListItem2 {

		private UIWidget _widget;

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
		public VirtualizedListItem2Base(string prefab, GameObject parent) : base ( prefab, parent ) {
			// The root UIWidget is fetched once, so the Item getter is only a field read; it is
			// null if the prefab root has no UIWidget.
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
				// Comparing by reference means setting the same object again does not re-subscribe
				// or redraw; changes to its contents come through PropertyChanged instead.
				if (!ReferenceEquals(_data, value)) {
					// Detach has to run before _data is replaced, because it unsubscribes from
					// whatever _data currently holds.
					_DetachEventListener();
					_data = value;
					_AttachEventListener();
					// _UpdateItem also runs when the value is null, so subclasses have to handle
					// null Data when an item goes back to the pool.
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
			// Clearing Data first unsubscribes from the entity, so a disposed item cannot be
			// called back by data that outlives it.
			Data = null;
			base._DisposeInternal();
		}

		/// <summary>
		/// Attaches the PropertyChanged listner to the underlying data
		/// </summary>
		protected void _AttachEventListener() {
			// Only ObservableEntity data is watched; any other data shows a snapshot until Data is
			// set again.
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

        public abstract void MeasureSize(object data);
        public abstract int Width { get; set; }
        public abstract int Height { get; set; }
	}
}
