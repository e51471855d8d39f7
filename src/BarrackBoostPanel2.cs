/*
 * Offers to buy troop boosts for all barracks of a building. CanActivate checks the building and
 * player, fills the duration and cost labels, and decides whether the panel can be used.
 * OnActivated re-checks the boost against server time and either shows a priced confirmation,
 * whose dismiss listener makes the purchase, or a plain message.
 */
using UnityEngine;
using System;
using SH.Model;
using SH.GUI.Dialog;

public sealed class BarrackBoostPanel2 : ClickableControl
{
    private UILabel mDailyAmount;
    private UILabel mCoinLabel;

    public BarrackBoostPanel2(GameObject obj, BuildingDialog parent) : base(StringTable.igx(-474628519), obj, parent)
    {
        mDailyAmount = UIObject.GetChild<UILabel>(StringTable.igx(-474628550));
        mCoinLabel = UIObject.GetChild<UILabel>("MobCoinLabel");
        UIObject.GetChild<UILocalize>("TitleLabel").key = StringTable.igx(-474628555);
    }

    protected override bool CanActivate()
    {
        bool result = false;
        // Shows the offer only for a building in state 1, with state at 0, when the player has
        // barrack boosts enabled.
        if (GetSourceData() != null && GetSourceData().State == 1L && ResolveTarget().state == 0 && Player.Current.IsBarrackBoostEnabled)
        {
			// The variable named level holds BuildingType, and only types 7 and 8 pass this check.
			long level = GetSourceData().BuildingType;
            if (level != 7 && level != 8)
            {
                return false;
            }

			DateTime time = ServerClock.GetServerNow();
            if (!GetSourceData().IsTroopBoostActive(time))
            {
                // The total cost is computed from the same server time used for the boost check.
                int coinCount = ResolveTarget().BarrackBoostCostTotal(time);
                // This label shows GameSettings2.LongCooldownSeconds in short duration form.
                mDailyAmount.text = TextHelper.FormatSecondsAs((float)GameSettings2.Current.LongCooldownSeconds, TextHelper.DurationFormat.Short);
                mCoinLabel.text = coinCount.ToString("N0");
                // The result is true only when the total cost is strictly greater than
                // BarrackBoostCost. A total of 500 against a cost of 500 gives false. An already
                // active boost also leaves the result false.
                result = coinCount > ResolveTarget().BarrackBoostCost;
            }
        }

        return result;
    }

    protected override void OnActivated()
    {
		DateTime time = ServerClock.GetServerNow();
        // Time is read again, so a boost that became active after CanActivate leads to the message
        // branch.
        if (!GetSourceData().IsTroopBoostActive(time))
        {
            // The message arguments are the boost ratio, the cooldown duration and the number of
            // unboosted barracks. The total cost goes to the dialog as a long.
            MessageDialog popup = MessageDialog.CreateMessage(Localization.Get(StringTable.igx(-474630924)),
				TextHelper.FormatLocalized(StringTable.igx(-474628580), new object[] { ResolveTarget().BarrackBoostRatio, TextHelper.FormatSecondsAs((float)GameSettings2.Current.LongCooldownSeconds, TextHelper.DurationFormat.Short), ResolveTarget().CountUnboostedBarracks(time) }),
				(long)ResolveTarget().BarrackBoostCostTotal(time));

            var post = popup.DialogObject.GetChild<UILocalize>(StringTable.igx(-474628355), StringTable.igx(-474628401), "TitleLabel");
            post.key = StringTable.igx(-474628392);

            // The purchase is tied to the popup's dismiss listener.
            popup.AddDismissListener(this.OnConfirm);
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474628433)));
        }
    }

    private void OnConfirm()
    {
        // Buys for Player.Current, then resets the controller.
        ResolveTarget().PurchaseAllTroopBoosts(Player.Current);
        controller.Reset();
    }
}
