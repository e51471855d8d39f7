/*
 * UI control that shows one troop in a cell: background, badge, empty icon, amount label, unit
 * prefab and a detail panel. The Troop setter moves the PropertyChanged subscription to the new
 * troop, and every property setter then calls _Refresh, which redraws the whole control. With a
 * troop, the detail is scaled to the background width and given the unit that the tile provider
 * returns for the troop's type and level. The background sprite is chosen from the selection state
 * and whether the unit is a hero, and the control is greyed when the amount is not positive.
 * Without a troop it shows the empty icon and the empty-cell sprites. Clicks are forwarded to
 * registered EventHandlers with this control as sender.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

//=======================================================================================
public sealed class TroopItemControl : UIControl
{
	//===================================================================================
	private Troop mTroop;
	private bool mSelected;
	private UISprite mBackground;
	private UISprite mBadge;
	private UISprite mEmptyIcon;
	private UILabel mAmountLabel;
	private UIPrefabLoader mPrefabLoader;
	private TroopDetail mDetail;
	/// <summary>
	/// Supplies the unit shown in the detail, looked up by troop type and level.
	/// </summary>
	private ITileProvider mTileProvider;
	private bool mShowBadge = true;
	private bool mShowDetail = true;
	private bool mShowAmount = true;
	private DisposableEvent mClickEvent = new DisposableEvent();
	//===================================================================================
	public TroopItemControl(GameObject aObject, ITileProvider aTileProvider)
		: base(StringTable.Get(-474636049), aObject)
	{
		mBackground = UIObject.GetComponent<UISprite>();
		mPrefabLoader = UIObject.GetComponent<UIPrefabLoader>();
		mEmptyIcon = MineriaExtensions.GetChild<UISprite>(UIObject, StringTable.Get(-474636088));
		mBadge = MineriaExtensions.GetChild<UISprite>(UIObject, StringTable.Get(-474636089));
		mAmountLabel = MineriaExtensions.GetChild<UILabel>(UIObject, new object[] { StringTable.Get(-474636078), StringTable.Get(-474624785) });
		mDetail = new TroopDetail(MineriaExtensions.GetChild(UIObject, StringTable.Get(-474636113)));
		mTileProvider = aTileProvider;
		MineriaExtensions.GetEventListener(UIObject).onClick = new UIEventListener.VoidDelegate(_OnClick);
	}
	//===================================================================================
	public Troop Troop
	{
		get
		{
			return mTroop;
		}
		set
		{
			// The subscription moves only when the reference changes, so a handler is never added
			// twice.
			if (!object.ReferenceEquals(mTroop, value))
			{
				if (mTroop != null)
				{
					mTroop.PropertyChanged -= _OnTroopPropertyChanged;
				}
				mTroop = value;
				if (mTroop != null)
				{
					mTroop.PropertyChanged += _OnTroopPropertyChanged;
				}
			}
			// The refresh runs even when the same troop is assigned again, so reassigning forces a
			// redraw.
			_Refresh();
		}
	}
	//===================================================================================
	public bool Selected
	{
		get
		{
			return mSelected;
		}
		set
		{
			mSelected = value;
			_Refresh();
		}
	}
	//===================================================================================
	public bool ShowBadge
	{
		get
		{
			return mShowBadge;
		}
		set
		{
			mShowBadge = value;
			_Refresh();
		}
	}
	//===================================================================================
	public bool ShowDetail
	{
		get
		{
			return mShowDetail;
		}
		set
		{
			mShowDetail = value;
			_Refresh();
		}
	}
	//===================================================================================
	public bool ShowAmount
	{
		get
		{
			return mShowAmount;
		}
		set
		{
			mShowAmount = value;
			_Refresh();
		}
	}
	//===================================================================================
	public void AddClickListener(EventHandler aHandler)
	{
		mClickEvent.Register(aHandler);
	}
	//===================================================================================
	public void RemoveClickListener(EventHandler aHandler)
	{
		mClickEvent.Unregister(aHandler);
	}
	//===================================================================================
	public UISprite GetBackground()
	{
		return mBackground;
	}
	//===================================================================================
	protected override void _DisposeInternal()
	{
		mClickEvent.Dispose();
		// Setting Troop to null unsubscribes and redraws the empty state while mDetail still
		// exists; destroying the detail first would leave that refresh without it.
		Troop = null;
		ResourceHelper.DestroyAndClear<TroopDetail>(ref mDetail);
		base._DisposeInternal();
	}
	//===================================================================================
	private void _OnTroopPropertyChanged(object aSender, PropertyChangedEventArgs aArgs)
	{
		PropertyNameCollection names = new PropertyNameCollection(aArgs);
		// Only changes whose names include this one key trigger a redraw.
		if (names.Contains(new object[] { StringTable.Get(-474631756) }))
		{
			_Refresh();
		}
	}
	//===================================================================================
	private void _Refresh()
	{
		if (mTroop != null)
		{
			mDetail.Root().SetActive(mShowDetail);
			// The detail is kept 24 narrower than the background and scaled to the background
			// width over 224: width 224 gives scale 1, and width 112 gives 0.5.
			mDetail.MaxWidth(mBackground.width - 24);
			mDetail.Scale(mBackground.width / 224f);
			mDetail.SetUnit(mTileProvider.GetTile(mTroop.Type, mTroop.Level));

			string spriteName;
			// Selection wins over the hero sprite, and the hero sprite wins over the normal one.
			if (mSelected)
			{
				spriteName = StringTable.Get(-474636101);
			}
			else if (mDetail.GetUnit().IsHero)
			{
				spriteName = StringTable.Get(-474628138);
			}
			else
			{
				spriteName = StringTable.Get(-474628164);
			}
			mBackground.spriteName = spriteName;

			mBadge.gameObject.SetActive(mShowBadge);
			mEmptyIcon.gameObject.SetActive(false);
			// The label's parent is toggled, so the whole amount container hides together.
			mAmountLabel.transform.parent.gameObject.SetActive(mShowAmount);
			mAmountLabel.text = string.Format(StringTable.Get(-474628156), mTroop.Amount);
			mPrefabLoader.Prefab = mDetail.GetUnit().visual.PrefabForCurrentVersion;
			// Amounts of zero or less grey out the whole control; the empty state below always
			// removes the grey.
			MineriaExtensions.Grayscale(UIObject, mTroop.Amount <= 0L);
		}
		else
		{
			// An empty cell has its own selected and unselected background sprites.
			mBackground.spriteName = mSelected ? StringTable.Get(-474636158) : StringTable.Get(-474635928);
			mDetail.Root().SetActive(false);
			mBadge.gameObject.SetActive(false);
			mEmptyIcon.gameObject.SetActive(true);
			mAmountLabel.transform.parent.gameObject.SetActive(false);
			mPrefabLoader.Prefab = null;
			MineriaExtensions.Grayscale(UIObject, false);
		}
	}
	//===================================================================================
	private void _OnClick(GameObject aObject)
	{
		mClickEvent.Invoke(this, null);
	}
	//===================================================================================
}
//=======================================================================================
