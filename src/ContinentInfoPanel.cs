using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Info panel with two slot views and a header badge, all found by child name in the prefab.
/// </summary>
public sealed class ContinentInfoPanel : PrefabLabelControl
{
  public BadgeCounter header;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private MapObjectData _selection;
  private SlotView[] _slots;

  public ContinentInfoPanel(GameObject prefab)
    : base(StringTable.igx(-474635289), prefab)
  {
    // Exactly two slots are created, and GetSlots exposes the same array.
    _slots = new SlotView[2];
    _slots[0] = new SlotView(UIObject.GetChild(StringTable.igx(-474635322)));
    _slots[1] = new SlotView(UIObject.GetChild(StringTable.igx(-474635306)));
    header = new BadgeCounter(UIObject.GetChild(StringTable.igx(-474635757)));
  }

  public MapObjectData GetSelection()
  {
    return _selection;
  }
  public void SetSelection(MapObjectData selection)
  {
    _selection = selection;
  }

  public SlotView[] GetSlots()
  {
    return _slots;
  }

  /// <summary>
  /// The lookups below run on every call and are not cached.
  /// </summary>
  public UILabel GetTitleLabel()
  {
    return UIObject.GetChild<UILabel>(StringTable.igx(-474635354));
  }

  public UILabel GetCountLabel()
  {
    return UIObject.GetChild<UILabel>(StringTable.igx(-474635332), StringTable.igx(-474631756));
  }

  public UISprite GetIcon()
  {
    return UIObject.GetChild<UISprite>(StringTable.igx(-474635332));
  }

  public UILabel GetSubtitleLabel()
  {
    return UIObject.GetChild<UILabel>(StringTable.igx(-474622543), StringTable.igx(-474631756));
  }

  public GameObject GetBadge()
  {
    return UIObject.GetChild(StringTable.igx(-474636089));
  }

  protected override void _DisposeInternal()
  {
    // Only the header is destroyed here. The slots are left as they are.
    ResourceHelper.DestroyAndClear(ref header);
    base._DisposeInternal();
  }
}
