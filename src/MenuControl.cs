/*
 * Drives one menu entry widget. SetCategory chooses the prefab that the entry's UIPrefabLoader
 * shows. Rotation is read and written as a clockwise angle in degrees. Selection enlarges the
 * widget by ten percent over the scale captured at construction.
 */
using UnityEngine;

public sealed class MenuControl : Mineria.GUI.UIControl {
    private MenuModel.MenuCategory _category;
    private bool _isSelected;
    private Vector3 _baseScale;

    public MenuControl(GameObject root) : base(StringTable.igx(-474652114), root) {
        // This is the base for SetSelected; read before any selection, it is the unenlarged scale.
        _baseScale = UIObject.transform.localScale;
    }

    public MenuModel.MenuCategory Category() {
        return _category;
    }

    public void SetCategory(MenuModel.MenuCategory category) {
        _category = category;
        Mineria.GUI.UIPrefabLoader loader = UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>();
        // Categories not listed keep whatever prefab the loader already had.
        switch (_category) {
        case MenuModel.MenuCategory.REPORT:
            loader.Prefab = StringTable.igx(-474652149);
            break;
        case MenuModel.MenuCategory.KINGDOM:
            loader.Prefab = StringTable.igx(-474652144);
            break;
        case MenuModel.MenuCategory.ALLIANCE:
            loader.Prefab = StringTable.igx(-474651906);
            break;
        case MenuModel.MenuCategory.SETTING:
            loader.Prefab = StringTable.igx(-474651963);
            break;
        case MenuModel.MenuCategory.HELP:
            loader.Prefab = StringTable.igx(-474651997);
            break;
        case MenuModel.MenuCategory.FRIENDS:
            loader.Prefab = StringTable.igx(-474652022);
            break;
        case MenuModel.MenuCategory.RANK:
            loader.Prefab = StringTable.igx(-474652016);
            break;
        case MenuModel.MenuCategory.ACHIEVEMENT:
            loader.Prefab = StringTable.igx(-474651781);
            break;
        case MenuModel.MenuCategory.BAG:
            loader.Prefab = StringTable.igx(-474651836);
            break;
        case MenuModel.MenuCategory.MARK:
            loader.Prefab = StringTable.igx(-474651858);
            break;
        case MenuModel.MenuCategory.MAIL:
            loader.Prefab = StringTable.igx(-474651850);
            break;
        case MenuModel.MenuCategory.CHAT:
            loader.Prefab = StringTable.igx(-474651879);
            break;
        }
    }

    public float Rotation() {
        // The z angle is negated so that positive values run clockwise, and Mathf.Repeat folds the
        // result into [0, 360); e.g. a stored z of 30 reads as 330.
        return Mathf.Repeat(-UIObject.transform.localRotation.eulerAngles.z, 360f);
    }

    public void SetRotation(float angle) {
        // Stores the negated angle so that Rotation() reads back the same value modulo 360:
        // SetRotation(90) leaves eulerAngles.z at 270, and Rotation() returns Repeat(-270, 360) =
        // 90.
        UIObject.transform.localRotation = Quaternion.Euler(0f, 0f, -angle);
    }

    public bool IsSelected() {
        return _isSelected;
    }

    public void SetSelected(bool selected) {
        // Scale changes only on a real toggle, so repeated SetSelected(true) calls never compound
        // the 1.1 factor; e.g. a base of (1,1,1) becomes (1.1,1.1,1.1) and goes back to exactly
        // (1,1,1).
        if (_isSelected != selected) {
            _isSelected = selected;
            Transform target = UIObject.transform;
            Vector3 scale;
            if (_isSelected) {
                scale = _baseScale * 1.1f;
            } else {
                scale = _baseScale;
            }
            target.localScale = scale;
        }
    }
}
