using System;
using Mineria.Data;
using Mineria.Utils;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Mineria.GUI {

	/// <summary>
	/// Interface used by VirtualizedListView to create VirtualizedListItems
	/// </summary>
	public interface IVirtualizedItemFactory {
		IVirtualizedListItem Create(GameObject parent);
	}

	/// <summary>
	/// Interface used by VirtualizedListView to control items in the view
	/// </summary>
	public interface IVirtualizedListItem {
		UIWidget Item { get; }
		object Data { get; set; }
		int Index { get; set; }
		int Total { get; set; }
	}

	/// <summary>
	/// A NGUI based virtualized list view that will "recycle" items that are
	/// currently off screen and display them corresponding to the underlying
	/// data that is scrolled into view.  IVirtualizedItemFactory
	/// is used for creating the items in the view.  You must supply an IList
	/// type Data property to trigger the 
	/// list to be rebuilt / populated. There are a number of properties that
	/// must be set in order for the view to operate properly, see children
	/// properties for explanations.  Update will check if the view size has changed
	/// as well as if the scroll view has moved and then relay items in view if it
	/// has changed.  You must also have an UIDragScrollView for each item returned by
	/// the factory (its scroll view is assigned automatically)
	/// </summary>
	public class VirtualizedListView : DisposableMonoBehavior {

		/// <summary>
		/// The panel that renders the scroll view
		/// </summary>
		public UIPanel		    Panel;

		/// <summary>
		/// The underlying ScrollView to use for controlling the display, also used
		/// for populating the VirtualizedListItem with actual items
		/// </summary>
		public UIScrollView	    ScrollView;

		/// <summary>
		/// The primary container for listing the items in the view
		/// </summary>
		public UIWidget		    Container;

		/// <summary>
		/// Padding around the scroll view, left margin
		/// </summary>
		public float			LeftMargin;

		/// <summary>
		/// Padding around the scroll view, top margin
		/// </summary>
		public float			TopMargin;

		/// <summary>
		/// Padding around the scroll view, right margin
		/// </summary>
		public float			RightMargin;

		/// <summary>
		/// Padding around the scroll view, bottom margin
		/// </summary>
		public float			BottomMargin;

		/// <summary>
		/// Because most horizontal list items have to account for the size for children within
		/// gameobject containers we need to have a way to specify the size of the item and the
		/// width of the item without actually rendering the object which we do not know the size
		/// of until it's at runtime and the data is populated.  Only used when the scrtoll view
		/// is moving horizontally
		/// </summary>
		public float			ItemHeight;

		/// <summary>
		/// Because most horizontal list items have to account for the size for children within
		/// gameobject containers we need to have a way to specify the size of the item and the
		/// height of the item without actually rendering the object which we do not know the size
		/// of until it's at runtime and the data is populated.  Only used when the scrtoll view
		/// is moving vertically
		/// </summary>
		public float			ItemWidth;

		/// <summary>
		/// Used when you want to have a space at the bottom of the list view (padding)
		/// will increase the miimum size required for the view.  This is a fixed vertical
		/// distance.
		/// </summary>
		public float			BottomPadding;

		private DisposableEvent _OnEndIndexChanged = new DisposableEvent();
		private int						_EndIndex;
		private IVirtualizedItemFactory	_factory;
		private Vector2						_size;
		private float						_viewOffset;
		private Dictionary<int, IVirtualizedListItem>  _mapItems;
		private IList								_rgData;

		public VirtualizedListView() {
			_mapItems = new Dictionary<int, IVirtualizedListItem>();
			// Going through the Data setter subscribes to the initial empty list; the layout call
			// is skipped until Container is set.
			Data = new ObservableList<object>();
		}

		/// <summary>
		/// Event called when the EndIndex value changes
		/// </summary>
		public event Action OnEndIndexChanged {
			add { _OnEndIndexChanged.Register(value); }
			remove { _OnEndIndexChanged.Unregister(value); }
		}

		/// <summary>
		/// Gets the index of the last active item in the view
		/// </summary>
		public int EndIndex { get { return _EndIndex; } }

		/// <summary>
		/// Updates the value of EndIndex and calls OnEndIndexChanged if it actually
		/// changed
		/// </summary>
		/// <param name="idx"></param>
		private void _UpdateEndIndex(int idx) {
			if (idx != _EndIndex) {
				_EndIndex = idx;
				_OnEndIndexChanged.Invoke();
			}
		}

		/// <summary>
		/// Sets the VirtualizedListItem for generating items inside of the view
		/// </summary>
		public IVirtualizedItemFactory Factory {
			get { return _factory; }
			set {
				if (!ReferenceEquals(_factory, value)) {
					if (_factory != null) {
						// Items are disposed, not kept, when the factory changes, so items from
						// the old factory are never shown again.
						_ReleaseItem(_mapItems.Values);
						_mapItems.Clear();
					}
					_factory = value;
					if (_factory != null) {
						_UpdateItemInView();
					}
				}
			}
		}

		/// <summary>
		/// Sets the available size that the view can display within the parent
		/// </summary>
		public Vector2 ViewSize {
			get { return _size; }
			set {
				if (_size != value) {
					_size = value;
					_AdjustContainerSize();
				}
			}
		}

		/// <summary>
		/// Returns the offset the scrollview is, this is different depending
		/// on what type of UIScrollView is being used (vertical or horizontal)
		/// and will return the corresponding value
		/// </summary>
		private float _panelOffset { get {
			// Distance scrolled from the top-left of the clip region; vertical scrolling makes
			// this negative, which the index math negates.
			Vector2 offset	= Panel.transform.InverseTransformPoint(Container.transform.position);
			Vector2 halfSize = Panel.GetViewSize() / 2;
			
			offset.x = halfSize.x + (offset.x - Panel.baseClipRegion.x) + Panel.clipOffset.x;
			offset.y = halfSize.y - (offset.y - Panel.baseClipRegion.y) + Panel.clipOffset.y;
			
			return (ScrollView.movement == UIScrollView.Movement.Vertical) ? offset.y : offset.x;
		}}

		/// <summary>
		/// Minimum size required to fill the view
		/// </summary>
		private Vector2 _minPanelSize { get {
				Vector2 offset	= Panel.transform.InverseTransformPoint(Container.transform.position);
				// Lower bound on container size, so a short list still spans the panel: half the
				// view, shifted by the container's place in the clip region, minus 10, floored at
				// 0.
				Vector2 newsize = ViewSize / 2;
				newsize.y		+= (offset.y - Panel.baseClipRegion.y);
				newsize.x		-= (offset.x - Panel.baseClipRegion.x);
                newsize.y       = Math.Max(0, newsize.y - 10);
                newsize.x       = Math.Max(0, newsize.x - 10);
                return newsize;
			}
		}

		/// <summary>
		/// Gets or sets the underlying data, this should be an ObservableList
		/// for automatically updating the view
		/// </summary>
		public IList Data {
			get { return _rgData; }
			set {
				if (!ReferenceEquals(_rgData, value)) {
					if (_rgData != null) {
						var observable = _rgData as INotifyCollectionChanged;
						if (observable != null) {
							observable.CollectionChanged -= _HandleCollectionChanged;
						}
					}
					_ReleaseItem(_mapItems.Values);
					_mapItems.Clear();

					// Null is replaced by an empty list, so _rgData stays non-null for the index
					// math.
					_rgData = value ?? new ObservableList<object>();

					if (_rgData != null) {
						var observable = _rgData as INotifyCollectionChanged;
						if (observable != null) {
							observable.CollectionChanged += _HandleCollectionChanged;
						}
					}

					_AdjustContainerSize();
				}
			}
		}

		public void Reset() {
			Data = null;
			ScrollView.ResetPosition();
			ScrollView.RestrictWithinBounds(true);		
		}

		protected override void _DisposeInternal() {
			_OnEndIndexChanged.Dispose();
			if (_rgData != null) {
				var observable = _rgData as INotifyCollectionChanged;
				if (observable != null) {
					observable.CollectionChanged -= _HandleCollectionChanged;
				}
				_rgData = null;
			}

			if (_mapItems != null) {
				_ReleaseItem(_mapItems.Values);
				_mapItems.Clear();
			}
		}

		private void Start() {
			ViewSize = new Vector2(Panel.width, Panel.height);
			_viewOffset = _panelOffset;
		}

		private void Update() {
			if (!_isDisposed) {
				if (ViewSize.y != Panel.height || ViewSize.x != Panel.width) {
					ViewSize = new Vector2(Panel.width, Panel.height);
				}
				else if (_viewOffset != _panelOffset) {
					// A full relayout happens only when the visible index range actually changes.
					if (_GetStartIndex(_viewOffset) != _GetStartIndex(_panelOffset) || _GetEndIndex(_viewOffset) != _GetEndIndex(_panelOffset)) {
						_UpdateItemInView();
					}
				}
			}
		}

		/// <summary>
		/// collectionchanged event handler for when the underlying observable data changes
		/// will update the view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _HandleCollectionChanged(object sender, CollectionChangedEventArgs e) {
			// Deferred through UpdateManager, so the relayout runs on the update loop rather than
			// inside the list's event.
			UpdateManager.BeginInvoke(() => {
				_AdjustContainerSize();
			});
		}

		/// <summary>
		/// Called when the underlying data changes or the view size changes to
		/// update any properties within the view that are relevent
		/// </summary>
		private void _AdjustContainerSize() {
			if (!_isDisposed && !object.Equals(Container, null) && Container && _rgData != null) {
				switch (ScrollView.movement) {
					case UIScrollView.Movement.Vertical:
						Container.width		= (int)_size.x;
						// BottomPadding is subtracted from the minimum, not added; the content
						// length is ItemHeight times Count plus the top and bottom margins. For
						// example, 10 items of 80 with margins 10 and 10 give 820.
						Container.height	= (int)Math.Max(_minPanelSize.y - BottomPadding, (ItemHeight * _rgData.Count) + TopMargin + BottomMargin);
						break;
					case UIScrollView.Movement.Horizontal:
						Container.height	= (int)_size.y;
						Container.width		= (int)Math.Max(_minPanelSize.x, (ItemWidth * _rgData.Count) + LeftMargin + RightMargin);
						break;
				}

				_UpdateItemInView();
                WidgetLayoutHelper.ResetAnchors(ScrollView.gameObject);
			}
		}

		/// <summary>
		/// Primary method for updating what items are "in view" and making sure
		/// the factory is generating the right items for the right index.  Initially
		/// did the index varification in the update loop but rather relying on the
		/// associated ScrollView events for what items are in view
		/// </summary>
		private void _UpdateItemInView() {
			_viewOffset = _panelOffset;
			int idxStart = _GetStartIndex(_viewOffset);
			int idxEnd = _GetEndIndex(_viewOffset);
			_UpdateEndIndex(idxEnd);
			var rgMarkRemove = new List<int>();
			foreach (var key in _mapItems.Keys) {
				if (key < idxStart || key > idxEnd || key < 0 || key >= _rgData.Count) {
					rgMarkRemove.Add(key);
				}
			}
			// Unlike the badge view, this list keeps no pool between calls: items that go off
			// screen are reused only within this pass, and leftovers are disposed at the end.
			var rgAvailable = new List<IVirtualizedListItem>();
			for (int i = 0; i < rgMarkRemove.Count; i++) {
				var key = rgMarkRemove[i];
				rgAvailable.Add(_mapItems[key]);
				_mapItems.Remove(key);
			}

			for (int i = idxStart; i <= idxEnd; i++) {
				if (0 <= i && i < _rgData.Count) {
					IVirtualizedListItem item = null;
					if (!_mapItems.TryGetValue(i, out item)) {

						if (rgAvailable.Count > 0) {
							item = rgAvailable[0];
							rgAvailable.RemoveAt(0);
						} else if (_factory != null) {
							item = _factory.Create(Container.gameObject);
							var scrollView = item.Item.gameObject.GetComponentInChildren<UIDragScrollView>();
							if (scrollView != null) {
								scrollView.scrollView = ScrollView;
							}
						}

						if (item != null) {
							_mapItems.Add(i, item);
						}
					}

					if (item != null) {
						switch (ScrollView.movement) {
							case UIScrollView.Movement.Vertical:
								// Items are centered on the margins horizontally and placed by
								// their center, growing downward: item i sits at TopMargin +
								// ItemHeight*(i+0.5).
								item.Item.transform.localPosition = new Vector3((this.LeftMargin - this.RightMargin) / 2, (TopMargin + ItemHeight * i + ItemHeight / 2) * -1, 0);
								item.Item.height = (int)ItemHeight;
								item.Item.width  = (int)(ViewSize.x - LeftMargin - RightMargin);
								break;
							case UIScrollView.Movement.Horizontal:
								item.Item.transform.localPosition = new Vector3(LeftMargin + ItemWidth * i + ItemWidth / 2, (BottomMargin - TopMargin) / 2, 0);
								item.Item.width  = (int)ItemWidth;
								item.Item.height = (int)(ViewSize.y - TopMargin - BottomMargin);
                                break;
						}
						// Index and Total are set before Data, so _UpdateButton state is current
						// when _UpdateItem runs.
						item.Index = i;
						item.Total = _rgData.Count;
						item.Data = _rgData[i];
						WidgetLayoutHelper.ResetAnchors(item.Item.gameObject);
                        WidgetLayoutHelper.SnapLabelsToPixels(item.Item.transform);
                    }
				}
			}
			// Items left unclaimed are disposed after placement, so reused items are never
			// disposed.
			_ReleaseItem(rgAvailable);
		}

		/// <summary>
		/// returns the index of the first item in the collection to start rendering based
		/// on the panel offset, will return 0 if at the start of the scrollview
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		private int _GetStartIndex(float offset) {
			int idx;
			if (ScrollView.movement == UIScrollView.Movement.Vertical) {
				// First item whose slot reaches the top of the view; the int cast truncates, so a
				// partly visible item is kept.
				idx = (int)Math.Max(0, (-offset - TopMargin) / ItemHeight);
			} else {
				idx = (int)Math.Max(0, (offset - LeftMargin) / ItemWidth);
			}
			return idx;
		}

		/// <summary>
		/// Returns the index of the last item in the collection to render based
		/// on the panel offset.  Will return _rgData.Count - 1 if at the end
		/// of the scrollview
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		private int _GetEndIndex(float offset) {
			int idx;
			if (ScrollView.movement == UIScrollView.Movement.Vertical) {
				// Items up to the far edge of the view, rounded and capped at Count-1. For
				// example, offset -400, view 600, item 80 gives round(12.5) = 12.
				idx = (int)Math.Min(_rgData.Count - 1, Math.Round((-offset + ViewSize.y) / (float)ItemHeight));
			} else {
				idx = (int)Math.Min(_rgData.Count - 1, Math.Round((offset + ViewSize.x) / (float)ItemWidth));
			}
			return idx;
		}

		/// <summary>
		/// Checks each item in the list to see if it's disposable and calls
		/// dispose on it, called when we are done with the items (i.e. off
		/// screen or the view is being dumped
		/// </summary>
		/// <param name="items"></param>
		private void _ReleaseItem(ICollection<IVirtualizedListItem> rgItems) {
			foreach (var item in rgItems) {
				var d = item as IDisposable;
				if (d != null) {
					d.Dispose();
				}
			}
		}
	}
}
