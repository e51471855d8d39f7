/*
 * Binds one row of a virtualized list to a data object, normally a Guild, and redraws the row
 * whenever that object, its index or the list total changes. Setting Data unhooks the old object's
 * PropertyChanged event, hooks the new one and refreshes, so later changes on an ObservableEntity
 * update the row without the list rebinding it. The Guild's stateCode picks whether the row shows
 * guild content, a loading placeholder or a more-items placeholder, and only the content state
 * fills the labels, emblem and status icons. Clicks go to the callback given at construction, with
 * this item as the argument.
 */
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

public sealed partial class GuildMemberListItem : UIControl, IVirtualizedListItem {

	private UIWidget mItem;
	private UIButton mButton;
	private object mData;
	private int mIndex;
	private int mTotal;
	private UILabel mRankLabel;
	private UISprite mRankIcon;
	private EmblemView mEmblem;
	private UILabel mNameLabel;
	private UILabel mInfoLabel;
	private UILabel mValueLabel;
	private GameObject mStatusRoot;


	/// <summary>
	/// Child widgets are looked up by name here; the click handler passes this item rather than the
	/// GameObject, so the callback can read Data and Index.
	/// </summary>
	public GuildMemberListItem(GameObject itemObject, ValueCallback<GuildMemberListItem> callback) : base(itemObject) {
		mItem = UIObject.GetComponent<UIWidget>();
		mButton = UIObject.GetComponent<UIButton>();
		mRankLabel = UIObject.GetChild<UILabel>("Rank");
		mRankIcon = UIObject.GetChild<UISprite>("Rank Icon");
		mEmblem = new EmblemView(UIObject.GetChild("Emblem"));
		mNameLabel = UIObject.GetChild<UILabel>("Name");
		mInfoLabel = UIObject.GetChild<UILabel>("Info");
		mValueLabel = UIObject.GetChild<UILabel>("Value");
		mStatusRoot = UIObject.GetChild("Status");
		UIObject.GetEventListener().onClick = go => callback(this);
	}

	public UIWidget Item {
		get { return mItem; }
	}

	public object Data {
		get { return mData; }
		set {
			// Reference comparison: assigning the same object again does nothing, so no second
			// handler is added and no redraw happens.
			if (mData != value) {
				_UnhookData();
				mData = value;
				_HookData();
				_UpdateContent();
			}
		}
	}

	public int Index {
		get { return mIndex; }
		set {
			if (mIndex != value) {
				mIndex = value;
				// _UpdateBackground assigns the same fixed sprites whatever the index, so a change
				// here also clears any selected look that _UpdateContent set.
				_UpdateBackground();
			}
		}
	}

	public int Total {
		get { return mTotal; }
		set {
			if (mTotal != value) {
				mTotal = value;
				_UpdateBackground();
			}
		}
	}


	protected override void _DisposeInternal() {
		// Clearing Data through the setter unhooks the PropertyChanged handler, so the entity no
		// longer calls into this disposed item.
		Data = null;
		base._DisposeInternal();
	}


	private void _HookData() {
		// Only ObservableEntity instances are tracked; other data objects are drawn once and not
		// followed.
		ObservableEntity entity = mData as ObservableEntity;
		if (entity != null)
			entity.PropertyChanged += _OnDataPropertyChanged;
	}


	private void _UnhookData() {
		ObservableEntity entity = mData as ObservableEntity;
		if (entity != null)
			entity.PropertyChanged -= _OnDataPropertyChanged;
	}


	/// <summary>
	/// Any property change redraws the whole row; the property name is not inspected.
	/// </summary>
	private void _OnDataPropertyChanged(object sender, PropertyChangedEventArgs e) {
		_UpdateContent();
	}


	/// <summary>
	/// Unselected look: normal and hover share one sprite, pressed and disabled share another.
	/// </summary>
	private void _UpdateBackground() {
		mButton.normalSprite = mButton.hoverSprite = StringTable.igx(-474632732);
		mButton.pressedSprite = mButton.disabledSprite = StringTable.igx(-474632763);
	}


	/// <summary>
	/// The row's own sprite and five named children belong to the content state; the last two
	/// children are the loading and more placeholders.
	/// </summary>
	private void _ShowState(bool content, bool loading, bool more) {
		UIObject.GetComponent<UISprite>().enabled = content;
		UIObject.GetChild(StringTable.igx(-474635600)).SetActive(content);
		UIObject.GetChild(StringTable.igx(-474639887)).SetActive(content);
		UIObject.GetChild(StringTable.igx(-474639909)).SetActive(content);
		UIObject.GetChild(StringTable.igx(-474636089)).SetActive(content);
		UIObject.GetChild(StringTable.igx(-474639957)).SetActive(content);
		UIObject.GetChild(StringTable.igx(-474624496)).SetActive(loading);
		UIObject.GetChild(StringTable.igx(-474638101)).SetActive(more);
	}


	private void _UpdateContent() {
		Guild guild = mData as Guild;
		// Non-Guild data, including null after disposal, leaves the row as it was.
		if (guild == null) return;

		bool selected = guild.IsSelected;
		// Placeholder states (2 and 1) force selected off so a placeholder never shows the
		// highlight; any other code besides 0 changes no widgets but still applies the selection
		// background below.
		switch (guild.stateCode) {
			case 2:
				_ShowState(false, false, true);
				selected = false;
				break;
			case 1:
				_ShowState(false, true, false);
				selected = false;
				break;
			case 0:
				_ShowState(true, false, false);
				_ShowGuild(guild);
				break;
		}

		// The selected look reuses the pressed sprite for normal and hover.
		if (selected)
			mButton.normalSprite = mButton.hoverSprite = mButton.pressedSprite;
		else
			_UpdateBackground();
	}


	private void _ShowGuild(Guild guild) {
		// Rank is the one-based position, e.g. Index 0 shows 1; the rank icon shows only for Index
		// below 99, so ranks 1 to 99.
		mRankLabel.text = string.Format(StringTable.igx(-474621606), Index + 1);
		mRankIcon.enabled = Index < 99;
		mValueLabel.text = guild.GuildStatsValue.ToString(StringTable.igx(-474631807));
		mEmblem.SetEmblem(Emblem.FromPacked(guild.CoA));
		mNameLabel.text = string.Format(Localization.Get(StringTable.igx(-474639985)), guild.Name, guild.ShortCode);

		// The GuildGiftDisabled setting picks one of two info formats; both receive the same four
		// arguments: leader, member count, list page size and gift level.
		string format = GameSettings2.Current.GuildGiftDisabled ? StringTable.igx(-474639768) : StringTable.igx(-474639795);
		mInfoLabel.text = TextHelper.FormatLocalized(format, new object[] { guild.Leader, guild.MemberCount, GameSettings2.Current.ListPageSize, guild.GiftLevel });

		// Both status icons start hidden so a reused row does not keep the icon of the guild it
		// showed before.
		mStatusRoot.GetChild(StringTable.igx(-474643746)).SetActive(false);
		mStatusRoot.GetChild(StringTable.igx(-474628072)).SetActive(false);

		// For a guild on another continent, the kingdom id is combined with the name already
		// formatted above.
		if (guild.Continent != Player.Current.Continent)
			mNameLabel.text = string.Format(StringTable.igx(-474643350), guild.Continent.KingdomId, mNameLabel.text);

		// stateText selects at most one status treatment; two values show the stat value as a
		// duration in seconds instead of a number, and text matching none leaves both icons
		// hidden.
		string state = guild.stateText;
		if (state != null) {
			if (state == StringTable.igx(-474643746)) {
				mStatusRoot.GetChild(StringTable.igx(-474643746)).SetActive(true);
				mStatusRoot.GetChild(StringTable.igx(-474628072)).SetActive(false);
			} else if (state == StringTable.igx(-474628072)) {
				mStatusRoot.GetChild(StringTable.igx(-474643746)).SetActive(false);
				mStatusRoot.GetChild(StringTable.igx(-474628072)).SetActive(true);
				mStatusRoot.GetChild<UISprite>(StringTable.igx(-474628072)).spriteName = StringTable.igx(-474643409);
			} else if (state == StringTable.igx(-474643333) || state == StringTable.igx(-474643384)) {
				mValueLabel.text = TextHelper.FormatSeconds((float)guild.GuildStatsValue);
			} else if (state == StringTable.igx(-474643367)) {
				mStatusRoot.GetChild(StringTable.igx(-474643746)).SetActive(false);
				mStatusRoot.GetChild(StringTable.igx(-474628072)).SetActive(true);
				mStatusRoot.GetChild<UISprite>(StringTable.igx(-474628072)).spriteName = GameSettings2.Current.PrivacyUrl;
			}
		}

		// Runs last, after every label has its final text.
		WidgetLayoutHelper.ResetAnchors(UIObject.GetChild(StringTable.igx(-474639957)));
	}
}
