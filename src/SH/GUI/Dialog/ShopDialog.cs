/*
 * Lists package offers in a grid, keeps the grid in step with the offer catalogue and with
 * expiring offers, and opens ItemPackageDialog when an offer is tapped. _InitializeBadges
 * configures the grid and shows the payment switch only when UserIAP is nonzero. It also registers
 * PurchaseManager handlers, precaches product ids, requests fresh shop data when needed, builds
 * the controls and registers OnUpdate with UpdateManager. _CreateViewGroup rebuilds every
 * ShopItemView from ShopOffers.Current and records the catalogue version. OnUpdate rebuilds when
 * that version changes and otherwise drops expired time-limited entries. _DestroyDialog removes
 * the PurchaseManager handlers and the update callback, and lowers Host.IsLoading.
 */
using System;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;
using SH.Model;

namespace SH.GUI.Dialog
{
    public partial class ShopDialog : ControlGridDialog, IUpdatable
    {
        public override IHostedDialogBackAction BackAction
        {
            get
            {
                // A new back action is built on each get, from _Spawn3DSearchArea and this
                // dialog's type.
                return new SimpleGoBackAction(_Spawn3DSearchArea, GetType());
            }
        }

        public static void CheckPayPalTransactions()
        {
            // Acts only when a player exists with ShouldUpdatePayPal set and a ShopDialog is open;
            // the first one found reloads.
            if (Player.Current != null && Player.Current.ShouldUpdatePayPal) {
                ShopDialog dialog = GetFirstDialogOfType(typeof(ShopDialog)) as ShopDialog;
                if (dialog != null) {
                    dialog.LoadPayPal();
                }
            }
        }

        /// <summary>
        /// Does nothing after disposal. After a rebuild, anchors switch to OnUpdate so the new
        /// controls lay out. The deferred _FreezeScroll then switches them back to OnEnable.
        /// </summary>
        private void _Spawn3DSearchArea()
        {
            if (!IsDisposed) {
                _CreateViewGroup();
                _host.IsLoading = false;
                _host.Dialog.AdjustPanelDepth(DialogObject);
                RefreshDialog();
                WidgetLayoutHelper.SetAnchorUpdateMode(DialogObject, UIRect.AnchorUpdate.OnUpdate);
                UpdateManager.BeginInvoke(_FreezeScroll);
            }
        }

        private void _OnPriceLocalized()
        {
            // Rewrites only the price labels, and only on views that have an offer.
            foreach (UIControl control in controls) {
                ShopItemView ui_sku = control as ShopItemView;
                if (ui_sku != null && ui_sku.GetSubscription() != null) {
                    ui_sku.GetPriceLabel().text = ui_sku.GetSubscription().IAPPrice;
                }
            }
        }

        private void _OnPrecacheIAPs(ShopOffer[] items)
        {
            System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
            for (int idx = 0; idx < items.Length; idx++) {
                ShopOffer item = items[idx];
                // Skips empty and repeated ids, so ["a", "", "a", "b"] yields ["a", "b"] for
                // PurchaseManager.Initialize.
                if (!string.IsNullOrEmpty(item.ProductId) && !ids.Contains(item.ProductId) && item.ProductId != @"") {
                    ids.Add(item.ProductId);
                }
            }
            PurchaseManager.GetInstance().Initialize(ids.ToArray());
            if (Player.Current.ShouldUpdatePayPal) {
                LoadPayPal();
            }
        }

        private void LoadPayPal()
        {
            // Raises the loading state; OnLoadPayPalHashConfigResponse lowers it unless the dialog
            // is disposed first.
            Host.IsLoading = true;
            new Record307Table().WithRequest(new CodeRedeemRequest()).SetDeferredHandler(new ServerRequest<CodeRedeemRequest, LoginResponse>.ResponseCallback(OnLoadPayPalHashConfigResponse));
        }

        private void OnLoadPayPalStart()
        {
            Host.IsLoading = true;
        }

        private void OnPreCacheIAPsComplete(PurchaseManager.PurchaseInfo info)
        {
            Host.IsLoading = false;
        }

        private void _CreateViewGroup()
        {
            // Every existing control is disposed before the list is rebuilt.
            foreach (UIControl control in controls) {
                control.Dispose();
            }
            controls.Clear();
            // The version is read before the refresh calls. OnUpdate compares the catalogue
            // against this value and rebuilds on any difference.
            _current_sale_version = ShopOffers.Current.Version;
            ShopOffers.Current.RefreshActiveSales();
            ShopOffers.Current.RefreshExcludedOffers();
            for (int idx = 0; idx < ShopOffers.Current.offers.Length; idx++) {
                ItemClosure closure = new ItemClosure();
                closure.item = ShopOffers.Current.offers[idx];
                ShopOffer sale_offer = closure.item;
                // Only non-expired package-tier offers get a view. Inside this branch Tier is
                // always Packages, so the switch below always takes its Packages case.
                if (sale_offer.Tier == Catergory.Packages && !sale_offer.IsExpired) {
                    ShopItemView ui_sku = new ShopItemView(_shop_package_prefab, sale_offer);
                    ui_sku.SetName(sale_offer.Name);
                    ui_sku.SetDescription(sale_offer.IconKey);
                    ui_sku.GetPriceLabel().text = sale_offer.IAPPrice;
                    if (sale_offer.GroupId == SaleType.GoldenAge) {
                        ui_sku.GetPriceLabel().color = GameViewHelper.GetGreenColor();
                    }
                    // Checked after the golden-age colour, so a disabled offer shows gray even in
                    // that group.
                    if (sale_offer.IsDisabled) {
                        ui_sku.GetPriceLabel().color = GameViewHelper.GetGrayColor();
                    }
                    if (sale_offer.IsCornerDecro) {
                        ui_sku.ShowCornerDecoration(true);
                    }
                    // Each view gets its own ItemClosure holding its offer, so a tap opens the
                    // detail for that offer.
                    ui_sku.UIObject.GetEventListener().onClick = closure._OnAutoCache;
                    switch (sale_offer.Tier) {
                        case Catergory.Packages:
                            ui_sku.GetCashBackground().gameObject.SetActive(false);
                            ui_sku.ShowCash(true);
                            ui_sku.GetCash().text = sale_offer.Level.ToString(@"N0");
                            ui_sku.ProductId = sale_offer.ProductId;
                            break;
                    }
                    if (sale_offer.IsSubscription) {
                        if (ui_sku.GetDurationLabel() != null) {
                            ui_sku.GetDurationLabel().text = Localization.Format(@"_IF_THIRTY_DAYS_", new object[] { sale_offer.Sequence });
                            ui_sku.GetDurationLabel().gameObject.SetActive(true);
                        }
                        if (sale_offer.GroupId == SaleType.GoldenAge) {
                            ui_sku.GetCash().gameObject.SetActive(false);
                            ui_sku.GetCashIcon().gameObject.SetActive(false);
                            ui_sku.GetCashText().GetComponent<UILocalize>().key = @"_IF_ONGOING_";
                        }
                        // For the subscription group, footer and extra texts are formatted with
                        // Sequence. The first cash text is hidden, and the cash icon is
                        // re-anchored to the second text with fixed offsets.
                        if (sale_offer.GroupId == SaleType.Subscription) {
                            ui_sku.GetCash().text = Localization.Format(sale_offer.FooterKey, new object[] { sale_offer.Sequence });
                            ui_sku.GetCashText2().text = Localization.Format(sale_offer.ExtraKey, new object[] { sale_offer.Sequence });
                            ui_sku.GetCashText2().gameObject.SetActive(true);
                            ui_sku.GetCashText().gameObject.SetActive(false);
                            UIWidget _CashIcon = ui_sku.GetCashIcon();
                            _CashIcon.SetAnchor(ui_sku.GetCashText2().transform);
                            _CashIcon.leftAnchor.Set(0, -104);
                            _CashIcon.rightAnchor.Set(0, 0);
                            _CashIcon.topAnchor.Set(0.5f, 37);
                            _CashIcon.bottomAnchor.Set(0.5f, -63);
                            _CashIcon.ResetAndUpdateAnchors();
                        }
                    }
                    if (sale_offer.IsTimeLimit && !sale_offer.IsExpired) {
                        // Shows the countdown now; OnUpdate keeps refreshing it until the offer
                        // expires.
                        ui_sku.RefreshTimeLimit();
                    }
                    controls.Add(ui_sku);
                }
            }
            // Sorted by _CompareShopElement, which orders by Duration, then SortOrder.
            controls.Sort(_CompareShopElement);
        }

        private void _UpdatePayPalSwitch()
        {
            // The default is applied from UserIAP before the sprite is chosen from
            // IsPayPalSelected.
            GameSettings.ApplyPayPalDefault(Player.Current.UserIAP);
            _paypal_switch.spriteName = GameSettings.IsPayPalSelected ? @"bt_b_paypalon" : @"bt_b_paypaloff";
        }

        protected override void _InitializeBadges(GameObject dialog, object extra_info)
        {

            // Sets a grid of 576 by 576 stretched cells with a resource header.
            cellSize = new Vector2(576, 576);
            stretchCells = true;
            isLocked = true;
            hasResourceHeader = true;
            layoutMode = GridLayoutMode.VerticalAndHorizontal;

            // The passed object serves as the prefab for every ShopItemView built in
            // _CreateViewGroup.
            _shop_package_prefab = dialog;
            _paypal_switch = DialogObject.GetChild<UISprite>(@"BG", @"Sprite1Label");
            if (Player.Current.UserIAP != 0) {
                _UpdatePayPalSwitch();
                _paypal_switch.gameObject.SetActive(true);
                _paypal_switch.GetChild<UILabel>(@"label-text").text = Localization.Get(@"PAY_PALSwitch");
                _paypal_switch.GetEventListener().onClick += _OnPayPalSwitchClicked;
            } else {
                _paypal_switch.gameObject.SetActive(false);
            }

            SetTitle(Localization.Get(@"SHOP_TITLE"));
            // _DestroyDialog removes these three handlers.
            PurchaseManager.GetInstance().AddVoidHandler(_OnPriceLocalized);
            PurchaseManager.GetInstance().AddChangedHandler(OnLoadPayPalStart);
            PurchaseManager.GetInstance().AddPurchaseHandler(OnPreCacheIAPsComplete);
            _OnPrecacheIAPs(ShopOffers.Current.offers);
            // The current offers are still shown while new shop data loads. When sync is required,
            // lastSyncTime is also cleared to null. A later version change is picked up by
            // OnUpdate.
            if (ShopOffers.Current.IsNewSaleAvailable || ShopOffers.Current.IsSyncRequired) {
                _host.IsLoading = true;
                ShopOffers.Current.RequestShopData(_OnLoadPayPalHashConfigComplete);
                if (ShopOffers.Current.IsSyncRequired) {
                    ShopOffers.Current.lastSyncTime = default(DateTime?);
                }
            }
            _CreateViewGroup();
            _host.Dialog.AdjustPanelDepth(DialogObject);
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }

        public void OnUpdate()
        {
            // A catalogue version change triggers a full rebuild, and the pass ends there.
            if (ShopOffers.Current != null && ShopOffers.Current.Version != _current_sale_version) {
                _Spawn3DSearchArea();
                return;
            }
            bool need_to_update = false;
            int idx = 0;
            while (idx < controls.Count) {
                ShopItemView ui_shop_element = controls[idx] as ShopItemView;
                if (ui_shop_element != null && ui_shop_element.GetSubscription().IsTimeLimit) {
                    if (ui_shop_element.GetSubscription().IsExpired) {
                        // After a removal the index is not advanced, so the element that shifted
                        // into this slot is checked next. With [expired A, B], A is removed at 0
                        // and B, now at 0, is examined.
                        controls.RemoveAt(idx);
                        ResourceHelper.DestroyAndClear(ref ui_shop_element);
                        need_to_update = true;
                        continue;
                    } else {
                        ui_shop_element.RefreshTimeLimit();
                    }
                }
                idx++;
            }
            // The grid is refreshed once per pass, and only if something was removed.
            if (need_to_update) {
                RefreshDialog();
            }
        }

        public static ShopDialog Show()
        {
            // Hosts the shop in a new blue full-screen dialog.
            FullScreenDialog full_screen = FullScreenDialog.ShowBlue();
            ShopDialog dialog = CreateDialog<ShopDialog>(full_screen, @"dialog-shop");
            full_screen.HostDialog(dialog);
            return dialog;
        }

        public static ShopDialog Show(IHostingDialog host)
        {
            ShopDialog dialog = CreateDialog<ShopDialog>(host, @"dialog-shop");
            host.HostDialog(dialog);
            return dialog;
        }

        protected override void _DestroyDialog()
        {
            PurchaseManager.GetInstance().RemoveVoidHandler(_OnPriceLocalized);
            PurchaseManager.GetInstance().RemoveChangedHandler(OnLoadPayPalStart);
            PurchaseManager.GetInstance().RemovePurchaseHandler(OnPreCacheIAPsComplete);
            Host.IsLoading = false;
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            base._DestroyDialog();
        }

        /// <summary>
        /// Creates a fresh ShopDialog under the given host; the current dialog argument is not
        /// used.
        /// </summary>
        private static IHostedDialog _Spawn3DSearchArea(IHostingDialog host, IHostedDialog current)
        {
            return CreateDialog<ShopDialog>(host, @"dialog-shop");
        }

        private void _FreezeScroll()
        {
            // Returns anchors to OnEnable once the deferred call runs, unless the dialog was
            // disposed in between.
            if (!IsDisposed && DialogObject != null) {
                WidgetLayoutHelper.SetAnchorUpdateMode(DialogObject, UIRect.AnchorUpdate.OnEnable);
            }
        }

        private void OnLoadPayPalHashConfigResponse(LoginResponse response, ManagedSocket request)
        {
            // A response arriving after disposal is ignored. Each reward becomes a PurchaseInfo
            // that is passed to PendingTransactionChecker. Its FirstNumber is stored under one
            // pref key, so the last reward's value remains.
            if (!IsDisposed) {
                Host.IsLoading = false;
                if (BaseResponse.SUCCESS(response) && response.Rewards != null) {
                    for (int idx = 0; idx < response.Rewards.Length; idx++) {
                        PurchaseManager.PurchaseInfo cache_item = response.Rewards[idx].ToMessage();
                        PlayerPrefs.SetInt(@"com.mineria.sh.dialog.shop.paypal.keypair", response.Rewards[idx].FirstNumber);
                        PendingTransactionChecker.ProcessRequest(cache_item, null);
                    }
                }
            }
        }

        /// <summary>
        /// Both arguments must be ShopItemViews with an offer. Orders by Duration, then SortOrder,
        /// so (30, 2) precedes (30, 5), which precedes (60, 1).
        /// </summary>
        private static int _CompareShopElement(UIControl a, UIControl b)
        {
            ShopItemView ui_shop_element_a = a as ShopItemView;
            ShopItemView ui_shop_element_b = b as ShopItemView;
            if (ui_shop_element_a.GetSubscription().Duration != ui_shop_element_b.GetSubscription().Duration) {
                return ui_shop_element_a.GetSubscription().Duration.CompareTo(ui_shop_element_b.GetSubscription().Duration);
            }
            return ui_shop_element_a.GetSubscription().SortOrder.CompareTo(ui_shop_element_b.GetSubscription().SortOrder);
        }

        private void _OnPayPalSwitchClicked(GameObject game_object)
        {
            // The choice is toggled before the rebuild, and the switch sprite is then redrawn from
            // the setting.
            GameSettings.IsPayPalSelected = !GameSettings.IsPayPalSelected;
            _Spawn3DSearchArea();
            _UpdatePayPalSwitch();
        }

        private void _OnLoadPayPalHashConfigComplete()
        {
            // Lowers the loading state raised when shop data was requested, unless the dialog has
            // closed.
            if (!IsDisposed) {
                _host.IsLoading = false;
            }
        }

        /// <summary>
        /// The catalogue version the current controls were built from; OnUpdate compares against
        /// it.
        /// </summary>
        private string _current_sale_version;
        private GameObject _shop_package_prefab;
        private UISprite _paypal_switch;

        private sealed partial class ItemClosure
        {
            internal ShopOffer item;

            internal void _OnAutoCache(GameObject game_object)
            {
                // Opens the detail panel for the offer this closure holds.
                ItemPackageDialog.Show(item);
            }
        }

        /// <summary>
        /// Offer tiers (ShopOffer.Tier); the shop lists packages only.
        /// </summary>
        private static class Catergory
        {
            public const int Packages = 0;
        }

        /// <summary>
        /// Offer groups (ShopOffer.GroupId) that change a subscription's labels.
        /// </summary>
        private static class SaleType
        {
            public const int GoldenAge = 1;
            public const int Subscription = 3;
        }
    }
}
