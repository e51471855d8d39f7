/*
 * A recyclable row of a virtualized list that shows one mail entry. The list assigns Data, Index
 * and Total; assigning different Data moves the PropertyChanged subscription from the old object
 * to the new one and redraws, so the row keeps following later changes of an observable item.
 * Rendering picks the announcement, guild rally or normal mail layout from the entry's status, and
 * selection is shown by copying the pressed sprite into the normal and hover sprites. Taps go
 * through a small closure that hands this row to the callback given at construction.
 */
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class MailListItem : UIControl, IVirtualizedListItem
{
	private UIWidget item;

	private object data;

	private int index;

	private int total;

	private UIButton button;

	private LordNameplate lordNameplate;

	private UILabel timeLabel;

	private UISprite starSprite;

	private UISprite unreadSprite;

	private UILabel titleLabel;

	private UILabel contentLabel;

	private UILabel sentLabel;

	private UILabel receivedLabel;

	private UIPrefabLoader portraitLoader;

	private bool showUnread;

	private bool showStar;

	/// <summary>
	/// showStar and showUnread pick which markers the row may show; a tap hands the row to
	/// callback.
	/// </summary>
	public MailListItem(GameObject go, bool showStar, bool showUnread, ValueCallback<MailListItem> callback) : base(go)
	{
		// The closure keeps the callback and this row, so the click handler can pass the row
		// rather than the clicked GameObject.
		ItemClosure closure = new ItemClosure();
		closure.callback = callback;
		closure.owner = this;
		this.showStar = showStar;
		this.showUnread = showUnread;
		item = UIObject.GetComponent<UIWidget>();
		button = UIObject.GetComponent<UIButton>();
		lordNameplate = new LordNameplate(UIObject.GetChild("PlayerMail", "Player Info"));
		portraitLoader = UIObject.GetChild<UIPrefabLoader>("PlayerMail", "Portrait Stage");
		timeLabel = UIObject.GetChild<UILabel>("Template", "Time Label");
		titleLabel = UIObject.GetChild<UILabel>("Template", "Title Label");
		contentLabel = UIObject.GetChild<UILabel>("Template", "Content Label");
		sentLabel = UIObject.GetChild<UILabel>("Template", "Sent Label");
		receivedLabel = UIObject.GetChild<UILabel>("Template", "Received Label");
		starSprite = UIObject.GetChild<UISprite>("Template", "Star");
		unreadSprite = UIObject.GetChild<UISprite>("Template", "Unread");
		UIObject.GetEventListener().onClick = closure.OnClick;
		// Rows start in the unselected look until data arrives.
		ResetButtonSprites();
	}

	public UIWidget Item
	{
		get
		{
			return item;
		}
	}

	public object Data
	{
		get
		{
			return data;
		}
		set
		{
			// Reference comparison: assigning the same object again neither resubscribes nor
			// redraws.
			if (data != value)
			{
				// Unsubscribing before the field changes is what detaches the handler from the old
				// object; doing it afterwards would leave the old item still driving this row.
				Unsubscribe();
				data = value;
				Subscribe();
				UpdateView();
			}
		}
	}

	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			// Changing Index or Total restores the unselected sprites without redrawing, so a
			// selected row looks unselected until its next UpdateView.
			if (index != value)
			{
				index = value;
				ResetButtonSprites();
			}
		}
	}

	public int Total
	{
		get
		{
			return total;
		}
		set
		{
			if (total != value)
			{
				total = value;
				ResetButtonSprites();
			}
		}
	}

	protected override void _DisposeInternal()
	{
		// Setting Data to null detaches the PropertyChanged handler before the base disposal;
		// UpdateView then returns early because there is no data.
		Data = null;
		base._DisposeInternal();
	}

	private void Subscribe()
	{
		// Only ObservableEntity data is watched; other data is drawn once on assignment.
		ObservableEntity observableEntity = data as ObservableEntity;
		if (observableEntity != null)
		{
			observableEntity.PropertyChanged += OnDataPropertyChanged;
		}
	}

	private void Unsubscribe()
	{
		ObservableEntity observableEntity = data as ObservableEntity;
		if (observableEntity != null)
		{
			observableEntity.PropertyChanged -= OnDataPropertyChanged;
		}
	}

	private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		UpdateView();
	}

	private void ResetButtonSprites()
	{
		button.normalSprite = (button.hoverSprite = "common_button_small_light");
		button.pressedSprite = (button.disabledSprite = "common_button_small_grey");
	}

	private string HighlightSentPrefix(string text)
	{
		string prefix = Localization.Get("Common_PrefixSent");
		string result;
		if (text.StartsWith(prefix))
		{
			result = text.Replace(prefix, string.Format("[ffffff]{0}[-] ", prefix));
		}
		else
		{
			result = text;
		}
		return result;
	}

	private void UpdateView()
	{
		// Anything other than ArmyData leaves the row as it was drawn before.
		ArmyData mail = data as ArmyData;
		if (!(mail != null))
		{
			return;
		}
		bool selected = mail.IsSelected;
		// Status 4 shows only the announcement layout and 3 only the guild rally layout, and
		// neither is ever drawn as selected; every other status uses the player mail layout.
		switch (mail.Status)
		{
		case 4:
			UIObject.GetChild("PlayerMail").SetActive(false);
			UIObject.GetChild("GuildMail").SetActive(false);
			UIObject.GetChild("Template").SetActive(false);
			UIObject.GetChild("Announcement").SetActive(true);
			UIObject.GetChild("GuildRally").SetActive(false);
			selected = false;
			break;
		case 3:
			UIObject.GetChild("PlayerMail").SetActive(false);
			UIObject.GetChild("GuildMail").SetActive(false);
			UIObject.GetChild("Template").SetActive(false);
			UIObject.GetChild("Announcement").SetActive(false);
			UIObject.GetChild("GuildRally").SetActive(true);
			selected = false;
			break;
		default:
			UIObject.GetChild("PlayerMail").SetActive(true);
			UIObject.GetChild("GuildMail").SetActive(true);
			UIObject.GetChild("Template").SetActive(true);
			UIObject.GetChild("Announcement").SetActive(false);
			UIObject.GetChild("GuildRally").SetActive(false);
			sentLabel.gameObject.SetActive(mail.IsSent);
			receivedLabel.gameObject.SetActive(!mail.IsSent);
			lordNameplate.SetLordInfo(mail.Sender);
			portraitLoader.Prefab = mail.Sender.PortraitPrefab;
			// Elapsed time since SentAt on the server clock, inserted into the localized
			// posted-time template.
			timeLabel.text = string.Format(Localization.Get("Forum_PostedTime"), TextHelper.FormatDuration(ServerClock.GetServerNow() - mail.SentAt));
			titleLabel.text = mail.TitlePreview;
			contentLabel.text = mail.ContentPreview;
			// The unread marker needs an unread mail, a row that allows the marker and a mail not
			// marked as sent.
			unreadSprite.gameObject.SetActive(!mail.IsRead && showUnread && !mail.IsSent);
			if (showStar)
			{
				starSprite.gameObject.SetActive(true);
				starSprite.spriteName = (mail.IsStarred ? "common_inboxstartag" : "common_inboxstartag_gray");
			}
			else
			{
				starSprite.gameObject.SetActive(false);
			}
			break;
		}
		if (selected)
		{
			// The selected look shows the pressed sprite in the normal and hover states too.
			button.normalSprite = (button.hoverSprite = button.pressedSprite);
		}
		else
		{
			ResetButtonSprites();
		}
	}

	private sealed class ItemClosure
	{
		internal ValueCallback<MailListItem> callback;

		internal MailListItem owner;

		/// <summary>
		/// The tapped GameObject is ignored; the callback always receives the owning row.
		/// </summary>
		internal void OnClick(GameObject go)
		{
			callback(owner);
		}
	}
}
