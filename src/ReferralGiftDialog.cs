/*
 * Shows a referral gift, the inherited selection, with its sorted items, and claims the gift on
 * confirm. OnSelectionChanged sets the title frame and text from whether the gift has a sender and
 * has expired. It then refills and sorts the item list, and shows a loading marker while no
 * selection is set. Tapping the title frame closes the dialog and, for a gift with a sender, sends
 * the gift id to the server behind a blocking dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH;
using SH.GUI;
using SH.GUI.Dialog;

public sealed class ReferralGiftDialog : ItemListDialog2
{
	private static Comparison<SH.Model.Item> itemComparison;
	
	public ReferralGiftDialog() : base()
	{
	}
	
	protected override void OnSelectionChanged()
	{
		if ((this.IsDisposed == false))
		{
			UILabel titleLabel;
			titleLabel = this.DialogObject.GetChild<UILabel>("Fr", "Title", "Label");
			// A missing selection, a missing sender or an expired gift all get the expired frame
			// and text. Only an unexpired gift with a sender gets the valid-code look.
			if (((this.selection != null) && (this.selection.Sender != null)))
			{
				if (this.selection.IsReferralGiftExpired)
				{
					this.DialogObject.GetChild<UISprite>("Fr", "Title").spriteName = "V8_Module_FRAME_EXTER_NEW";
					titleLabel.text = Localization.Get("UI_REFERRAL_GFIT_EXPIRED");
				}
				else
				{
					this.DialogObject.GetChild<UISprite>("Fr", "Title").spriteName = "V8_Module_FRAME_EXTER_REF";
					titleLabel.text = Localization.Get("UI_POPUP_CODEVALID");
				}
			}
			else
			{
				this.DialogObject.GetChild<UISprite>("Fr", "Title").spriteName = "V8_Module_FRAME_EXTER_NEW";
				titleLabel.text = Localization.Get("UI_REFERRAL_GFIT_EXPIRED");
			}
			this.items.Clear();
			if ((this.selection != null))
			{
				this.items.AddRange(this.selection.Items);
				ObservableList<SH.Model.Item> observableList;
				observableList = this.items;
				Comparison<SH.Model.Item> comparison;
				comparison = ReferralGiftDialog.itemComparison;
				// The comparison delegate is created on first use and cached in a static field
				// shared by all instances.
				if ((((object)comparison) == ((object)null)))
				{
					comparison = new Comparison<SH.Model.Item>(ReferralGiftDialog.compareItems);
					ReferralGiftDialog.itemComparison = comparison;
				}
				observableList.Sort(comparison);
				this.DialogObject.GetChild<UILabel>("Fr", "Ally", "Title").text = Localization.Get("UI_ALLIANCE_NAME");
				// The ally title defaults to the localized alliance name. It is replaced by the
				// template name only when Message is non-empty and matches an event reward.
				if ((string.IsNullOrEmpty(this.selection.Message) == false))
				{
					TextTemplate template;
					template = EventRewardSet.Current.FindReward(this.selection.Message);
					if ((template != null))
					{
						this.DialogObject.GetChild<UILabel>("Fr", "Ally", "Title").text = template.Name;
					}
				}
				this.DialogObject.GetChild("Ally", "Loading").SetActive(false);
			}
			else
			{
				this.DialogObject.GetChild("Ally", "Loading").SetActive(true);
			}
		}
	}
	
	protected override void OnInitializeList()
	{
		this.DialogObject.GetChild("Fr", "Title").GetEventListener().onClick = new UIEventListener.VoidDelegate(this.onConfirmButtonClicked);
	}
	
	public static ReferralGiftDialog OpenReferralGift(GiftOffer gift)
	{
		return UIDialog.CreateDialog<ReferralGiftDialog>(GameViewHelper.GetRootObject(), "DPanel_Avatar_Referral", new object[] { gift });
	}
	
	private void onConfirmButtonClicked(GameObject gameObject)
	{
		// isReady is set on the first tap, so later taps do nothing and the request goes out at
		// most once per dialog.
		if ((this.isReady == false))
		{
			this.isReady = true;
			this.DialogObject.GetChild<UISprite>("Fr", "Title").spriteName = "V8_Module_FRAME_EXTER_YELLOW";
			this.CloseDialog();
			// An expired gift with a sender is still sent; only the sound differs. The dialog
			// closes before the request is built.
			if (((this.selection != null) && (this.selection.Sender != null)))
			{
				if (this.selection.IsReferralGiftExpired)
				{
					Mineria.Audio.AudioManager.PlaySound("SFX_Click_CommonBtn");
				}
				else
				{
					Mineria.Audio.AudioManager.PlaySound("SFX_Popup_code_valid");
				}
				BlockingDialog blockingDialog;
				blockingDialog = BlockingDialog.CreateBlockingDialog();
				BoardStateRequest serverRequest;
				serverRequest = new BoardStateRequest();
				AccountRequestBody request;
				request = new AccountRequestBody();
				request.SetGiftId(this.selection.Id);
				serverRequest.WithRequest(request).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(delegate
				{
					// The blocking dialog is closed here, in the deferred handler.
					blockingDialog.CloseDialog();
				}));
			}
			else
			{
				Mineria.Audio.AudioManager.PlaySound("SFX_Click_CommonBtn");
			}
		}
	}
	
	/// <summary>
	/// Orders items by Index, then by Type when Index is equal. For example, (Index 1, Type 5)
	/// comes before (Index 2, Type 0), which comes before (Index 2, Type 3).
	/// </summary>
	private static int compareItems(SH.Model.Item a, SH.Model.Item b)
	{
		if ((a.Index != b.Index))
		{
			return a.Index.CompareTo(b.Index);
		}
		return a.Type.CompareTo(b.Type);
	}
}
