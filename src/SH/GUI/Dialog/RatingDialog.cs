/*
 * Asks the player to rate the game with three choices, recording the outcome in PlayerPrefs and
 * the player's HaveRated flag. Rate stores a pending-reward pref, sets the flag, closes the dialog
 * and opens the URL held in ProfileInfo.Current.Region. Later stores a remind pref, and Never sets
 * the flag. The static CheckRatingRewards sends an account request while the pending-reward pref
 * is 1, and a successful response resets it to 0. Destroying the dialog stores the shake pref as
 * 1, which makes ShowShakeAnimation false from then on.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Dialog
{
    public class RatingDialog : UIDialog
    {
        /// <summary>
        /// The value 1 means a rating was chosen but the reward is not yet confirmed.
        /// _HandleRatingRewardResponse resets it to 0.
        /// </summary>
        public const string RATING_DIALOG_PENDING_REWARD = @"com.mineria.sh.gui.dialog.rating.pending";
        public const string RATING_DIALOG_REMIND_ME_LATER = @"com.mineria.sh.gui.dialog.rating.later";

        protected void _InitializeDialog()
        {
            _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
            _fullScreenEffect = FullScreenEffect.Disabled;

            // The localized message takes GameSettings2.Current.MaxBroadcastQueue as its only
            // format argument.
            DialogObject.GetChild<UILabel>(@"rating-text").text = TextHelper.FormatLocalized(@"_IF_RATING_MESSAGE_", new object[] { GameSettings2.Current.MaxBroadcastQueue });
            DialogObject.GetEventListener(@"rating-button-rate").onClick = _OnRatingButtonClicked;
            DialogObject.GetEventListener(@"rating-button-never").onClick = _OnNeverButtonClicked;
            DialogObject.GetEventListener(@"rating-button-later").onClick = _OnLaterButtonClicked;
        }

        public static RatingDialog Show()
        {
            return CreateDialog<RatingDialog>(GameViewHelper.GetRootObject(), @"dialog-p-letkr");
        }

        public static bool ShowShakeAnimation {
            get
            {
                // True while the pref is unset or 0. It turns false once _DestroyDialog or
                // RatingReviewDialog._VoidMessages stores 1.
                return PlayerPrefs.GetInt(@"com.mineria.sh.gui.vmessages.rating.shake", 0) == 0;
            }
        }

        public static void CheckRatingRewards()
        {
            // Only a stored 1 sends the request. The response callback is appended to any existing
            // deferred handler rather than replacing it.
            if (PlayerPrefs.GetInt(RATING_DIALOG_PENDING_REWARD, 0) == 1) {
                ServerRequest<AccountRequestBody, BaseResponse> api = new ServerRequest145().WithRequest(new AccountRequestBody {
                    UserId = Player.Current.Id
                });
                api.SetDeferredHandler(api.GetDeferredHandler() + new ServerRequest<AccountRequestBody, BaseResponse>.ResponseCallback(_HandleRatingRewardResponse));
            }
        }

        protected override void _DestroyDialog()
        {
            // Saved at once so the value persists even if the app stops right after.
            PlayerPrefs.SetInt(@"com.mineria.sh.gui.vmessages.rating.shake", 1);
            PlayerPrefs.Save();
            base._DestroyDialog();
        }

        private void _OpenRatingLink()
        {
            Application.OpenURL(ProfileInfo.Current.Region);
        }

        private static void _HandleRatingRewardResponse(BaseResponse response, ManagedSocket request)
        {
            // Only a successful response resets the pending pref. Otherwise it stays 1, and the
            // next CheckRatingRewards call sends the request again.
            if (BaseResponse.SUCCESS(response)) {
                Player.Current.UserFlag |= (int)UserFlag.HaveRated;
                PlayerPrefs.SetInt(RATING_DIALOG_PENDING_REWARD, 0);
            }
        }

        private void _OnRatingButtonClicked(GameObject game_object)
        {
            // The pref is saved before the link opens, so CheckRatingRewards can claim the reward
            // on a later run.
            PlayerPrefs.SetInt(RATING_DIALOG_PENDING_REWARD, 1);
            PlayerPrefs.Save();
            Player.Current.UserFlag |= (int)UserFlag.HaveRated;
            CloseDialog();
            _OpenRatingLink();
        }

        private void _OnNeverButtonClicked(GameObject game_object)
        {
            Player.Current.UserFlag |= (int)UserFlag.HaveRated;
            new ServerRequest145().WithRequest(new AccountRequestBody());
            CloseDialog();
        }

        private void _OnLaterButtonClicked(GameObject game_object)
        {
            // Only the remind pref is written; HaveRated is left unchanged.
            PlayerPrefs.SetInt(RATING_DIALOG_REMIND_ME_LATER, 1);
            PlayerPrefs.Save();
            CloseDialog();
        }
    }
}
