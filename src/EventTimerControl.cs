/*
 * Shows one countdown or counter label on a UI object, set up in one of three modes. The
 * map-object mode shows available-versus-total builder or sage counts for ids 56 and 57. The item
 * mode is a clickable icon that counts down to a begin time, and the single-time mode counts down
 * to one given time. Each constructor fills only the fields for its own mode. RefreshLabel picks
 * the mode by checking the item, then the second item kind, then the map data, and the label only
 * changes when it runs. CompareTo orders controls by end time.
 */
using UnityEngine;

using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using System;

using SH.Model;
using SH.GUI;

public sealed class EventTimerControl:UIControl,
									 IComparable<EventTimerControl>
{
	#region constructor

	/// <summary>
	/// Map-object mode: ids 56 and 57 load a prefab and enlarge the label text. Any other id clears
	/// the prefab, and RefreshLabel then leaves the label text as it is. The collider is disabled,
	/// so this mode takes no clicks.
	/// </summary>
	public EventTimerControl(GameObject pUIObject, MapObjectData pInfo) : base(StringTable.Get(-474634673), pUIObject)
	{
		mInfo = pInfo;
		mLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474622391));
		mLabel.gameObject.SetActive(true);
		switch (mInfo.Id){
		default:
				UIObject.GetComponent<UIPrefabLoader>().Prefab = null;
				break;

		case 56:
			UIObject.GetComponent<UIPrefabLoader>().Prefab = StringTable.Get(-474634667);
			mLabel.fontSize = 36;
			mLabel.effectDistance = Vector2.one * 1.5f;
			break;
		case 57:
			UIObject.GetComponent<UIPrefabLoader>().Prefab = StringTable.Get(-474634689);
			mLabel.fontSize = 36;
			mLabel.effectDistance = Vector2.one * 1.5f;
			break;

		}
		UIObject.GetComponent<BoxCollider>().enabled = false;
		RefreshLabel();
	}

	public EventTimerControl(GameObject pUIObject, ItemInfo pItemInfo, DateTime pBeginTime, DateTime pEndTime) : base(StringTable.Get(-474634673), pUIObject)
	{
		mItemInfo = pItemInfo;
		mBeginTime = pBeginTime;
		mEndTime = pEndTime;

		mLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474622391));

		// With an item, the icon is clickable and counts down. Without one, a fixed sprite
		// replaces the icon, the label is hidden, and the wider collider is enabled, but no click
		// handler is set in this branch.
		if (mItemInfo != null)
		{
			UIObject.GetComponent<UIPrefabLoader>().Prefab = mItemInfo.IconName;

			BoxCollider mBoxCollider = UIObject.GetComponent<BoxCollider>();
			mBoxCollider.enabled = true;
			mBoxCollider.center = new Vector3(0f, -40f, 0);
			mBoxCollider.size = new Vector3(80f, 160f, 0f);

			mLabel.gameObject.SetActive(true);

			RefreshLabel();

			UIObject.GetEventListener().onClick = MapContinentInfo_OnClick;
		}
		else
		{
			UIObject.GetComponent<UIPrefabLoader>().Prefab = null;

			UIObject.GetChild<UISprite>(StringTable.Get(-474631528)).spriteName = StringTable.Get(-474634745);

			BoxCollider mBoxCollider = UIObject.GetComponent<BoxCollider>();
			mBoxCollider.enabled = true;
			mBoxCollider.center = new Vector3(40f, -40f, 0);
			mBoxCollider.size = new Vector3(160f, 160f, 0f);

			mLabel.gameObject.SetActive(false);
		}


	}

	/// <summary>
	/// Single-time mode counts down to pTime; mEndTime is never set here.
	/// </summary>
	public EventTimerControl(GameObject pUIObject, ItemInfo2 pDragon, DateTime pTime) : base(StringTable.Get(-474634673), pUIObject)
	{
		mDragon = pDragon;
		mBeginTime = pTime;


		mLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474622391));

		UIObject.GetComponent<UIPrefabLoader>().Prefab = mDragon.IconUI;
		UIObject.GetComponent<BoxCollider>().enabled = false;

		RefreshLabel();
	}



	#endregion

	#region -- Properties --
	public bool GetShowTimer()
	{
		return mIsDateCountdown;
	}

	/// <summary>
	/// Refreshes at once so the label's visibility follows the new value immediately.
	/// </summary>
	public void SetShowTimer(bool value)
	{
		mIsDateCountdown = value;
		RefreshLabel();
	}
	#endregion

	#region -- IComparable<EventTimerControl> Methods --
	/// <summary>
	/// Orders by mEndTime only. Controls built by the map-object or single-time constructors keep
	/// DateTime.MinValue there, so they compare equal to each other and sort before any control
	/// with a set end time.
	/// </summary>
	public int CompareTo(EventTimerControl pOther)
	{
		int nRes = 0;

		if (mEndTime > pOther.mEndTime)
		{
			nRes = 1;
		}
		else if (mEndTime < pOther.mEndTime)
		{
			nRes = -1;
		}

		return nRes;
	}
	#endregion

	#region -- Public Methods --
	/// <summary>
	/// Returns true only when it handled a live mode: a begin time not yet passed, or map id 56 or
	/// 57. Once the begin time is past, the label keeps its last text and visibility and false is
	/// returned.
	/// </summary>
	public bool RefreshLabel()
	{
		bool bSuccessful = false;

		if (mItemInfo != null)
		{
			if (mBeginTime >= ServerClock.GetServerNow())
			{
				mLabel.gameObject.SetActive(mIsDateCountdown);
				if (mIsDateCountdown)
				{
					int nTime = (int)(mBeginTime - ServerClock.GetServerNow()).TotalSeconds;

					// The alert fires only on a refresh where the truncated remaining seconds
					// equal exactly 60. For example, 60.9 seconds left gives 60 and fires, while
					// 59.9 gives 59 and does not.
					if (nTime == 60)
					{
						MessageDialog2.ShowMessage(TextHelper.FormatLocalized("QhyqRegion1Oftime", new object[] { mItemInfo.Name }));
					}
					mLabel.text = TextHelper.FormatDurationAs(mBeginTime - ServerClock.GetServerNow(), TextHelper.DurationFormat.MDHM);
				}

				bSuccessful = true;
			}
		}
		else if (mDragon != null)
		{
			if (mBeginTime >= ServerClock.GetServerNow())
			{
				mLabel.gameObject.SetActive(mIsDateCountdown);
				if (mIsDateCountdown)
				{
					mLabel.text = TextHelper.FormatDurationAs(mBeginTime - ServerClock.GetServerNow(), TextHelper.DurationFormat.MDHM);
				}

				bSuccessful = true;
			}
		}
		else if (mInfo != null)
		{
			switch (mInfo.Id)
			{
			case 56:
				// Fills the localized template with the available count and then the total, e.g. 2
				// and 3 for two free builders out of three.
				mLabel.text = string.Format(Localization.Get("AvailableBuildersNumber"), Player.Current.MainCity.AvailableBuilderCount, Player.Current.MainCity.BuilderCount);
				bSuccessful = true;
				break;
			case 57:
				mLabel.text = string.Format(Localization.Get("AvailableBuildersNumber"), Player.Current.MainCity.AvailableSageCount, Player.Current.MainCity.SageCount);
				bSuccessful = true;
				break;

			}

		}



		return bSuccessful;
	}
	#endregion

	void MapContinentInfo_OnClick(GameObject pSender)
	{
		if (mItemInfo != null)
		{
			// Uses the item's Group as the localization key, filled with the item name and the
			// time left until the begin time in the default duration format.
			MessageDialog2.ShowMessage(Localization.Format(mItemInfo.Group,
												 mItemInfo.Name,
												 TextHelper.FormatDurationAs(mBeginTime - ServerClock.GetServerNow(), TextHelper.DurationFormat.Default)));
		}
	}

	#region private fields

	ItemInfo2 mDragon;

	ItemInfo mItemInfo;

	MapObjectData mInfo;

	/// <summary>
	/// Defaults to true, so countdown modes show their label until SetShowTimer(false) hides it.
	/// </summary>
	bool mIsDateCountdown = true;

	DateTime mBeginTime;
	DateTime mEndTime;

	UILabel mLabel;
	#endregion
}
