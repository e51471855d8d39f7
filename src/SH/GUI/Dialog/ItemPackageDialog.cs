/*
 * Shows one shop offer's details in a side panel: name, description, price, level number,
 * background and its reward items, with a tap on the info panel starting the purchase.
 * _InitializeDialog fills a per-dialog ItemPackageState with the offer, screen size and background
 * sprite, parks the panel to the right of the screen, and defers the slide-in to
 * ItemPackageState._OnInfoButtonClick through UpdateManager.BeginInvoke. Reward items go into an
 * ObservableList, sorted by Index then Type, which feeds a VirtualizedListView. _DestroyDialog
 * releases the list view and its data. Show creates the dialog from the
 * "dialog-item-package-detail" prefab under the game root, with the offer as the creation
 * argument.
 */
using System;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Dialog
{
    public partial class ItemPackageDialog : UIDialog
    {
        /// <summary>
        /// Expects a non-null offer, since its fields are read without checks. The state object
        /// lives on only through the delegates it hands out: the info panel's onClick and the
        /// deferred slide-in.
        /// </summary>
        protected void _InitializeDialog(ShopOffer item_package)
        {
            ItemPackageState state = new ItemPackageState();
            state.package = item_package;
            state.dialog = this;
            _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
            _fullScreenEffect = FullScreenEffect.Disabled;

            state.screenSize = AppEnvironment.GetManualScreenSize();
            state.background = DialogObject.GetChild<UISprite>(@"BG");
            // The background spans the full manual screen height and has a fixed width of 720, so
            // the slide offsets can be computed before any layout pass.
            state.background.height = (int)state.screenSize.y;
            state.background.width = 720;
            // Starts with x set to half the screen width plus half the panel width. On a 1280-wide
            // screen that is 640 + 360 = 1000, and the slide-in later brings it to 640 - 360 =
            // 280.
            DialogObject.transform.localPosition = new Vector3(state.screenSize.x / 2 + state.background.width / 2, 0, DialogObject.transform.localPosition.z);

            DialogObject.GetChild<UILabel>(@"BG", @"Panel-SCrollItemandMain", @"SKU-Content-Description").text = item_package.Name;
            // With no description key, the info label is hidden and the name label takes its
            // place. Its top anchor is set 24 units below its parent's top and its bottom to the
            // parent's bottom, and ResetAnchors applies them.
            if (string.IsNullOrEmpty(item_package.DescriptionKey))
            {
                DialogObject.GetChild(@"BG", @"Panel-SCrollItemandMain", @"UI_info").SetActive(false);
                UIWidget _description = DialogObject.GetChild<UIWidget>(@"BG", @"Panel-SCrollItemandMain", @"SKU-Content-Description");
                _description.topAnchor.Set(1f, -24f);
                _description.bottomAnchor.Set(0f, 0f);
                WidgetLayoutHelper.ResetAnchors(_description.gameObject);
            }
            else
            {
                DialogObject.GetChild<UILabel>(@"BG", @"Panel-SCrollItemandMain", @"UI_info").text = item_package.Description;
            }
            DialogObject.GetChild<UILabel>(@"BG", @"Panel-Info", @"SKU-Price-Cash").text = item_package.IAPPrice;
            // "N0" adds group separators and no decimals, so 12500 shows as "12,500" in an English
            // culture.
            DialogObject.GetChild<UILabel>(@"BG", @"Panel-Devider", @"Gem").text = item_package.Level.ToString(@"N0");
            state.background.spriteName = item_package.BackgroundSprite;
            DialogObject.GetChild<UISprite>(@"BG", @"Panel-SCrollItemandMain", @"Content-BG").color = item_package.BackgroundColor;
            // _isDisabled is the flag OnInfoButtonClick checks before starting a purchase. The
            // info panel's sprite also changes to mark the disabled state.
            if (item_package.IsDisabled)
            {
                _isDisabled = true;
                DialogObject.GetChild<UISprite>(@"BG", @"Panel-Info").spriteName = @"btn_blue";
            }
            // An offer with a level of zero or less and a non-null Description2 shows the
            // requirement text in place of the level, gem and cash widgets. An empty Description2
            // still takes this branch.
            if (item_package.Level <= 0 && item_package.Description2 != null)
            {
                DialogObject.GetChild<UILabel>(@"BG", @"Panel-Devider", @"Required_Palace").text = item_package.Description2;
                DialogObject.GetChild(@"BG", @"Panel-Devider", @"Required_Palace").SetActive(true);
                DialogObject.GetChild(@"BG", @"Panel-Devider", @"Gem_bg").SetActive(false);
                DialogObject.GetChild(@"BG", @"Panel-Devider", @"Gem").SetActive(false);
                DialogObject.GetChild(@"BG", @"Panel-Devider", @"Cash_icon").SetActive(false);
            }
            DialogObject.GetChild(@"BG", @"Panel-Info").GetEventListener().onClick = state.OnInfoButtonClick;

            _data_source = new ObservableList<Model.Item>();
            // A null RewardList leaves the list empty, so the view shows no rows.
            if (item_package.RewardList != null)
            {
                _data_source.AddRange(item_package.RewardList.Items);
            }
            _data_source.Sort(_SortItems);

            UIScrollView scroll_view = DialogObject.GetChild<UIScrollView>(@"Panel-SCrollItemandMain");
            _list_view = scroll_view.GetChild<VirtualizedListView>(@"ListView");
            // The list's top sits 264 units below the screen's top edge: half the screen height
            // minus 264.
            _list_view.transform.localPosition = new Vector3(0, state.screenSize.y / 2 - 264, 0);
            _list_view.Data = _data_source;
            _list_view.Factory = new GuildListItemFactory();

            // The slide-in runs later rather than here. The IsDisposed check inside it covers a
            // dialog closed before the deferred call runs.
            UpdateManager.BeginInvoke(state._OnInfoButtonClick);
        }

        protected override void _DestroyDialog()
        {
            ResourceHelper.DestroyAndClear(ref _list_view);
            ResourceHelper.DestroyAndClear(ref _data_source);
            base._DestroyDialog();
        }

        public static ItemPackageDialog Show(ShopOffer item_package)
        {
            return CreateDialog<ItemPackageDialog>(GameViewHelper.GetRootObject(), @"dialog-item-package-detail", item_package);
        }

        /// <summary>
        /// Orders by Index ascending, with ties broken by Type. For example, (Index 1, Type 5)
        /// comes before (Index 2, Type 0), and (1, 3) comes before (1, 5).
        /// </summary>
        private static int _SortItems(Item a, Item b)
        {
            if (a.Index != b.Index)
            {
                return a.Index.CompareTo(b.Index);
            }
            return a.Type.CompareTo(b.Type);
        }

        private bool _isDisabled = false;
        private VirtualizedListView _list_view;
        private ObservableList<Item> _data_source;

        private sealed partial class ItemPackageState
        {
            internal ShopOffer package;
            internal Vector2 screenSize;
            internal UISprite background;
            internal ItemPackageDialog dialog;

            /// <summary>
            /// Starts the store purchase of the package; the slot goes with it so the receipt can
            /// be matched to the offer. A disabled package buys nothing.
            /// </summary>
            internal void OnInfoButtonClick(GameObject game_object)
            {
                if (!dialog._isDisabled)
                {
                    // Player.Current must be set by the time the panel is tapped, because its Id
                    // is sent along with the product and slot.
                    PurchaseManager.GetInstance().SetCountAndNotify(package.ProductId, package.SlotIndex, Player.Current.Id);
                }
            }

            /// <summary>
            /// Slides the panel in from the right until its right edge meets the screen's.
            /// </summary>
            internal void _OnInfoButtonClick()
            {
                if (!dialog.IsDisposed)
                {
                    // Targets x = half screen width minus half panel width over 0.3 seconds and
                    // keeps z. On a 1280-wide screen with the 720 panel, the target is 280.
                    TweenPosition.Begin(dialog.DialogObject, 0.3f, new Vector3(screenSize.x / 2 - background.width / 2, 0, dialog.DialogObject.transform.localPosition.z));
                }
            }
        }
    }
}
