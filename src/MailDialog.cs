/*
 * Hosts a four-tab mail dialog. Each tab pairs a list item factory with a MailFilter that pages
 * mail from the server into one of the current player's mail lists, and all tabs share one list
 * view. _InitializeDialog wires the tab buttons, the compose button and the list's end-index
 * event, restores the last tab from PlayerPrefs and selects it. SelectTab routes to ShowTab, which
 * stores the tab, disables its button, sets the title and binds that filter's list to the view.
 * Scrolling to the end requests another page, and any mail change refreshes the counters and
 * re-selects the current tab.
 */
using System;
using System.ComponentModel;
using Mineria.GUI;

public sealed partial class MailDialog : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog
{
	private sealed partial class MailFilter : Mineria.Data.DisposableObject
	{
		/// <summary>
		/// This is sent as the Limit of each page request.
		/// </summary>
		private const int PageSize = 20;

		/// <summary>
		/// This is sent as the Category of each page request.
		/// </summary>
		private byte mailType;

		/// <summary>
		/// This is the start of the next page. OnItemsChanged keeps it equal to the list's count,
		/// so it counts every mail held, however it was added.
		/// </summary>
		private int offset;

		/// <summary>
		/// This counts requests in flight. LoadMore sends only at zero, and OnPageLoaded decrements
		/// it before any check, so a failed page does not block later ones.
		/// </summary>
		private int pending;

		private Mineria.Data.ObservableList<ArmyData> items;

		public MailFilter(Mineria.Data.ObservableList<ArmyData> items, byte mailType)
		{
			this.items = items;
			this.offset = 0;
			this.mailType = mailType;
			this.pending = 0;
			// From here on, offset follows the list's count; _DisposeInternal removes this
			// handler.
			this.items.PropertyChanged += this.OnItemsChanged;
		}

		/// <summary>
		/// Mail arriving in the list by any path moves the next page's start past it.
		/// </summary>
		private void OnItemsChanged(object sender, PropertyChangedEventArgs e)
		{
			this.offset = this.items.Count;
		}

		public Mineria.Data.ObservableList<ArmyData> GetItems()
		{
			return this.items;
		}

		/// <summary>
		/// Asks for the next page of this box; a page already on its way is not asked for again.
		/// </summary>
		public void LoadMore()
		{
			if (this.pending == 0)
			{
				this.pending++;
				// The offset goes in Quantity. For example, with 40 mails held the request asks
				// for at most 20 mails starting from 40.
				new BattleReportDetailHandler().WithRequest(new MailActionRequest
				{
					Category = this.mailType,
					Quantity = this.offset,
					Limit = PageSize
				}).SetDeferredHandler(new ServerRequest<MailActionRequest, ArmyListResponse>.ResponseCallback(this.OnPageLoaded));
			}
		}

		private void OnPageLoaded(ArmyListResponse response, ManagedSocket socket)
		{
			this.pending--;
			if (!this._isDisposed && Mineria.Network.BaseResponse.SUCCESS(response) && response.Mails != null)
			{
				for (int i = 0; i < response.Mails.Length; i++)
				{
					// IndexOf skips mails the list already holds, so a page that overlaps earlier
					// ones adds no duplicates.
					if (this.items.IndexOf(response.Mails[i]) < 0)
					{
						this.items.Add(response.Mails[i]);
					}
				}
				// New mails are appended at the end, so sorting after each page restores the
				// list's order.
				this.items.Sort();
			}
		}

		protected override void _DisposeInternal()
		{
			if (this.items != null)
			{
				this.items.PropertyChanged -= this.OnItemsChanged;
				ResourceHelper.DestroyAndClear(ref this.items);
			}
		}
	}

	/// <summary>
	/// The value is the shown tab as SelectTab maps it: 0 inbox, 1 starred, 2 system, 3 sent. It is
	/// saved to PlayerPrefs.
	/// </summary>
	private int currentTab;

	private UILabel titleLabel;

	/// <summary>
	/// This is the tab button disabled to mark the current tab. SelectButton re-enables it when
	/// another tab is chosen.
	/// </summary>
	private UIButton selectedButton;

	private Mineria.GUI.VirtualizedListView listView;

	private ListItemFactory12 inboxFactory;

	private ListItemFactory12 starredFactory;

	private ListItemFactory12 systemFactory;

	private ListItemFactory12 sentFactory;

	private MailDialog.MailFilter inboxFilter;

	private MailDialog.MailFilter systemFilter;

	private MailDialog.MailFilter sentFilter;

	private MailDialog.MailFilter starredFilter;

	/// <summary>
	/// The delegate is created on first use and then shared by every instance.
	/// </summary>
	private static SimpleGoBackAction.CreateHostedDialogHandler backHandler;

	private static UIEventListener.VoidDelegate composeHandler;

	public bool OnBack(IHostingDialog host)
	{
		return true;
	}

	public void OnRemoved(IHostingDialog host, IHostedDialog dialog)
	{
		// Removal from the host disposes this dialog.
		this.Dispose();
	}

	public UIDialog Dialog
	{
		get
		{
			return this;
		}
	}

	public IHostedDialogBackAction BackAction
	{
		get
		{
			if (MailDialog.backHandler == null)
			{
				MailDialog.backHandler = new SimpleGoBackAction.CreateHostedDialogHandler(MailDialog.CreateHosted);
			}
			// Each call builds a new back action from the cached handler and this runtime type,
			// which lets CreateHosted recreate the dialog.
			return new SimpleGoBackAction(MailDialog.backHandler, base.GetType());
		}
	}

	private void OnMailItemClicked(MailListItem item)
	{
		ArmyData mail = item.Data as ArmyData;
		if (mail != null)
		{
			mail.IsSelected = true;
			// The view's data is the list of the current tab, so deselection affects only that
			// tab.
			Mineria.Data.ObservableList<ArmyData> observableList = this.listView.Data as Mineria.Data.ObservableList<ArmyData>;
			if (observableList != null)
			{
				for (int i = 0; i < observableList.Count; i++)
				{
					if (observableList[i].IsSelected && observableList[i] != mail)
					{
						observableList[i].IsSelected = false;
					}
				}
			}
			MailDialog2.Show(mail);
		}
	}

	private void _InitializeDialog()
	{
		this._host.Title = Localization.Get(StringTable.Get(-474668072));
		this.listView = base.DialogObject.GetChild<Mineria.GUI.VirtualizedListView>(new object[]
		{
			StringTable.Get(-474632861),
			StringTable.Get(-474624463),
			StringTable.Get(-474648953)
		});
		// The view is 580 units narrower than the screen and keeps its full height.
		this.listView.ViewSize = AppEnvironment.GetManualScreenSize() - new UnityEngine.Vector2(580f, 0f);
		this.listView.OnEndIndexChanged += this.OnEndIndexChanged;
		// The factories differ only in their two flags: inbox and starred use true and true,
		// system uses false and true, and sent uses false and false.
		this.inboxFactory = new ListItemFactory12(true, true, new ValueCallback<MailListItem>(this.OnMailItemClicked));
		this.starredFactory = new ListItemFactory12(true, true, new ValueCallback<MailListItem>(this.OnMailItemClicked));
		this.systemFactory = new ListItemFactory12(false, true, new ValueCallback<MailListItem>(this.OnMailItemClicked));
		this.sentFactory = new ListItemFactory12(false, false, new ValueCallback<MailListItem>(this.OnMailItemClicked));
		// The filters get mail types 0, 1, 2 and 5; starred uses 5, not its tab index 1.
		this.inboxFilter = new MailDialog.MailFilter(Player.Current.Mail.inbox, 0);
		this.systemFilter = new MailDialog.MailFilter(Player.Current.Mail.reports, 1);
		this.sentFilter = new MailDialog.MailFilter(Player.Current.Mail.trash, 2);
		this.starredFilter = new MailDialog.MailFilter(Player.Current.Mail.starred, 5);
		this.titleLabel = base.DialogObject.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474632861),
			StringTable.Get(-474668114),
			StringTable.Get(-474642339)
		});
		this.currentTab = UnityEngine.PlayerPrefs.GetInt(StringTable.Get(-474668100), 0);
		this.GetEventListner(StringTable.Get(-474668130)).onClick = new UIEventListener.VoidDelegate(this.OnInboxTabClicked);
		this.GetEventListner(StringTable.Get(-474667928)).onClick = new UIEventListener.VoidDelegate(this.OnStarredTabClicked);
		this.GetEventListner(StringTable.Get(-474667912)).onClick = new UIEventListener.VoidDelegate(this.OnSystemTabClicked);
		this.GetEventListner(StringTable.Get(-474667915)).onClick = new UIEventListener.VoidDelegate(this.OnSentTabClicked);
		UIEventListener eventListner = this.GetEventListner(StringTable.Get(-474667963));
		if (MailDialog.composeHandler == null)
		{
			MailDialog.composeHandler = new UIEventListener.VoidDelegate(MailDialog.OnComposeClicked);
		}
		eventListner.onClick = MailDialog.composeHandler;
		UIWidget component = base.DialogObject.GetChild<UIWidget>(new object[]
		{
			StringTable.Get(-474633031),
			StringTable.Get(-474667986)
		});
		// The widget sits 58 below half the host view height. For example, a height of 600 gives
		// 242.
		component.transform.localPosition = new UnityEngine.Vector3(0f, this._host.ViewRect.height / 2f - 58f, 0f);
		// From here, any mail change reruns UpdateCounters and SelectTab. _DestroyDialog removes
		// this handler.
		Player.Current.Mail.PropertyChanged += this.OnMailChanged;
		this.UpdateCounters();
		// currentTab already equals the stored tab, so ShowTab skips the reset branch on first
		// display but still loads and binds.
		this.SelectTab(this.currentTab);
		// The flag set by MarkNoticeShown makes the notice appear once, and it is cleared right
		// after.
		if (UnityEngine.PlayerPrefs.GetInt(StringTable.Get(-474667969), 0) > 0)
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474667798)));
			UnityEngine.PlayerPrefs.SetInt(StringTable.Get(-474667969), 0);
		}
	}

	private void OnEndIndexChanged()
	{
		// Paging starts when the last shown index reaches the last item. For example, with 20
		// items an EndIndex of 19 gives 20 >= 20.
		if (!this._isDisposed && this.listView.EndIndex + 1 >= this.listView.Data.Count)
		{
			// Only tabs 0, 2 and 3 page from here; the starred tab gets its load only from
			// ShowTab.
			switch (this.currentTab)
			{
			case 0:
				this.inboxFilter.LoadMore();
				break;
			case 2:
				this.systemFilter.LoadMore();
				break;
			case 3:
				this.sentFilter.LoadMore();
				break;
			}
		}
	}

	protected override void _DestroyDialog()
	{
		if (this.listView != null)
		{
			this.listView.OnEndIndexChanged -= this.OnEndIndexChanged;
		}
		Player.Current.Mail.PropertyChanged -= this.OnMailChanged;
		// Mail is saved after the change handler is removed, so saving does not call back into
		// this dialog.
		Player.Current.Mail.Save();
		ResourceHelper.DestroyAndClear(ref this.inboxFilter);
		ResourceHelper.DestroyAndClear(ref this.systemFilter);
		ResourceHelper.DestroyAndClear(ref this.sentFilter);
		ResourceHelper.DestroyAndClear(ref this.starredFilter);
		ResourceHelper.DestroyAndClear(ref this.listView);
		base._DestroyDialog();
	}

	private void OnMailChanged(object sender, PropertyChangedEventArgs e)
	{
		this.UpdateCounters();
		this.SelectTab(this.currentTab);
	}

	private void SelectTab(int tab)
	{
		switch (tab)
		{
		case 0:
			this.ShowTab(tab, StringTable.Get(-474668130), Localization.Get(StringTable.Get(-474667787)), this.inboxFactory, this.inboxFilter);
			break;
		case 1:
			this.ShowTab(tab, StringTable.Get(-474667928), string.Format(Localization.Get(StringTable.Get(-474667814)), Player.Current.Mail.StarredCount, Player.Current.MaxStarredMails), this.starredFactory, this.starredFilter);
			break;
		case 2:
			this.ShowTab(tab, StringTable.Get(-474667912), Localization.Get(StringTable.Get(-474667872)), this.systemFactory, this.systemFilter);
			break;
		case 3:
			this.ShowTab(tab, StringTable.Get(-474667915), Localization.Get(StringTable.Get(-474667856)), this.sentFactory, this.sentFilter);
			break;
		}
	}

	private void ShowTab(int tab, string buttonName, string title, IVirtualizedItemFactory factory, MailDialog.MailFilter filter)
	{
		// The tab is saved on every call, so reopening the dialog restores it.
		UnityEngine.PlayerPrefs.SetInt(StringTable.Get(-474668100), tab);
		this.SelectButton(base.DialogObject.GetChild<UIButton>(buttonName));
		this.titleLabel.text = title;
		// Resetting the view and clearing selection happen only on a real switch. Re-selecting the
		// same tab, as OnMailChanged does, keeps scroll and selection.
		if (this.currentTab != tab)
		{
			this.currentTab = tab;
			this.listView.Reset();
			for (int i = 0; i < filter.GetItems().Count; i++)
			{
				filter.GetItems()[i].IsSelected = false;
			}
		}
		// This runs on every call, and the filter's pending check stops duplicate requests while
		// one is in flight.
		filter.LoadMore();
		// The factory is set before Data so that the items are built with this tab's factory.
		this.listView.Factory = factory;
		this.listView.Data = filter.GetItems();
	}

	private void UpdateCounters()
	{
		MailDialog.UpdateBadge(base.DialogObject.GetChild(new object[]
		{
			StringTable.Get(-474668130),
			StringTable.Get(-474635804)
		}), Player.Current.Mail.InboxUnreadCount);
		UILabel child = base.DialogObject.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474667928),
			StringTable.Get(-474624785)
		});
		string text;
		// With no starred mail a separate text is used instead of a formatted count.
		if (Player.Current.Mail.StarredCount == 0)
		{
			text = Localization.Get(StringTable.Get(-474667897));
		}
		else
		{
			text = string.Format(Localization.Get(StringTable.Get(-474667670)), Player.Current.Mail.StarredCount);
		}
		child.text = text;
		// The starred title shows count and maximum, so it is refreshed here when that tab is
		// shown.
		if (this.currentTab == 1)
		{
			this.titleLabel.text = string.Format(Localization.Get(StringTable.Get(-474667814)), Player.Current.Mail.StarredCount, Player.Current.MaxStarredMails);
		}
	}

	private static void UpdateBadge(UnityEngine.GameObject badge, int count)
	{
		// A count of zero or less hides the badge.
		if (count > 0)
		{
			badge.SetActive(true);
			badge.GetChild<UILabel>(StringTable.Get(-474624785)).text = count.ToString(StringTable.Get(-474631807));
			WidgetLayoutHelper.ResetAnchors(badge);
		}
		else
		{
			badge.SetActive(false);
		}
	}

	private void SelectButton(UIButton button)
	{
		// The previous button is re-enabled before the new one is disabled. A null button leaves
		// no tab marked.
		if (this.selectedButton != null)
		{
			this.selectedButton.isEnabled = true;
			this.selectedButton = null;
		}
		this.selectedButton = button;
		if (this.selectedButton != null)
		{
			this.selectedButton.isEnabled = false;
		}
	}

	public static void MarkNoticeShown()
	{
		// The next _InitializeDialog reads this flag to show its notice once.
		UnityEngine.PlayerPrefs.SetInt(StringTable.Get(-474667969), 1);
	}

	public static MailDialog Create(IHostingDialog host)
	{
		MailDialog dialog = Mineria.GUI.UIDialog.CreateDialog<MailDialog>(host, StringTable.Get(-474667659));
		// The dialog is hosted at once, unlike CreateHosted, which only creates it for the back
		// action's caller.
		host.HostDialog(dialog);
		return dialog;
	}

	private static IHostedDialog CreateHosted(IHostingDialog host, IHostedDialog previous)
	{
		return Mineria.GUI.UIDialog.CreateDialog<MailDialog>(host, StringTable.Get(-474667659));
	}

	private void OnInboxTabClicked(UnityEngine.GameObject button)
	{
		this.SelectTab(0);
	}

	private void OnStarredTabClicked(UnityEngine.GameObject button)
	{
		this.SelectTab(1);
	}

	private void OnSystemTabClicked(UnityEngine.GameObject button)
	{
		this.SelectTab(2);
	}

	private void OnSentTabClicked(UnityEngine.GameObject button)
	{
		this.SelectTab(3);
	}

	private static void OnComposeClicked(UnityEngine.GameObject button)
	{
		LordMessageDialog.CreateEmpty();
	}
}
