/*
 * Shows a scrollable list that keeps item widgets only for the rows or columns currently in view.
 * Whenever the data, factory or view size changes, every entry is measured once with a throwaway
 * factory item. The measurements go into a table of start and end offsets, and the container is
 * sized from the total. Each frame, Update compares the panel's scroll offset with that table by
 * binary search and rebuilds the visible range when it moves. Items leaving the range are recycled
 * into newly visible slots. Collection changes are deferred, then re-laid out while keeping the
 * first visible item in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.Utils;
using UnityEngine;

namespace Mineria.GUI
{
    public class VirtualizedListView2 : DisposableMonoBehavior
    {
        /// <summary>
        /// Measured extent of one entry along the scroll axis. MinOffset and MaxOffset are
        /// cumulative positions in container space, so each entry's MaxOffset equals the next
        /// entry's MinOffset.
        /// </summary>
        public class VirtualizedItemSize
        {
            public int Width;
            public int Height;
            public float MinOffset;
            public float MaxOffset;
        }

        //----- Public members
        public UIPanel Panel;
        public UIScrollView ScrollView;
        public UIWidget Container;
        public float LeftMargin = 0;
        public float TopMargin = 0;
        public float RightMargin = 0;
        public float BottomMargin = 0;
        public float BottomPadding = 0;
        public bool ExpandToFillScreen = true;

        /// <summary>
        /// First and last indices of the visible range, both inclusive. They are written through
        /// the StartIndex and EndIndex properties so listeners are notified.
        /// </summary>
        private int _StartIndex;
        private int _EndIndex;
        private IVirtualizedItemFactory2 _factory;
        private Vector2 _size;
        /// <summary>
        /// Scroll offset at the last layout pass. Update compares it with the live _panelOffset to
        /// detect scrolling.
        /// </summary>
        private float _viewOffset;
        /// <summary>
        /// Live item widgets keyed by data index. Only indices inside the current visible range are
        /// kept here.
        /// </summary>
        private Dictionary<int, IVirtualizedListItem2> _mapItems;
        /// <summary>
        /// One measured size per data entry, in data order. Rebuilt in full by _MeasureItemSizes.
        /// </summary>
        private List<VirtualizedItemSize> _rgSize;
        private IList _rgData;
        private DisposableEvent _OnStartIndexChanged = new DisposableEvent();
        private DisposableEvent _OnEndIndexChanged = new DisposableEvent();

        public VirtualizedListView2()
        {
            // Collections are created before Data is assigned, because the Data setter releases
            // _mapItems and triggers a layout.
            _mapItems = new Dictionary<int, IVirtualizedListItem2>();
            _rgSize = new List<VirtualizedItemSize>();
            Data = new ObservableList<object>();
        }

        public event Action OnStartIndexChanged
        {
            add
            {
                _OnStartIndexChanged.Register(value);
            }
            remove
            {
                _OnStartIndexChanged.Unregister(value);
            }
        }

        public event Action OnEndIndexChanged
        {
            add
            {
                _OnEndIndexChanged.Register(value);
            }
            remove
            {
                _OnEndIndexChanged.Unregister(value);
            }
        }

        public int StartIndex
        {
            get { return _StartIndex; }
            set
            {
                // The event fires only on an actual change, so repeated layouts with the same
                // range raise nothing.
                if (value != _StartIndex)
                {
                    _StartIndex = value;
                    _OnStartIndexChanged.Invoke();
                }
            }
        }

        public int EndIndex
        {
            get { return _EndIndex; }
            set
            {
                if (value != _EndIndex)
                {
                    _EndIndex = value;
                    _OnEndIndexChanged.Invoke();
                }
            }
        }

        public IVirtualizedItemFactory2 Factory
        {
            get { return _factory; }
            set
            {
                // Replacing the factory disposes widgets built by the old one. Setting it to null
                // leaves the list empty until a new factory arrives.
                if (_factory != value)
                {
                    if (_factory != null)
                    {
                        _ReleaseItem(_mapItems.Values);
                        _mapItems.Clear();
                    }
                    _factory = value;
                    if (_factory != null) _AdjustContainerSize();
                }
            }
        }

        public Vector2 ViewSize
        {
            get { return _size; }
            set
            {
                // A size change forces a full re-measure, because vertical items are measured at
                // the view width minus the margins.
                if (_size != value)
                {
                    _size = value;
                    _AdjustContainerSize();
                }
            }
        }

        private float _panelOffset
        {
            get
            {
                // Converts the container's position into a scroll distance along the active axis.
                // It takes the container's position in panel space, shifts it by half the view
                // size, then corrects it by the clip region origin and the clip offset. The y term
                // is subtracted, so vertical distance grows opposite to local y.
                var offsetPanel = Panel.transform.InverseTransformPoint(Container.transform.position);
                var offsetCenter = Panel.GetViewSize() / 2;
                offsetPanel.x = offsetCenter.x + (offsetPanel.x - Panel.baseClipRegion.x) + Panel.clipOffset.x;
                offsetPanel.y = offsetCenter.y - (offsetPanel.y - Panel.baseClipRegion.y) + Panel.clipOffset.y;

                return (ScrollView.movement == UIScrollView.Movement.Vertical) ? offsetPanel.y : offsetPanel.x;
            }
        }

        private Vector2 _minPanelSize
        {
            get
            {
                // Minimum container size used when ExpandToFillScreen is set. It is half the view
                // size, adjusted by the container's displacement from the clip region, minus 10,
                // and clamped at 0.
                var offsetPanel = Panel.transform.InverseTransformPoint(Container.transform.position);
                var offsetCenter = ViewSize / 2;
                offsetCenter.y += offsetPanel.y - Panel.baseClipRegion.y;
                offsetCenter.x -= offsetPanel.x - Panel.baseClipRegion.x;
                offsetCenter.y = Math.Max(0, offsetCenter.y - 10);
                offsetCenter.x = Math.Max(0, offsetCenter.x - 10);
                return offsetCenter;
            }
        }


        public IList Data
        {
            get { return _rgData; }
            set
            {
                // Unsubscribes from the old list before switching, so a discarded observable list
                // no longer triggers layouts here.
                if (_rgData != value)
                {
                    if (_rgData != null)
                    {
                        var obs = _rgData as INotifyCollectionChanged;
                        if (obs != null)
                        {
                            obs.CollectionChanged -= _HandleCollectionChanged;
                        }
                    }
                    _ReleaseItem(_mapItems.Values);
                    _mapItems.Clear();
                    // Null becomes an empty ObservableList, so after this setter _rgData is
                    // non-null until disposal.
                    _rgData = value ?? new ObservableList<object>();
                    if (_rgData != null)
                    {
                        var obs = _rgData as INotifyCollectionChanged;
                        if (obs != null)
                        {
                            obs.CollectionChanged += _HandleCollectionChanged;
                        }
                    }
                    _AdjustContainerSize();
                }
            }
        }

        public void Reset()
        {
            // Assigning null swaps in an empty list and releases all widgets. The scroll view is
            // then returned to its start.
            Data = null;
            ScrollView.ResetPosition();
            ScrollView.RestrictWithinBounds(true);
        }

        //----- MonoBehavior messages
        protected override void _DisposeInternal()
        {
            // Teardown mirrors the Data setter: events are disposed, the list is unsubscribed and
            // dropped, live widgets are released, and the size table is cleared.
            _OnStartIndexChanged.Dispose();
            _OnEndIndexChanged.Dispose();
            if (_rgData != null)
            {
                var obs = _rgData as INotifyCollectionChanged;
                if (obs != null)
                {
                    obs.CollectionChanged -= _HandleCollectionChanged;
                }
                _rgData = null;
            }
            
            if (_mapItems != null)
            {
                _ReleaseItem(_mapItems.Values);
                _mapItems.Clear();
            }
            _rgSize.Clear();
        }

        void Start()
        {
            // Seeding ViewSize here triggers the first measurement and layout through its setter.
            ViewSize = new Vector2(Panel.width, Panel.height);
            _viewOffset = _panelOffset;
        }

        void Update()
        {
            if (_isDisposed) return;

            // A panel resize takes priority. It re-measures everything, which also refreshes the
            // visible items.
            if (ViewSize.y != Panel.height || ViewSize.x != Panel.width)
            {
                ViewSize = new Vector2(Panel.width, Panel.height);
            }
            else if (_viewOffset != _panelOffset)
            {
                // _viewOffset changes only in _UpdateItemInView. Scrolling that keeps the same
                // range therefore re-runs these two binary searches each frame without rebuilding
                // anything.
                if (_StartIndex != _GetStartIndex(_panelOffset)
                    || _EndIndex != _GetEndIndex(_panelOffset))
                {
                    _UpdateItemInView();
                }
            }
        }

        /// <summary>
        /// Rebuilds _rgSize and returns the far edge of the last entry, including the leading
        /// margin. Example, vertical, TopMargin 10, heights 30 and 50: entries span 10–40 and
        /// 40–90, and 90 is returned.
        /// </summary>
        private float _MeasureItemSizes()
        {
            _rgSize.Clear();
            var nOffset = 0f;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    nOffset = TopMargin;
                    break;
                case UIScrollView.Movement.Horizontal:
                    nOffset = LeftMargin;
                    break;
            }
            
            if (_factory != null)
            {
                // One temporary item measures every entry and is destroyed afterwards. Only
                // measurements survive; no live widget is created here.
                var item = _factory.Create(Container.gameObject);
                for (int i = 0; i < _rgData.Count; i++)
                {
                    switch (ScrollView.movement)
                    {
                        case UIScrollView.Movement.Vertical:
                            // The cross-axis size is fixed before MeasureSize, so the item
                            // computes its length along the scroll axis for that width or height.
                            item.Width = (int)(ViewSize.x - LeftMargin - RightMargin);
                            break;
                        case UIScrollView.Movement.Horizontal:
                            item.Height = (int)(ViewSize.y - TopMargin - BottomMargin);
                            break;
                    }
                    item.Index = i;
                    item.Total = _rgData.Count;
                    item.MeasureSize(_rgData[i]);

                    var itemSize = new VirtualizedItemSize()
                    {
                        Width = item.Width,
                        Height = item.Height,
                        MinOffset = nOffset
                    };
                    switch (ScrollView.movement)
                    {
                        case UIScrollView.Movement.Vertical:
                            nOffset += itemSize.Height;
                            break;

                        case UIScrollView.Movement.Horizontal:
                            nOffset += itemSize.Width;
                            break;
                    }
                    itemSize.MaxOffset = nOffset;
                    _rgSize.Add(itemSize);
                }
                ResourceHelper.DestroyAndClear(ref item);
            }

            return nOffset;
        }

        private void _HandleCollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            // The re-layout is queued through UpdateManager rather than run inside the change
            // notification. It passes true so the view is stabilized against the new offsets.
            UpdateManager.BeginInvoke(() =>
            {
                _AdjustContainerSize(true);
            });
        }

        private void _AdjustContainerSize(bool fStablizeView = false)
        {
            // Container is tested both as a C# reference and through Unity's bool conversion,
            // which is false for a destroyed object.
            if (!_isDisposed && !object.Equals(Container, null) && ((UnityEngine.Object)Container) && _rgData != null)
            {
                switch (ScrollView.movement)
                {
                    case UIScrollView.Movement.Vertical:
                        Container.width = (int)_size.x;
                        // Both arguments of Math.Max are evaluated, so the items are re-measured
                        // even when the fill minimum wins. The container never shrinks below that
                        // minimum.
                        Container.height = (int)Math.Max(ExpandToFillScreen ? _minPanelSize.y - BottomPadding : 0, _MeasureItemSizes() + BottomMargin);
                        break;
                    case UIScrollView.Movement.Horizontal:
                        Container.height = (int)_size.y;
                        Container.width = (int)Math.Max(ExpandToFillScreen ? _minPanelSize.x : 0, _MeasureItemSizes() + RightMargin);
                        break;
                }
                if (fStablizeView)
                {
                    _StablizeView();
                }
                _UpdateItemInView();
                WidgetLayoutHelper.ResetAnchors(ScrollView.gameObject);
            }
        }

        private VirtualizedItemSize _GetItemSize(int idx)
        {
            // Out-of-range indices get a zero-filled size instead of throwing.
            VirtualizedItemSize rv = null;
            if (0 <= idx && idx < _rgSize.Count)
            {
                rv = _rgSize[idx];
            }
            else
            {
                rv = new VirtualizedItemSize();
            }
            return rv;
        }

        /// <summary>
        /// Runs after re-measuring but before _UpdateItemInView, while the widgets still sit at
        /// their old positions. It finds the first mapped visible item whose data is still in the
        /// list and looks up that data's new index. The scroll view is then shifted by the gap
        /// between the old and new positions, so the item stays put on screen when entries are
        /// inserted or removed above it.
        /// </summary>
        private void _StablizeView()
        {
            // At index 0 nothing is adjusted, so the list stays at its start.
            if (StartIndex > 0)
            {
                IVirtualizedListItem2 item = null;
                for (int i = StartIndex; i < EndIndex; i++)
                {
                    if (_mapItems.TryGetValue(i, out item) && _rgData != null && _rgData.IndexOf(item.Data) >= 0)
                    {
                        break;
                    }
                    item = null;
                }
                if (item != null)
                {
                    float pos, target;
                    var index = _rgData.IndexOf(item.Data);
                    var size = _GetItemSize(index);
                    switch (ScrollView.movement)
                    {
                        case UIScrollView.Movement.Vertical:
                            {
                                pos = item.Item.transform.localPosition.y;
                                // Uses the same centring formula as the layout in
                                // _UpdateItemInView, so the target is where the item will be
                                // placed next.
                                target = (size.MinOffset + size.Height / 2) * -1;
                                if (pos != target)
                                {
                                    ScrollView.MoveRelative(new Vector3(0, pos - target, 0));
                                }
                            }
                            break;

                        case UIScrollView.Movement.Horizontal:
                            {
                                pos = item.Item.transform.localPosition.x;
                                target = (size.MinOffset + size.Width / 2);
                                if (pos != target)
                                {
                                    ScrollView.MoveRelative(new Vector3(pos-target, 0, 0));
                                }
                            }
                            break;
                    }
                }
            }
        }

        private void _UpdateItemInView()
        {
            _viewOffset = _panelOffset;
            StartIndex = _GetStartIndex(_viewOffset);
            EndIndex = _GetEndIndex(_viewOffset);

            // Keys are gathered first because entries cannot be removed from a Dictionary while
            // enumerating it.
            var rgRelease = new List<int>();
            foreach (var nKey in _mapItems.Keys)
            {
                // Index 0 stays in range even for an empty list, because _GetIndex returns 0
                // there. The Count check then releases it.
                if (nKey < StartIndex || nKey > EndIndex || nKey < 0 || nKey >= _rgData.Count)
                {
                    rgRelease.Add(nKey);
                }
            }

            // Widgets removed from the map are kept in this pool to be reused for newly visible
            // indices. Only the leftovers are disposed at the end.
            var rgReleaseItem = new List<IVirtualizedListItem2>();
            for (int j = 0; j < rgRelease.Count; j++)
            {
                var nKey = rgRelease[j];
                rgReleaseItem.Add(_mapItems[nKey]);
                _mapItems.Remove(nKey);
            }

            for (int i = StartIndex; i <= EndIndex; i++)
            {
                if (0 <= i && i < _rgData.Count)
                {
                    IVirtualizedListItem2 item = null;
                    if (!_mapItems.TryGetValue(i, out item))
                    {
                        if (rgReleaseItem.Count > 0)
                        {
                            item = rgReleaseItem[0];
                            rgReleaseItem.RemoveAt(0);
                        }
                        else if (_factory != null)
                        {
                            item = _factory.Create(Container.gameObject);
                            // New widgets get their drag component pointed at this scroll view, so
                            // dragging on an item scrolls the list.
                            var comDragScroll = item.Item.gameObject.GetComponentInChildren<UIDragScrollView>();
                            if (comDragScroll != null)
                            {
                                comDragScroll.scrollView = ScrollView;
                            }
                        }
                        if (item != null)
                        {
                            _mapItems.Add(i, item);
                        }
                    }

                    if (item != null)
                    {
                        var size = _GetItemSize(i);
                        switch (ScrollView.movement)
                        {
                            case UIScrollView.Movement.Vertical:
                                // Items are centred on their slot. Height / 2 is integer division:
                                // MinOffset 40 and Height 41 give y = -(40 + 20) = -60, so
                                // vertical rows stack downward.
                                item.Item.transform.localPosition = new Vector3((LeftMargin - RightMargin) / 2, (size.MinOffset + size.Height / 2) * -1, 0);
                                item.Width = (int)(ViewSize.x - LeftMargin - RightMargin);
                                item.Height = size.Height;
                                break;

                            case UIScrollView.Movement.Horizontal:
                                item.Item.transform.localPosition = new Vector3(size.MinOffset + size.Width / 2, (BottomMargin - TopMargin) / 2, 0);
                                item.Height = (int)(ViewSize.y - TopMargin - BottomMargin);
                                item.Width = size.Width;
                                break;
                        }

                        item.Index = i;
                        item.Total = _rgData.Count;
                        // Recycled widgets keep their previous state, so index, total and data are
                        // reassigned on every pass, not only for new items.
                        item.Data = _rgData[i];

                        WidgetLayoutHelper.ResetAnchors(item.Item.gameObject);
                        WidgetLayoutHelper.SnapLabelsToPixels(item.Item.transform);
                    }
                }
            }

            _ReleaseItem(rgReleaseItem);
        }

        private int _GetStartIndex(float offset)
        {
            int nRv = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    // Vertical offsets are negated before the search, matching the sign used by
                    // _panelOffset. The end index adds the view length to cover the far edge.
                    nRv = _GetIndex(-offset, 0, _rgSize.Count - 1);
                    break;

                case UIScrollView.Movement.Horizontal:
                    nRv = _GetIndex(offset, 0, _rgSize.Count - 1);
                    break;
            }
            return nRv;
        }

        private int _GetEndIndex(float offset)
        {
            int nRv = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    nRv = _GetIndex(ViewSize.y - offset, 0, _rgSize.Count - 1);
                    break;

                case UIScrollView.Movement.Horizontal:
                    nRv = _GetIndex(ViewSize.x + offset, 0, _rgSize.Count - 1);
                    break;
            }
            return nRv;
        }

        /// <summary>
        /// Recursive binary search over _rgSize for the entry containing offset. When the range
        /// empties it returns (min + max) / 2, which clamps misses. With heights 40 each (spans
        /// 0–40, 40–80, 80–120), 130 returns 2, and -10 reaches (0, -1) and returns 0, because C#
        /// division truncates toward zero. An empty table also returns 0.
        /// </summary>
        private int _GetIndex(float offset, int min, int max)
        {
            int rv = (min + max) / 2;
            if (min <= max)
            {
                var size = _rgSize[rv];
                // A boundary value such as 40 matches whichever of the two touching entries the
                // search visits first.
                if (offset < size.MinOffset)
                {
                    rv = _GetIndex(offset, min, rv - 1);
                }
                else if (offset > size.MaxOffset)
                {
                    rv = _GetIndex(offset, rv + 1, max);
                }
            }
            return rv;
        }

        private void _ReleaseItem(ICollection<IVirtualizedListItem2> rgItems)
        {
            // Only items that implement IDisposable are disposed. Others are simply no longer
            // referenced by this view.
            foreach (var item in rgItems)
            {
                var disposable = item as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
        }
    }
}
