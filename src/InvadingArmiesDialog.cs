/*
 * Side panel listing the player's invading armies, one list item per army, kept in step with the
 * report's InvadingArmies collection. Initialization subscribes to collection changes and builds
 * the first list. Every change resizes the item pool, reassigns armies in collection order and
 * restores the selection by army ID. Destruction unsubscribes and then disposes every item.
 */
using System;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;

using SH.Model;
using SH.GUI;

public sealed class InvadingArmiesDialog : UIDialog
{
	#region Fields
	private int mItemSy;

	private Player mPlayer;

	private Army mSelectedArmy;

	private UIScrollView mScrollView;

	//词条列表
	private System.Collections.Generic.List<ArmyListItem2> mItemList;
	#endregion

	#region Constructors and Destructor
	public InvadingArmiesDialog()
	{
	}
	#endregion

	#region Unity Methods

	protected void _InitializeDialog(Player pPlayer)
	{
		this.mPlayer = pPlayer;
		this.mPlayer.Report.InvadingArmies.CollectionChanged += ArmyNumberCehange;
		this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

		var windowSize = AppEnvironment.GetManualScreenSize();
		var panelSprite = DialogObject.GetChild<UISprite>("SpriteBlank");
		panelSprite.height = (int)windowSize.y;
		// Puts the panel centre half a screen width plus half a panel width left of the origin.
		// With a 1280 wide screen and a 400 wide panel, x is -840.
		DialogObject.transform.localPosition = new Vector3((windowSize.x / -2) - (panelSprite.width / 2), 0, DialogObject.transform.localPosition.z);



		mScrollView = DialogObject.GetChild<UIScrollView>("Panel");

		// Y of the top item. The cast comes before the integer division, so a 720 high screen
		// gives 510 / 2 - 140 = 115; each later item sits 240 lower.
		mItemSy = (int)(windowSize.y - 210) / 2 - 140;


		mItemList = new System.Collections.Generic.List<ArmyListItem2>();

		ArmyNumberCehange();




		// The scroll reset is queued for a later update rather than run here.
		Mineria.Utils.UpdateManager.BeginInvoke(new Action(() => ((UIScrollView)mScrollView.GetComponent(typeof(UIScrollView))).ResetPosition()));
	}

	protected override void _DestroyDialog()
	{
		this.mPlayer.Report.InvadingArmies.CollectionChanged -= ArmyNumberCehange;

		for (int i = 0; i < mItemList.Count; ++i)
		{
			mItemList[i].Dispose();
		}

		base._DestroyDialog();
	}

	private void ArmyNumberCehange(object pSender, Mineria.Data.CollectionChangedEventArgs pArgs)
	{
		ArmyNumberCehange();
	}

	private void ArmyNumberCehange()
	{
		int i;

		//调整数
		while (mItemList.Count > mPlayer.Report.InvadingArmies.Count)
		{
			ArmyListItem2 item = mItemList[0];

			mItemList.RemoveAt(0);

			item.Dispose();
		}



		//调整
		while (mItemList.Count < mPlayer.Report.InvadingArmies.Count)
		{
			ArmyListItem2 item = new ArmyListItem2(mScrollView.gameObject);
			item.AddClickListener(new ValueCallback<ArmyListItem2>(ArmySelected));
			mItemList.Add(item);
		}

		//当前选中的
		bool bSelected = false;

		//信息刷新
		if (mPlayer.Report.InvadingArmies.Count > 0)
		{
			Army[] InvadingArmies = new Army[mPlayer.Report.InvadingArmies.Count];
			mPlayer.Report.InvadingArmies.Values.CopyTo(InvadingArmies, 0);

			for (i = 0; i < InvadingArmies.Length; ++i)
			{
				mItemList[i].SetArmy(InvadingArmies[i]);
				mItemList[i].UIObject.transform.localPosition = new Vector3(0, mItemSy - 240 * i, 0);

				// Re-selecting by ArmyID moves the description marker to the army's new row after
				// a reorder; bSelected stops a second match.
				if (!bSelected && mSelectedArmy != null && mSelectedArmy.ArmyID == mItemList[i].GetArmy().ArmyID)
				{
					ArmySelected(mItemList[i]);

					bSelected = true;
				}
			}
		}

		// When nothing matches, including the first build where nothing is selected yet, the
		// selection is cleared and the description hidden.
		if (!bSelected)
		{
			mSelectedArmy = null;
			mScrollView.GetChild("DescriptionOnObject").SetActive(false);
		}
	}

	private void ArmySelected(ArmyListItem2 item)
	{
		mSelectedArmy = item.GetArmy();

		mScrollView.GetChild("DescriptionOnObject").SetActive(true);
		TweenPosition.Begin(mScrollView.GetChild("DescriptionOnObject"), 0.2f, item.UIObject.transform.localPosition);
	}
	#endregion

	#region Public Methods
	public static InvadingArmiesDialog ShowInvadingArmies(Player info)
	{
		return UIDialog.CreateDialog<InvadingArmiesDialog>(GameViewHelper.GetRootObject(), "WindowMapWarInfo", info);
	}
	#endregion
}
