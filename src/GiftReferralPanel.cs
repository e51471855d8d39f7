/*
 * Lays out a vertical stack of four popups, each sized from the screen width, and wires the
 * referral popup's three buttons. Layout is recomputed at construction, whenever the player's
 * gifts report a JoiningReward change, and after the share button. Each popup placed moves the
 * next one down by its height plus 20. Submitting a referral code sends a request behind a
 * blocking overlay that the deferred response closes. Disposal unsubscribes from the gifts and
 * destroys all four child popups.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

internal sealed partial class GiftReferralPanel : UIControl
{
    private MilestoneRewardsView _popupJoiningReferral;
    private InfoPanel _popupGuildSearch;
    private ReferralCodePanel _popupReferralInputAndGifts;
    private FooterPanel _popupGuildGifts;

    /// <summary>
    /// Static, so the first instance stores the delegate and every later instance attaches that
    /// same delegate to its gift panel.
    /// </summary>
    private static UIEventListener.VoidDelegate _sCallbackForMasterLogon;

    public GiftReferralPanel(GameObject _gameObject)
        : base("FriendListPopupsControl", _gameObject)
    {
        _popupJoiningReferral = new MilestoneRewardsView(UIObject.GetChild<UIWidget>("popupJoiningReferral"));
        _popupGuildSearch = new InfoPanel(UIObject.GetChild<UIWidget>("popupGuildSearch"));
        _popupReferralInputAndGifts = new ReferralCodePanel(UIObject.GetChild<UIWidget>("popupReferralInputAndGifts"));
        _popupGuildGifts = new FooterPanel(UIObject.GetChild<UIWidget>("popupGuildGifts"));

        // The share row submits a code, the gift panel opens the joining gift, and the device
        // panel runs the share handler.
        _popupReferralInputAndGifts.GetShareRow().GetEventListener().onClick = _Callback_InputReferralCode;

        UIEventListener uiEventListener = _popupReferralInputAndGifts.GetGiftPanel().GetEventListener();

        if (_sCallbackForMasterLogon == null)
        {
            _sCallbackForMasterLogon = _Callback_ApologyDialog;
        }

        uiEventListener.onClick = _sCallbackForMasterLogon;

        _popupReferralInputAndGifts.GetDevicePanel().GetEventListener().onClick = _Callback_ShareReferralCode;

        _Callback_UpdatePopup();

        // Removed in _DisposeInternal; the handler also checks IsDisposed before relaying out.
        Player.Current.Gifts.PropertyChanged += _Callback_UpdatePopup;
    }

    private void _Callback_UpdatePopup(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (!IsDisposed)
        {
            PropertyNameCollection _collection = new PropertyNameCollection(e);
            // Only a JoiningReward change triggers relayout; other property changes are ignored.
            if (_collection.Contains(new object[] { "JoiningReward" }))
            {
                _Callback_UpdatePopup();
            }
        }
    }

    private void _Callback_UpdatePopup()
    {
        Vector2 _screenSize = AppEnvironment.GetManualScreenSize();

        // The stack starts at x = -5, 120 units below the top edge of the upper half; e.g. a
        // screen height of 1080 gives y = 420.
        Vector3 _localPosition = new Vector3(-5, (_screenSize.y / 2) - 120, 0);

        // Every popup gets the screen width minus 650; e.g. 1920 gives 1270.
        int _popupWidth = (int)(_screenSize.x - 650);

        // The joining popup shows only while the event unlock time is still ahead of server time;
        // when hidden it takes no vertical space.
        if (EventRewardSet.Current.UnlockTime > ServerClock.GetServerNow())
        {
            _popupJoiningReferral.GetWidget().width = _popupWidth;

            _popupJoiningReferral.GetWidget().transform.localPosition = _localPosition;
            _popupJoiningReferral.RefreshView();

            // A popup 200 high placed at y = 420 moves the next one to 420 - 20 - 200 = 200.
            _localPosition = _localPosition + new Vector3(0, -20 - _popupJoiningReferral.GetWidget().height, 0);
        }
        else
        {
            _popupJoiningReferral.GetWidget().gameObject.SetActive(false);
        }

        _popupGuildSearch.GetOwnerWidget().width = _popupWidth;

        _popupGuildSearch.GetOwnerWidget().transform.localPosition = _localPosition;
        _popupGuildSearch.UpdateLayout();

        _localPosition = _localPosition + new Vector3(0, -20 - _popupGuildSearch.GetOwnerWidget().height, 0);

        _popupReferralInputAndGifts.GetRoot().width = _popupWidth;

        _popupReferralInputAndGifts.GetRoot().transform.localPosition = _localPosition;
        _popupReferralInputAndGifts.Refresh();

        // Refresh may deactivate the referral popup; it pushes the footer down only while it stays
        // active.
        if (_popupReferralInputAndGifts.GetRoot().gameObject.activeSelf)
        {
            _localPosition = _localPosition + new Vector3(0, -20 - _popupReferralInputAndGifts.GetRoot().height, 0);
        }

        _popupGuildGifts.GetWidget().width = _popupWidth;

        _popupGuildGifts.GetWidget().transform.localPosition = _localPosition;
        _popupGuildGifts.Refresh();
    }

    protected override void _DisposeInternal()
    {
        // Unsubscribing first stops layout callbacks from reaching popups that are being
        // destroyed.
        Player.Current.Gifts.PropertyChanged -= _Callback_UpdatePopup;

        ResourceHelper.DestroyAndClear(ref _popupGuildGifts);
        ResourceHelper.DestroyAndClear(ref _popupReferralInputAndGifts);
        ResourceHelper.DestroyAndClear(ref _popupJoiningReferral);
        ResourceHelper.DestroyAndClear(ref _popupGuildSearch);

        base._DisposeInternal();
    }

    private void _Callback_InputReferralCode(GameObject go)
    {
        var joinReward = Player.Current.Gifts.JoiningReward;
        
        // An existing joining reward opens its gift dialog instead of sending a new code.
        if (joinReward != null)
        {
            ReferralGiftDialog.OpenReferralGift(joinReward);
            return;
        }

        // A code must be exactly 9 characters; any other length shows the referrer-not-found error
        // without contacting the server.
        if (_popupReferralInputAndGifts.GetEnteredCode().Length == 9)
        {
            // The code is upper-cased and compared with the player's own localeCode; a match shows
            // the input alert instead of sending.
            if (_popupReferralInputAndGifts.GetEnteredCode().ToUpper() != Player.Current.localeCode)
            {
                // Holds the overlay so the response callback can reach it after this method
                // returns.
                ReferralRequestState state = new ReferralRequestState();
                state.owner = this;
                state.overlay = BlockingDialog.CreateBlockingDialog();

                // The response is handled through the deferred handler only; that handler runs
                // deferred on the update manager, and a blocking overlay stays open until it runs.
                new Request140().WithRequest(
                    new AccountRequestBody
                    { EnteredLoginID = _popupReferralInputAndGifts.GetEnteredCode() })
                    .SetDeferredHandler(state.OnReferralResponse);
            }
            else
            {
                MessageDialog2.ShowMessage(Localization.Get("%ALERT_INPUT_REFERRAL_CODE_TITLE%"));
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_REFERRER_NOT_FOUND);
        }
    }

    /// <summary>
    /// Static because it is stored in the static delegate; it does nothing when there is no joining
    /// reward.
    /// </summary>
    private static void _Callback_ApologyDialog(GameObject go)
    {
        var joinReward = Player.Current.Gifts.JoiningReward;

        if (joinReward != null)
        {
            ReferralGiftDialog.OpenReferralGift(joinReward);
            return;
        }
    }

    /// <summary>
    /// Stores 1 under the referral popup's prefs key when the key is non-empty, then relays out
    /// every popup.
    /// </summary>
    private void _Callback_ShareReferralCode(GameObject go)
    {
        if (!string.IsNullOrEmpty(_popupReferralInputAndGifts.GetPrefsKey()))
        {
            PlayerPrefs.SetInt(_popupReferralInputAndGifts.GetPrefsKey(), 1);
        }

        _Callback_UpdatePopup();
    }

    private sealed partial class ReferralRequestState
    {
        internal BlockingDialog overlay;
        internal GiftReferralPanel owner;

        /// <summary>
        /// Only closes the overlay; the response and socket are not inspected.
        /// </summary>
        internal void OnReferralResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            overlay.CloseDialog();
        }
    }
}
