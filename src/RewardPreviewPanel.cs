/*
 * Shows a vertical stack of requirement badges for the Technology passed to SetCurrentInfo,
 * rebuilding every badge on each change. The first badge is the required building and level, then
 * one per prerequisite technology, then one for each cost of crystal, mithril or gold above zero;
 * each is marked met or not from the player's main city or technologies. Badges are created inside
 * the container and destroyed on refresh and on dispose.
 */
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;

public sealed class RewardPreviewPanel : DisposableObject {

	private List<StatusBadgeControl> mBadges;
	private UIWidget mContainer;
	private Technology mCurrentInfo;


	public RewardPreviewPanel(UIWidget container) {
		mContainer = container;
		mBadges = new List<StatusBadgeControl>();
	}


	public UIWidget GetContainer() {
		return mContainer;
	}


	public Technology GetCurrentInfo() {
		return mCurrentInfo;
	}


	public void SetCurrentInfo(Technology info) {
		// Reference check: setting the same object again does not rebuild, so later changes to the
		// player's resources show only after a different value is set.
		if (mCurrentInfo != info) {
			mCurrentInfo = info;
			_Refresh();
		}
	}


	protected override void _DisposeInternal() {
		_ClearBadges();
	}


	private void _ClearBadges() {
		for (int i = 0; i < mBadges.Count; i++) {
			ResourceHelper.DestroyObject(mBadges[i]);
		}
		mBadges.Clear();
	}


	private void _AddBadge(string text, bool met, string spriteName, int width, int height) {
		StatusBadgeControl badge = new StatusBadgeControl(mContainer.gameObject);
		badge.SetValueText(text);
		badge.SetBadgeLarge(met);
		badge.GetIconSprite().spriteName = spriteName;
		badge.GetIconSprite().width = width;
		badge.GetIconSprite().height = height;
		mBadges.Add(badge);
	}


	private void _Refresh() {
		_ClearBadges();
		// Null clears the badges and leaves the container height unchanged.
		if (mCurrentInfo == null) return;

		MapObjectData building = FormationTable.Current.GetCell(mCurrentInfo.category.Bonus, mCurrentInfo.category.Reward);
		_AddBadge(string.Format(Localization.Get(StringTable.igx(-474651298)), building.Name, mCurrentInfo.category.Reward),
			Player.Current.MainCity.CheckSelfCondition(mCurrentInfo.category.Bonus, mCurrentInfo.category.Reward),
			StringTable.igx(-474651381), 88, 84);

		if (mCurrentInfo.prerequisites != null) {
			for (int i = 0; i < mCurrentInfo.prerequisites.Length; i++) {
				Technology required = UnitLayoutData.Current.GetUnit(mCurrentInfo.prerequisites[i].FirstValue, mCurrentInfo.prerequisites[i].SecondValue);
				_AddBadge(string.Format(Localization.Get(StringTable.igx(-474651298)), required.Name, mCurrentInfo.prerequisites[i].SecondValue),
					BuildingSlot.IsRequirementMet(Player.Current.Technologies, mCurrentInfo.prerequisites[i]),
					StringTable.igx(-474651368), 64, 60);
			}
		}

		if (mCurrentInfo.category.Crystal > 0) {
			_AddBadge(mCurrentInfo.category.Crystal.ToString(StringTable.igx(-474631807)),
				Player.Current.MainCity.CrystalAvailable >= mCurrentInfo.category.Crystal,
				StringTable.igx(-474651160), 88, 84);
		}
		if (mCurrentInfo.category.Mithril > 0) {
			_AddBadge(mCurrentInfo.category.Mithril.ToString(StringTable.igx(-474631807)),
				Player.Current.MainCity.MithrilAvailable >= mCurrentInfo.category.Mithril,
				StringTable.igx(-474651151), 88, 84);
		}
		if (mCurrentInfo.category.Gold > 0) {
			_AddBadge(mCurrentInfo.category.Gold.ToString(StringTable.igx(-474631807)),
				Player.Current.MainCity.GoldAvailable >= mCurrentInfo.category.Gold,
				StringTable.igx(-474651170), 88, 84);
		}

		// Stacks badges 128 units apart starting at -164, e.g. the third badge (i = 2) sits at
		// -420, and three badges make the container 512 high.
		for (int i = 0; i < mBadges.Count; i++) {
			mBadges[i].UIObject.transform.localPosition = new Vector3(0f, -164 - i * 128, 0f);
		}
		mContainer.height = 128 * (mBadges.Count + 1);
	}
}
