/// <summary>
/// Builds a panel of two troop lists and two city lists at a given width, fills them from one
/// server sync request, and stacks the visible lists vertically. The constructor creates each list
/// over a child widget and passes it this panel, sends the request, and lays out at once.
/// OnSyncResponse fills all four lists and lays them out again, finishing with the trailing label
/// and a scroll reset. SetData clears selection in every list except the given item and forwards
/// that item to the lord or member callback by its type.
/// </summary>
public sealed class ReportListPanel : Mineria.Data.DisposableObject
{
	private int panelWidth;

	private UnityEngine.GameObject panelObject;

	private SelectableItemList primaryTroopList;

	private SelectableItemList secondaryTroopList;

	private ItemListPanel primaryCityList;

	private ItemListPanel secondaryCityList;

	private ValueCallback<LordListItem3> lordSelected;

	private ValueCallback<GuildMemberListItem> memberSelected;

	public ReportListPanel(UnityEngine.GameObject panelObject, int width, ValueCallback<LordListItem3> onLordSelected, ValueCallback<GuildMemberListItem> onMemberSelected)
	{
		this.panelObject = panelObject;
		this.panelWidth = width;
		this.lordSelected = onLordSelected;
		this.memberSelected = onMemberSelected;
		UIWidget uiwidget = panelObject.GetChild<UIWidget>(StringTable.Get(-474646094));
		uiwidget.width = width;
		// All four titles format the same pattern from two localized parts. Troop and city lists
		// differ in the first part; first and second lists differ in the second part and in the
		// string argument after the title.
		this.primaryTroopList = new SelectableItemList(uiwidget, TextHelper.FormatLocalized(StringTable.Get(-474646137), new object[]
		{
			Localization.Get(StringTable.Get(-474639700)),
			Localization.Get(StringTable.Get(-474643101))
		}), StringTable.Get(-474643746), this);
		uiwidget = panelObject.GetChild<UIWidget>(StringTable.Get(-474645905));
		uiwidget.width = width;
		this.secondaryTroopList = new SelectableItemList(uiwidget, TextHelper.FormatLocalized(StringTable.Get(-474646137), new object[]
		{
			Localization.Get(StringTable.Get(-474639700)),
			Localization.Get(StringTable.Get(-474643301))
		}), StringTable.Get(-474628072), this);
		uiwidget = panelObject.GetChild<UIWidget>(StringTable.Get(-474645904));
		uiwidget.width = width;
		this.primaryCityList = new ItemListPanel(uiwidget, TextHelper.FormatLocalized(StringTable.Get(-474646137), new object[]
		{
			Localization.Get(StringTable.Get(-474639675)),
			Localization.Get(StringTable.Get(-474643101))
		}), StringTable.Get(-474643746), this);
		uiwidget = panelObject.GetChild<UIWidget>(StringTable.Get(-474645948));
		uiwidget.width = width;
		this.secondaryCityList = new ItemListPanel(uiwidget, TextHelper.FormatLocalized(StringTable.Get(-474646137), new object[]
		{
			Localization.Get(StringTable.Get(-474639675)),
			Localization.Get(StringTable.Get(-474643301))
		}), StringTable.Get(-474628072), this);
		// The response is deferred, so the layout below uses the lists' starting state, and
		// OnSyncResponse lays them out again.
		new PollingRequestHandler().WithRequest(new Mineria.Network.BaseRequest()).SetDeferredHandler(new ServerRequest<Mineria.Network.BaseRequest, TechSyncResponse>.ResponseCallback(this.OnSyncResponse));
		this.UpdateLayout();
	}

	public UnityEngine.GameObject GetPanelObject()
	{
		return this.panelObject;
	}

	private void UpdateLayout()
	{
		// Each visible container is placed at top, and top then drops by its height plus a 120
		// gap. For example, with the first list 200 tall, the next visible one sits at -156 - 320
		// = -476.
		int top = -156;
		if (this.primaryTroopList.GetContainer().gameObject.activeSelf)
		{
			this.primaryTroopList.GetContainer().transform.localPosition = new UnityEngine.Vector3(0f, (float)top, 0f);
			top -= this.primaryTroopList.GetContainer().height + 120;
		}
		if (this.secondaryTroopList.GetContainer().gameObject.activeSelf)
		{
			this.secondaryTroopList.GetContainer().transform.localPosition = new UnityEngine.Vector3(0f, (float)top, 0f);
			top -= this.secondaryTroopList.GetContainer().height + 120;
		}
		if (this.primaryCityList.GetContainer().gameObject.activeSelf)
		{
			this.primaryCityList.GetContainer().transform.localPosition = new UnityEngine.Vector3(0f, (float)top, 0f);
			top -= this.primaryCityList.GetContainer().height + 120;
		}
		if (this.secondaryCityList.GetContainer().gameObject.activeSelf)
		{
			this.secondaryCityList.GetContainer().transform.localPosition = new UnityEngine.Vector3(0f, (float)top, 0f);
			top -= this.secondaryCityList.GetContainer().height + 120;
		}
		UILabel child = this.panelObject.GetChild<UILabel>(StringTable.Get(-474642819));
		child.width = this.panelWidth - 70;
		// The label goes below the last list. For example, a width of 800 gives x = -400 + 40 =
		// -360, and y is top + 60.
		child.transform.localPosition = new UnityEngine.Vector3((float)(this.panelWidth / -2 + 40), (float)(top + 60), 0f);
		WidgetLayoutHelper.ResetAnchors(this.GetPanelObject());
		// The scroll position is reset after the content moves, so the view starts at the new
		// layout.
		this.ResetScrollPosition();
	}

	public void SetData(object item)
	{
		// Clearing selection in all four lists except item leaves at most this one item selected
		// across the panel.
		this.secondaryCityList.DeselectOthers(item);
		this.primaryCityList.DeselectOthers(item);
		this.secondaryTroopList.ClearSelectionExcept(item);
		this.primaryTroopList.ClearSelectionExcept(item);
		// Items of other types are only deselected and reach neither callback.
		if (item is GuildMemberListItem)
		{
			this.memberSelected(item as GuildMemberListItem);
		}
		else if (item is LordListItem3)
		{
			this.lordSelected(item as LordListItem3);
		}
	}

	private void ResetScrollPosition()
	{
		UIScrollView component = this.panelObject.GetComponent<UIScrollView>();
		component.ResetPosition();
		component.RestrictWithinBounds(true);
	}

	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref this.secondaryTroopList);
		ResourceHelper.DestroyAndClear(ref this.primaryTroopList);
		ResourceHelper.DestroyAndClear(ref this.secondaryCityList);
		ResourceHelper.DestroyAndClear(ref this.primaryCityList);
	}

	private void OnSyncResponse(TechSyncResponse response, ManagedSocket socket)
	{
		// On failure the lists keep their current items and layout.
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			this.primaryTroopList.SetItems(response.PrimaryTroops);
			this.secondaryTroopList.SetItems(response.SecondaryTroops);
			this.primaryCityList.SetItems(response.PrimaryCities);
			this.secondaryCityList.SetItems(response.SecondaryCities);
			this.UpdateLayout();
		}
	}
}
