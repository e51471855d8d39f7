/// <summary>
/// List control for a timed event: solo events list their Goals and guild events list their
/// Banners, each with its own item factory, in a virtualized list bound to the given scroll view.
/// An empty or missing list reveals a placeholder child, and an event Alias replaces the text of
/// two labels. Disposal destroys the list view before the base cleanup.
/// </summary>
public sealed class MemberListControl2 : Mineria.GUI.UIControl
{
    private TimedEvent timedEvent;

    private Mineria.GUI.VirtualizedListView2 listView;

    public MemberListControl2(UnityEngine.GameObject _UIObject, UIScrollView _scrollView, TimedEvent _dialog) : base(StringTable.GetString(-474638727), _UIObject)
    {
        timedEvent = _dialog;
        listView = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView2>(UIObject, StringTable.GetString(-474638937), StringTable.GetString(-474639868));
        listView.ScrollView = _scrollView;
        listView.Panel = _scrollView.GetComponent<UIPanel>();
        // The view is the manual screen size less 580 by 128; for example 1280×720 gives 700×592.
        listView.ViewSize = AppEnvironment.GetManualScreenSize() - new UnityEngine.Vector2(580.0f, 128.0f);

        // Solo is checked first, so an event flagged both solo and guild shows Goals; with neither
        // flag, no data is assigned.
        if (timedEvent.TimeOffsets.IsSolo)
        {
            if (timedEvent.Goals != null)
            {
                listView.Factory = new ItemViewFactory2(null);
                listView.Data = timedEvent.Goals;
            }
        }
        else
        {
            if (timedEvent.TimeOffsets.IsGuild)
            {
                if (timedEvent.Banners != null)
                {
                    listView.Factory = new ListItemFactory6(null);
                    listView.Data = timedEvent.Banners;
                }
            }
        }

        // Reveals the child under the list path whenever Data is null or holds no items.
        if (listView.Data == null ||
            listView.Data.Count == 0)
        {
            MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474638937), StringTable.GetString(-474639868), StringTable.GetString(-474639621)).SetActive(true);
        }

        // When Alias is set, both labels get the same formatted text, using the Thresholds count (0 when
        // Thresholds is null). UILocalize is disabled first so it cannot replace the text.
        if (!string.IsNullOrEmpty(_dialog.TimeOffsets.Alias))
        {
            // Thresholds come from the event rules, not from the listed items.
            int lTotalCount = (timedEvent.TimeOffsets.Rules.Thresholds != null) ? timedEvent.TimeOffsets.Rules.Thresholds.Length : 0;

            MineriaExtensions.GetChild<UILocalize>(UIObject, StringTable.GetString(-474636089), StringTable.GetString(-474624897), StringTable.GetString(-474635409)).enabled = false;
            MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.GetString(-474636089), StringTable.GetString(-474624897), StringTable.GetString(-474635409)).text = Localization.Format(_dialog.TimeOffsets.Alias, lTotalCount);

            MineriaExtensions.GetChild<UILocalize>(UIObject, StringTable.GetString(-474638937), StringTable.GetString(-474639868), StringTable.GetString(-474639621)).enabled = false;
            MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.GetString(-474638937), StringTable.GetString(-474639868), StringTable.GetString(-474639621)).text = Localization.Format(_dialog.TimeOffsets.Alias, lTotalCount);
        }
    }

    protected override void _DisposeInternal()
    {
        // The list view is destroyed and the field cleared before the base disposal runs.
        ResourceHelper.DestroyAndClear(ref listView);

        base._DisposeInternal();
    }
}
