using System;
using Mineria.Data;
using Mineria.Utils;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Mineria.GUI {

	/// <summary>
	/// Interface used by VirtualizedBadgeView to create VirtualizedBadgeView items
	/// </summary>
	public interface IVirtualizedBadgeFactory {
		IVirtualizedBadge Create(GameObject parent);
	}

	/// <summary>
	/// Interface used by VirtualizedBadgeView to control items in the view
	/// </summary>
	public interface IVirtualizedBadge {
		UIWidget Item { get; }
		object Data { get; set; }
		int Index { get; set; }
		int Total { get; set; }
	}

	/// <summary>
	/// A NGUI based virtualized badge view that displays items that contain different columns of items, each displaying in a badge by rows or columns.
	/// IVirtualizedBadgeFactory
	/// is used for creating the items in the view.  You must supply an IList type Data property to This will update the display area based
	/// on the type of UIScrollView attached (vertical or horizontal). Will dynamically generate badges based on the BadgeMargin and BadgeSize
	/// attributes
	/// </summary>
	public class VirtualizedBadgeView : DisposableMonoBehavior {

		public UIPanel		    Panel;
		public UIScrollView	    ScrollView;
		public UIWidget		    Container;

		public bool				ResizeToFit;

		public Vector2			BadgeMargin = new Vector2(30, 30);
		public Vector2			BadgeSize = new Vector2(580, 600);

		private DisposableEvent _OnEndIndexChanged = new DisposableEvent();
		private int						_EndIndex;
		private IVirtualizedBadgeFactory	_factory;
		private Vector2						_size;
		private float						_viewOffset;

		private Vector2 _badgeSize;
		private Vector2 _badgeMargin;
		private int    _badgesPerLine;
		private Dictionary<int, IVirtualizedBadge>  _mapItems;
		private List<IVirtualizedBadge>				_rgAvailable;
		private IList								_rgData;

		/// <summary>
		/// BadgeSize and BadgeMargin hold their field initializers here; inspector values are read
		/// again in _UpdateBadgeSize before every layout, so these copies only serve until the
		/// first layout.
		/// </summary>
		public VirtualizedBadgeView() {
			_badgeSize		= this.BadgeSize;
			_badgeMargin	= this.BadgeMargin;
			_badgesPerLine	= 1;
			_mapItems		= new Dictionary<int, IVirtualizedBadge>();
			_rgAvailable	= new List<IVirtualizedBadge>();
			// Assigning through the Data setter subscribes to the empty list's change events;
			// there is no factory yet, so no badges are created.
			Data			= new ObservableList<object>();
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
			// Listeners fire only on a real change, so redrawing the same range does not raise
			// OnEndIndexChanged again.
			if (idx != _EndIndex) {
				_EndIndex = idx;
				_OnEndIndexChanged.Invoke();
			}
		}

		/// <summary>
		/// Sets the VirtualizedListItem for generating items inside of the view
		/// </summary>
		public IVirtualizedBadgeFactory Factory {
			get { return _factory; }
			set {
				// Badges from the old factory are disposed rather than pooled, so a badge type
				// from one factory is not reused under another.
				if (!ReferenceEquals(_factory, value)) {
					if (_factory != null) {
						_ReleaseItem(_mapItems.Values);
						_mapItems.Clear();
						_ReleaseItem(_rgAvailable);
						_rgAvailable.Clear();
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
			// Scroll offset of the container measured from the top-left corner of the clip region;
			// it grows as the view scrolls right and shrinks (goes negative) as it scrolls down,
			// which is why the vertical index math negates it.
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
				// Half the view size, adjusted by where the container sits inside the clip region,
				// less 10 units, and never below zero. It is the lower bound on container length
				// so that a short list still fills the panel.
				Vector2 newsize = ViewSize / 2;
				newsize.y		+= offset.y - Panel.baseClipRegion.y;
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
				// Swapping lists detaches the handler from the old list first, so a list that is
				// no longer shown cannot trigger layouts.
				if (!ReferenceEquals(_rgData, value)) {
					if (_rgData != null) {
						var observable = _rgData as INotifyCollectionChanged;
						if (observable != null) {
							observable.CollectionChanged -= _HandleCollectionChanged;
						}
					}
					_ReleaseItem(_mapItems.Values);
					_mapItems.Clear();

					// A null value becomes a fresh empty list, so _rgData is never null after this
					// setter and Reset can clear the view by passing null.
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
			// Data is cleared before the scroll position is reset, so the restriction to bounds
			// uses the container height of the empty list.
			Data = null;
			ScrollView.ResetPosition();
			ScrollView.RestrictWithinBounds(true);
		}
		public void UpdateView() {
			_AdjustContainerSize();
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

			if (_rgAvailable != null) {
				_ReleaseItem(_rgAvailable);
				_rgAvailable.Clear();
			}

		}
		/// <summary>
		/// Setting ViewSize lays out the container, and _viewOffset is read after that, so the
		/// first Update compares against the laid-out position.
		/// </summary>
		private void Start() {
			ViewSize = new Vector2(Panel.width, Panel.height);
			_viewOffset = _panelOffset;
		}

		private void Update() {
			if (!_isDisposed) {
				// A size change triggers a full relayout, and the scroll check waits until the
				// next frame.
				if (ViewSize.y != Panel.height || ViewSize.x != Panel.width) {
					ViewSize = new Vector2(Panel.width, Panel.height);
				}
				else if (_viewOffset != _panelOffset) {
					// Pooled badges are rebuilt only when the visible index range changes;
					// scrolling inside a single row needs no rework.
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
			// Deferred through UpdateManager, so several changes to the list in one burst are
			// handled later on the update loop, not inside the list's own event.
			UpdateManager.BeginInvoke(() => {
				_AdjustContainerSize();
			});
		}

		private void _UpdateBadgeSize() {
			_badgeSize		= this.BadgeSize;
			_badgeMargin	= this.BadgeMargin;
			switch (ScrollView.movement) {
				case UIScrollView.Movement.Vertical: {
					// Number of badges that fit across the view, at least 1. For example, a width
					// of 1920 with margin 30 and size 580 gives (1920-30)/610 = 3.
					var x = Math.Max(1, (int)((ViewSize.x - _badgeMargin.x) / (_badgeMargin.x + _badgeSize.x)));
					if (this.ResizeToFit) {
						// ResizeToFit stretches the badges to fill the leftover space; with the
						// numbers above, (1890/3)-30 = 600 wide.
						_badgeSize.x = ((ViewSize.x - _badgeMargin.x) / x) - _badgeMargin.x;
					} else {
						// Otherwise the badge size stays fixed and the leftover space is spread
						// evenly over x+1 gaps; for example, (1920-1740)/4 = 45.
						_badgeMargin.x = (ViewSize.x - (_badgeSize.x * x)) / (x + 1);
					}
					_badgesPerLine	= x;

					break;
				}
				case UIScrollView.Movement.Horizontal: {
					var y = Math.Max(1, (int)((ViewSize.y - _badgeMargin.y) / (_badgeMargin.y + _badgeSize.y)));
					if (this.ResizeToFit) {
						_badgeSize.y = ((ViewSize.y - _badgeMargin.y) / y) - _badgeMargin.y;
					} else {
						_badgeMargin.y = (ViewSize.y - (_badgeSize.y * y)) / (y + 1);
					}
					_badgesPerLine	= y;
					break;
				}
			}
		}

		/// <summary>
		/// Called when the underlying data changes or the view size changes to
		/// update any properties within the view that are relevent
		/// </summary>
		private void _AdjustContainerSize() {
			// Container is checked two ways: a reference check against null, and Unity's
			// overloaded bool, which is false for a destroyed object.
			if (!_isDisposed && !object.Equals(Container, null) && Container && _rgData != null) {
				_UpdateBadgeSize();
				switch (ScrollView.movement) {
					case UIScrollView.Movement.Vertical:
						Container.width		= (int)_size.x;
						// Rows are the item count divided by badges per line, rounded up, each one
						// badge plus one margin tall, plus a trailing margin. For example, 7 items
						// at 3 per line give 3 rows: 3*630+30 = 1920.
						Container.height	= (int)Math.Max(_minPanelSize.y, (_badgeSize.y + _badgeMargin.y) * Math.Ceiling((float)_rgData.Count / (float)_badgesPerLine) + _badgeMargin.y);
						break;
					case UIScrollView.Movement.Horizontal:
						Container.height	= (int)_size.y;
						Container.width		= (int)Math.Max(_minPanelSize.x, (_badgeSize.x + _badgeMargin.x) * Math.Ceiling((float)_rgData.Count / (float)_badgesPerLine) + _badgeMargin.x);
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
			// Keys are collected first and then removed, because a Dictionary cannot be changed
			// while it is being enumerated.
			var rgMarkRemove = new List<int>();
			foreach (var key in _mapItems.Keys) {
				if (key < idxStart || key > idxEnd || key < 0 || key >= _rgData.Count) {
					rgMarkRemove.Add(key);
				}
			}
			for (int i = 0; i < rgMarkRemove.Count; i++) {
				var key = rgMarkRemove[i];
				var item = _mapItems[key];
				// Clearing Data detaches the badge from its entity's events while it waits in the
				// pool; pooled badges are hidden, not disposed.
				item.Data = null;
				item.Item.gameObject.SetActive(false);
				_rgAvailable.Add(item);
				_mapItems.Remove(key);
			}

			for (int i = idxStart; i <= idxEnd; i++) {
				if (0 <= i && i < _rgData.Count) {
					IVirtualizedBadge item = null;
					if (!_mapItems.TryGetValue(i, out item)) {
						if (_rgAvailable.Count > 0) {
							item = _rgAvailable[0];
							item.Item.gameObject.SetActive(true);
							_rgAvailable.RemoveAt(0);
						} else if (_factory != null) {
							item = _factory.Create(Container.gameObject);
							// Newly created badges forward drag gestures to this view's scroll
							// view; a badge taken from the pool already has this link.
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
						// In vertical mode x is the row and y is the column; horizontal mode swaps
						// them. Position formulas below treat y as the cross-axis slot and x as
						// the scroll-axis slot.
						int x = i / _badgesPerLine;
						int y = i % _badgesPerLine;
						if (ScrollView.movement == UIScrollView.Movement.Horizontal) {
							y = i / _badgesPerLine;
							x = i % _badgesPerLine;
						}

						item.Data = _rgData[i];
						// Widths and heights are made even, so that the centered position in the
						// next line falls on whole pixels.
						item.Item.width  = GeometryUtil.MakeEven((int)_badgeSize.x);
						item.Item.height = GeometryUtil.MakeEven((int)_badgeSize.y);
						// Each badge is placed at its center, with y negated because rows grow
						// downward from the container's top edge.
						item.Item.transform.localPosition = new Vector3(_badgeMargin.x + (_badgeSize.x / 2) + (_badgeMargin.x + _badgeSize.x) * y, -1 * (_badgeMargin.y + (_badgeSize.y / 2) + (_badgeMargin.y + _badgeSize.y) * x), 0);
						WidgetLayoutHelper.ResetAnchors(item.Item.gameObject);
						WidgetLayoutHelper.SnapLabelsToPixels(item.Item.transform);
					}
				}
			}
		}

		/// <summary>
		/// returns the index of the first item in the collection to start rendering based
		/// on the panel offset, will return 0 if at the start of the scrollview
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		private int _GetStartIndex(float offset) {
			int rowIndex = 0;
			switch (ScrollView.movement) {
				case UIScrollView.Movement.Vertical:
					// Start index is the first whole row scrolled past times the badges per line,
					// so rendering always begins at the start of a row.
					rowIndex = (int)Math.Max(0, -offset / (_badgeSize.y + _badgeMargin.y));
					break;
				case UIScrollView.Movement.Horizontal:
					rowIndex = (int)Math.Max(0, offset  / (_badgeSize.x + _badgeMargin.x));
					break;				
			}
			return rowIndex * _badgesPerLine;
		}

		/// <summary>
		/// Returns the index of the last item in the collection to render based
		/// on the panel offset.  Will return _rgData.Count - 1 if at the end
		/// of the scrollview
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		private int _GetEndIndex(float offset) {
			int rowIndex = 0;
			switch (ScrollView.movement) {
				case UIScrollView.Movement.Vertical:
					// Counts rows through the far edge of the view plus half a badge, rounded,
					// then takes the last index of that row, capped at Count-1. With an empty list
					// this is -1, so no badges are placed.
					rowIndex = (int)Math.Min(_rgData.Count - 1, Math.Round(((-offset + ViewSize.y + (_badgeSize.y / 2)) / (_badgeSize.y + _badgeMargin.y))) * _badgesPerLine - 1);
					break;
				case UIScrollView.Movement.Horizontal:
					rowIndex = (int)Math.Min(_rgData.Count - 1, Math.Round(((offset + ViewSize.x + (_badgeSize.x / 2)) / (_badgeSize.x + _badgeMargin.x))) * _badgesPerLine - 1);
					break;
			}
			return rowIndex;
		}

		/// <summary>
		/// Checks each item in the list to see if it's disposable and calls
		/// dispose on it, called when we are done with the items (i.e. off
		/// screen or the view is being dumped
		/// </summary>
		/// <param name="items"></param>
		private void _ReleaseItem(ICollection<IVirtualizedBadge> rgItems) {
			// Items that do not implement IDisposable are skipped; the caller clears the
			// collection afterwards.
			foreach (var item in rgItems) {
				var d = item as IDisposable;
				if (d != null) {
					d.Dispose();
				}
			}
		}
	}
}
