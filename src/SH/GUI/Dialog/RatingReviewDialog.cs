/*
 * Runs a two-button rating prompt through three screens by rewriting the message, the buttons'
 * localization keys and their click handlers in place. Show creates the dialog and sets up the
 * first screen. On that screen, the first button leads to the _DisplayBadMessages screen and the
 * second to _DisplayLodeMessages. Every handler on those two screens ends in _VoidMessages, which
 * stores the shake pref, sets HaveRated, builds an account request and closes the dialog. Two of
 * those handlers then open a URL.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Dialog
{
    public class RatingReviewDialog : DialogBase
    {
        private void _DisplayMessages()
        {
            SetMessage(Localization.Get(@"UI_ShopScreenRate"));
            // Only this first screen activates the buttons; the later screens reuse them as they
            // are.
            _ratingButton0.gameObject.SetActive(true);
            _ratingButton0.GetChild<UILocalize>(@"button-text").key = @"UI_Buttonlet@sRate";
            // OnLocalize is sent after each key change so the label picks up the new key.
            _ratingButton0.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            // Plain assignment replaces the handler from the previous screen, so each button
            // carries one handler per screen.
            _ratingButton0.GetEventListener().onClick = _OnRatingButton_1_Clicked;
            _ratingButton1.gameObject.SetActive(true);
            _ratingButton1.GetChild<UILocalize>(@"button-text").key = @"UI_Lbutletr@Buttonlet@ToBeh2BetterButtonlet@Later";
            _ratingButton1.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            _ratingButton1.GetEventListener().onClick = _OnRatingButton_2_Clicked;
        }

        private void _DisplayBadMessages()
        {
            SetMessage(Localization.Get(@"UI_Was1genjoyingth1gametoday?"));
            _ratingButton0.GetChild<UILocalize>(@"button-text").key = @"UI_Sure!";
            _ratingButton0.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            // On this screen, "Sure" closes the dialog and opens the profile URL; the other button
            // only closes it.
            _ratingButton0.GetEventListener().onClick = _OnLodeButton_1_Clicked;
            _ratingButton1.GetChild<UILocalize>(@"button-text").key = @"UI_Lbutletr@Buttonlet@ToBeh2BetterButtonlet@Later";
            _ratingButton1.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            _ratingButton1.GetEventListener().onClick = _OnLodeButton_2_Clicked;
        }

        private void _DisplayLodeMessages()
        {
            SetMessage(Localization.Get(@"UI_Canceled"));
            _ratingButton0.GetChild<UILocalize>(@"button-text").key = @"UI_Lbutletr@Buttonlet@ToBeh2BetterButtonlet@Later";
            _ratingButton0.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            // On this screen the buttons swap roles: the first only closes, and the second closes
            // and opens the localized "ShopRateLink" URL.
            _ratingButton0.GetEventListener().onClick = _OnLadeButton_2_Clicked;
            _ratingButton1.GetChild<UILocalize>(@"button-text").key = @"UI_ShopScreenRate";
            _ratingButton1.GetChild<UILocalize>(@"button-text").SendMessage(@"OnLocalize");
            _ratingButton1.GetEventListener().onClick = _OnLdeButton_0_Clicked;
        }

        private void _OnRatingButton_1_Clicked(GameObject game_object)
        {
            _DisplayBadMessages();
        }

        private void _OnRatingButton_2_Clicked(GameObject game_object)
        {
            _DisplayLodeMessages();
        }

        private void _OnLodeButton_1_Clicked(GameObject game_object)
        {
            _VoidMessages();
            // _VoidMessages runs first, so the dialog is already closed when the URL opens.
            Application.OpenURL(ProfileInfo.Current.Region);
        }

        private void _OnLodeButton_2_Clicked(GameObject game_object)
        {
            _VoidMessages();
        }

        private void _OnLadeButton_2_Clicked(GameObject game_object)
        {
            _VoidMessages();
        }

        private void _OnLdeButton_0_Clicked(GameObject game_object)
        {
            _VoidMessages();
            // This path takes its URL from the "ShopRateLink" localization entry, not from
            // ProfileInfo.
            Application.OpenURL(Localization.Get(@"ShopRateLink"));
        }

        private void _VoidMessages()
        {
            // This is the same pref RatingDialog._DestroyDialog stores, so
            // RatingDialog.ShowShakeAnimation also turns false.
            PlayerPrefs.SetInt(@"com.mineria.sh.gui.vmessages.rating.shake", 1);
            PlayerPrefs.Save();
            Player.Current.UserFlag |= (int)UserFlag.HaveRated;
            new ServerRequest145().WithRequest(new AccountRequestBody());
            CloseDialog();
        }

        public static RatingReviewDialog Show()
        {
            RatingReviewDialog dialog = CreateDialog<RatingReviewDialog>(GameViewHelper.GetRootObject(), @"dialog-p-letkr-2");
            // The first screen is set up after CreateDialog returns, once the dialog's objects
            // exist.
            dialog._DisplayMessages();
            return dialog;
        }
    }
}
