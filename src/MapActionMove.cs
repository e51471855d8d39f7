public sealed partial class MapActionMove : MapCellControl {
    /// <summary>
    /// A non-empty TranslationUrl replaces the loaded prefab and hides one child. A non-empty
    /// SupportUrl becomes another child's localization key. Empty settings leave both at their
    /// defaults.
    /// </summary>
    public MapActionMove(UnityEngine.GameObject root, SH.GUI.Dialog.MapActionDialog parentDialog) : base(StringTable.igx(-474631017), root, parentDialog) {
        if (!string.IsNullOrEmpty(GameSettings2.Current.TranslationUrl)) {
            UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = GameSettings2.Current.TranslationUrl;
            MineriaExtensions.GetChild(UIObject, StringTable.igx(-474631528)).SetActive(false);
        }
        if (!string.IsNullOrEmpty(GameSettings2.Current.SupportUrl)) {
            MineriaExtensions.GetChild<UILocalize>(UIObject, StringTable.igx(-474624785)).key = GameSettings2.Current.SupportUrl;
        }
    }
    /// <summary>
    /// The null test must come first because every later term reads the selected cell again. The
    /// action is offered only for an unowned MainCity on a non-system continent the player is in,
    /// where IsInTargetRange is false and at least one usable item of kind 28 exists.
    /// </summary>
    protected override bool _CanActivate() {
        return GetSelectedCell() != null && GetSelectedCell().Type == SH.Model.MapCell.MAP_CELL_TYPE_CITY && !GetSelectedCell().HasOwner && !GetSelectedCell().Continent.IsSystem && Player.Current.IsInContinent(GetSelectedCell().Continent) && !GetSelectedCell().Continent.IsInTargetRange(GetSelectedCell().X, GetSelectedCell().Y) && Player.Current.CountUsableItems(28) > 0;
    }
    /// <summary>
    /// Checks run in a fixed order and each failure has its own error code: under attack, then
    /// wrong type or owned, then no items. IsUnderAttack is not part of the availability test, so
    /// it is only caught here.
    /// </summary>
    protected override void _OnActivate() {
        if (!GetSelectedCell().IsUnderAttack) {
            if (GetSelectedCell().Type == SH.Model.MapCell.MAP_CELL_TYPE_CITY && !GetSelectedCell().HasOwner) {
                int num = Player.Current.CountUsableItems(28);
                if (num > 0) {
                    ItemDialogContext context = new ItemDialogContext();
                    context.owner = this;
                    System.Collections.Generic.List<SH.Model.Item> list = Player.Current.GetUsableItems(28);
                    // There is one reward per usable item, in list order, so the chosen entry maps
                    // back to the same Item.
                    ItemReward[] data = new ItemReward[list.Count];
                    for (int i = 0; i < data.Length; i++) {
                        data[i] = new ItemReward{Item = list[i]};
                    }
                    // The picker opens on the parent's light-dismiss layer and is registered as
                    // its secondary dialog.
                    context.optionsDialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Default, data, dialog.LightDismissLayer, default(UnityEngine.Rect));
                    context.optionsDialog.AddItemListener(new ValueCallback<SH.Model.Item>(context.OnItemChosen));
                    dialog.SecondaryDialog = context.optionsDialog;
                } else {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
                }
            } else {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_PERMISSION);
            }
        } else {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
        }
    }

    private sealed partial class ItemDialogContext {
        internal OptionsDialog optionsDialog;
        internal MapActionMove owner;

        /// <summary>
        /// Closes the picker and moves the main city to the selected free city cell with the item.
        /// </summary>
        internal void OnItemChosen(SH.Model.Item item) {
            optionsDialog.CloseDialog();
            Player.Current.MainCity.MigrateCity(owner.GetSelectedCell(), item.Type);
        }

        private sealed class ItemDialogClosure {
            internal BlockingDialog blockingDialog;
            internal SH.Model.Item item;
            internal ItemDialogContext context;
        }
    }
}
