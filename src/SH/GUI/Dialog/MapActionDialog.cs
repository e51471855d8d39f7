/*
 * Shows a row of action buttons for the map cell selected on the continent and opens a secondary
 * info dialog for that cell. _InitializeDialog builds a fixed array of 23 button controls,
 * subscribes to ContinentManager changes and adopts the manager's selected cell. The
 * SelectedMapCell setter moves a PropertyChanged subscription to each new cell and refreshes the
 * buttons; when any button is visible, it queues ShowInfo. _UpdateButtons shows only the controls
 * whose CanActivate is true and lays them out. For a kingdom cell whose continent is not ready, it
 * hides every control and queues an error that closes the dialog. _DestroyDialog undoes the
 * subscriptions and destroys every control.
 */
using System;
using System.ComponentModel;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Dialog
{
    public class MapActionDialog : ControlRowDialog
    {
        protected void _InitializeDialog(Army player_army)
        {
            _animation = AnimationType.None;
            _backgroundMode = BackgroundMode.LightDismiss;
            _fullScreenEffect = FullScreenEffect.Disabled;

            GameObject game_object = GetScrollViewObject();
            // The array order is the order LayoutControlsAnimated places the buttons in. Each
            // control is built with the scroll view object and this dialog.
            _data = new MapCellControl[23];
            _data[0] = new MapActionPopup(game_object, this);
            _data[1] = new MapActionMove(game_object, this);
            _data[2] = new ArmyDetailsAction(game_object, this);
            _data[3] = new TeleportButton2(game_object, this);
            _data[4] = new TeleportButton(game_object, this);
            _data[5] = new TeleportButton3(game_object, this);
            _data[6] = new RelocateMapAction(game_object, this);
            _data[7] = new IssueTitleAction(game_object, this);
            _data[8] = new HomelandTitleAction(game_object, this);
            _data[9] = new SpyMapActionDialog(game_object, this);
            _data[10] = new MapActionDepartResource(game_object, this);
            _data[11] = new MapTileActionButton(game_object, this);
            _data[12] = new MarchActionButton(game_object, this);
            _data[13] = new ResourceCollectAction(game_object, this);
            _data[14] = new GuildWarActionButton(game_object, this);
            _data[15] = new AttackButtonController(game_object, this);
            _data[16] = new MapActionScoutOther(game_object, this);
            _data[17] = new GuildResetAction(game_object, this);
            _data[18] = new MapActionScoutTemple(game_object, this);
            _data[19] = new ArmyMoveDialog(game_object, this);
            _data[20] = new SpeedUpItemAction(game_object, this);
            _data[21] = new MapActionVisitTemple(game_object, this);
            _data[22] = new MapRules(game_object, this);

            // Subscribing first means later selection changes on the manager reach
            // _OnPlayerUpdated. _DestroyDialog removes this handler.
            ContinentManager.Instance.PropertyChanged += _OnPlayerUpdated;
            // This assignment runs the setter, so the buttons are laid out with animation and
            // ShowInfo is queued if any button shows. The manager must already have a selected
            // cell, since its Type is read next.
            SelectedMapCell = ContinentManager.Instance.SelectedMapCell;
            // For a boundary cell, the passed army is attached after the setter's first button
            // refresh. The deferred ShowInfo runs later, so it sees the army.
            if (SelectedMapCell.Type == MapCell.MAP_CELL_TYPE_BOUNDARY) {
                SelectedMapCell.Army = player_army;
            }
        }

        /// <summary>
        /// Ownership is checked before type, so an owned temple or boundary follows the owned
        /// branch. Owned cells get MapCellDialog if they are a resource, otherwise MapInfoDialog.
        /// Temples get MapCellDialog only inside the temple area. Boundaries get MapInfoDialog only
        /// when an army is present. Kingdoms always get MapInfoDialog, and every other type gets
        /// MapCellDialog.
        /// </summary>
        public void ShowInfo()
        {
            if (_selected_map_cell.IsOwnedBy(Player.Current)) {
                if (_selected_map_cell.IsResource) {
                    SecondaryDialog = MapCellDialog.Show(_selected_map_cell, _lightDismissLayer);
                } else {
                    SecondaryDialog = MapInfoDialog.Show(_selected_map_cell, _lightDismissLayer);
                }
            } else if (_selected_map_cell.Type == MapCell.MAP_CELL_TYPE_TEMPLE) {
                if (_selected_map_cell.IsInsideTempleArea) {
                    SecondaryDialog = MapCellDialog.Show(_selected_map_cell, _lightDismissLayer);
                } else {
                    SecondaryDialog = MapInfoDialog.Show(_selected_map_cell, _lightDismissLayer);
                }
            } else if (_selected_map_cell.Type == MapCell.MAP_CELL_TYPE_BOUNDARY) {
                if (_selected_map_cell.Army != null) {
                    SecondaryDialog = MapInfoDialog.Show(_selected_map_cell, _lightDismissLayer);
                } else {
                    SecondaryDialog = MapCellDialog.Show(_selected_map_cell, _lightDismissLayer);
                }
            } else if (_selected_map_cell.Type == MapCell.MAP_CELL_TYPE_KINGDOM) {
                SecondaryDialog = MapInfoDialog.Show(_selected_map_cell, _lightDismissLayer);
            } else {
                SecondaryDialog = MapCellDialog.Show(_selected_map_cell, _lightDismissLayer);
            }
        }

        public bool UpdateButtons(bool do_animation)
        {
            // Returns true when at least one control is visible after the refresh.
            return _UpdateButtons(do_animation);
        }

        #region Events & Properties

        public MapCell SelectedMapCell
        {
            get { return _selected_map_cell; }
            set
            {
                // Assigning the same cell does nothing, which prevents a second subscription.
                // Assigning null only unsubscribes and leaves the buttons as they were.
                if (_selected_map_cell != value) {
                    if (_selected_map_cell != null) {
                        _selected_map_cell.PropertyChanged -= _OnSelectedMapCellUpdated;
                    }
                    _selected_map_cell = value;
                    if (_selected_map_cell != null) {
                        _selected_map_cell.PropertyChanged += _OnSelectedMapCellUpdated;
                        if (_UpdateButtons(true)) {
                            // ShowInfo is queued only when a button is visible. _ShowInfo checks
                            // _isDisposed because the dialog may close before the queued call
                            // runs.
                            UpdateManager.BeginInvoke(_ShowInfo);
                        }
                    }
                }
            }
        }

        public UIDialog SecondaryDialog
        {
            get { return _dst_info; }
            set
            {
                // Any current secondary dialog is closed before the new one is stored, including
                // when null is assigned.
                if (_dst_info != null) {
                    _dst_info.CloseDialog();
                    _dst_info = null;
                }
                _dst_info = value;
                // If this dialog is already disposed, a newly assigned secondary dialog is closed
                // right away and the field stays null.
                if (_isDisposed && _dst_info != null) {
                    _dst_info.CloseDialog();
                    _dst_info = null;
                }

                if (_dst_info != null) {
                    Bounds width_bounds = NGUIMath.CalculateRelativeWidgetBounds(GameViewHelper.GetRootObject().transform, _dst_info.DialogObject.transform);
                    Vector3 ui_size = AppEnvironment.GetManualScreenSize();
                    // The secondary dialog's top may rise no higher than 70 units below the
                    // screen's top. With a screen 1280 high, the limit is 640 - 70 = 570, so a top
                    // at 650 is moved down 80 units. The button container then tweens to y = -120
                    // over 0.2 seconds.
                    if (width_bounds.max.y > ui_size.y / 2 - 70) {
                        _dst_info.DialogObject.transform.localPosition -= Vector3.up * (width_bounds.max.y - ui_size.y / 2 + 70);
                        TweenPosition.Begin(DialogObject.GetChild(@"button-container"), 0.2f, new Vector3(0, -120, 0));
                    }
                }
            }
        }

        private void _OnPlayerUpdated(object sender, PropertyChangedEventArgs e)
        {
            PropertyNameCollection changes = new PropertyNameCollection(e);
            // Only a SelectedMapCell change on the manager is acted on; its other property changes
            // are ignored.
            if (changes.Contains(@"SelectedMapCell")) {
                SelectedMapCell = ContinentManager.Instance.SelectedMapCell;
            }
        }

        private void _OnSelectedMapCellUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the selected cell relayouts without animation and never
            // queues ShowInfo.
            _UpdateButtons(false);
        }

        #endregion

        protected override void _DestroyDialog()
        {
            // The secondary dialog is closed and the cell subscription dropped before the controls
            // are destroyed.
            SecondaryDialog = null;
            SelectedMapCell = null;
            ContinentManager.Instance.PropertyChanged -= _OnPlayerUpdated;
            for (int idx = 0; idx < _data.Length; idx++) {
                ResourceHelper.DestroyAndClear(ref _data[idx]);
            }
            base._DestroyDialog();
        }

        private bool _UpdateButtons(bool animate)
        {
            bool any_visible = false;
            // For a kingdom cell with a ready continent, the optional localized message pops on
            // every refresh, including the non-animated ones from cell changes. The normal
            // visibility pass then follows.
            if (_selected_map_cell != null && _selected_map_cell.Type == MapCell.MAP_CELL_TYPE_KINGDOM) {
                Continent kingdom = _selected_map_cell.Kingdom;
                if (kingdom != null && kingdom.IsReady) {
                    if (kingdom.Details != null && kingdom.Details.PopMessageOnTap && !string.IsNullOrEmpty(kingdom.Details.MessageKey)) {
                        MessageDialog2.ShowMessage(Localization.Get(kingdom.Details.MessageKey));
                    }
                } else {
                    // A missing or not-ready kingdom hides every control and returns false, so the
                    // setter does not queue ShowInfo.
                    UpdateManager.BeginInvoke(_ShowCannotConnectErrorDialog);
                    for (int idx = 0; idx < _data.Length; idx++) {
                        _data[idx].UIObject.SetActive(false);
                    }
                    LayoutControlsAnimated(_data, 240, 120, 240, 240, -20, 360, animate);
                    return false;
                }
            }
            for (int idx = 0; idx < _data.Length; idx++) {
                bool visible = _data[idx].CanActivate();
                _data[idx].UIObject.SetActive(visible);
                // Stays false only if no control's CanActivate returns true.
                any_visible |= visible;
            }
            LayoutControlsAnimated(_data, 240, 120, 240, 240, -20, 360, animate);
            return any_visible;
        }

        public static MapActionDialog Show(Army army)
        {
            // Any open dialog of this type is closed before the new one is created.
            UIDialog.CloseDialogOfType(typeof(MapActionDialog));
            return CreateDialog<MapActionDialog>(GameViewHelper.GetRootObject(), @"dialog-map-action", army);
        }

        #region Callbacks

        private void _ShowInfo()
        {
            if (!_isDisposed) {
                ShowInfo();
            }
        }

        private void _ShowCannotConnectErrorDialog()
        {
            // This dialog closes before the localized connection error is shown.
            CloseDialog();
            MessageDialog2.ShowMessage(Localization.Get(@"_IF_CANT_CONNECT_"));
        }

        #endregion

        /// <summary>
        /// Holds the 23 controls created in _InitializeDialog, in layout order. Each is destroyed
        /// and cleared in _DestroyDialog.
        /// </summary>
        private MapCellControl[] _data;
        private MapCell _selected_map_cell;
        /// <summary>
        /// Backing field for SecondaryDialog.
        /// </summary>
        private UIDialog _dst_info;
    }
}
