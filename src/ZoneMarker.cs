using Mineria.GUI;

using UnityEngine;

using Object = System.Object;
using Component = UnityEngine.Component;

/// <summary>
/// Marker placed on a continent background image that shows arena, free, contested or owned zone
/// labels.
/// </summary>
public sealed class ZoneMarker : UIControl
{
  UIWidget _background;
  Vector3 _origScale;
  Vector2 _backgroundSize;
  Continent _current;

  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  int _z_index;
  float _z_scale;
  Vector2 _sourceLocation;

  public int GetZoneIndex()
  {
    return _z_index;
  }
  public void SetZoneIndex(int value)
  {
    _z_index = value;
  }

  public float GetScale()
  {
    return _z_scale;
  }
  public void SetScale(float value)
  {
    // Scales from the stored base scale, so repeated calls do not compound.
    if (_z_scale != value)
    {
      _z_scale = value;
      UIObject.transform.localScale = _origScale * _z_scale;
    }
  }

  public Vector2 GetMapPosition()
  {
    return _sourceLocation;
  }
  /// <summary>
  /// Moving the marker repositions it at once.
  /// </summary>
  public void SetMapPosition(Vector2 value)
  {
    _sourceLocation = value;
    UpdatePosition();
  }

  public ZoneMarker(string name, GameObject prefab, UIWidget background, Vector2 backgroundSize, Continent current)
    : base(name, prefab)
  {
    _current = current;
    _background = background;
    _z_scale = 1f;
    _origScale = UIObject.transform.localScale;
    _backgroundSize = backgroundSize;
  }

  public void UpdatePosition()
  {
    Vector3 localPos = Vector3.zero;

    // Maps continent coordinates to the centre-origin background. If x equals half the width, the
    // result is 0.
    localPos.x = (_sourceLocation.x / _current.ContinentWidth - 0.5f) * _backgroundSize.x;
    localPos.y = (_sourceLocation.y / _current.ContinentHeight - 0.5f) * _backgroundSize.y;

    // Goes from background space through world space into the marker parent's space, so both may
    // have different transforms.
    localPos = _background.transform.TransformPoint(localPos);
    localPos = UIObject.transform.parent.InverseTransformPoint(localPos);

    UIObject.transform.localPosition = localPos;
  }

  public void ApplyZoneInfo(MapCellInfo data)
  {
    if (data.IsArena)
    {
      UIObject.GetChild("AlphaText").SetActive(false);
      UIObject.GetChild("LocText").SetActive(false);
      UIObject.GetChild("CityText").SetActive(false);

      // Arena labels only appear when the arena is enabled. Green means open, pale yellow means
      // closed.
      if (data.IsArenaEnabled == true)
      {
        UIObject.GetChild("LocText").SetActive(true);

        UIObject.GetChild<UILabel>("LocText", "name").text = Localization.Format("ArenaMapText", new object[] { data.arenaMinLevel, data.arenaMaxLevel });
        UIObject.GetChild<UILabel>("LocText", "name").color = data.IsArenaOpen ? GameViewHelper.GetGreenColor() : GameViewHelper.GetPaleYellowColor();
      }
    }
    else

      if (data.contestingFaction == -1 || data.ownerGuild == null)
      {
        UIObject.GetChild("AlphaText").SetActive(false);
        UIObject.GetChild("LocText").SetActive(true);
        UIObject.GetChild("CityText").SetActive(false);

        UIObject.GetChild<UILabel>("LocText", "name").text = string.Format("\u26CA {0} \u26CA", data.Zone);
        UIObject.GetChild<UILabel>("LocText", "name").color = GameViewHelper.GetPaleYellowColor();
      }
      else if (data.IsContested)
      {
        UIObject.GetChild("AlphaText").SetActive(true);
        UIObject.GetChild("LocText").SetActive(false);
        UIObject.GetChild("CityText").SetActive(true);

        UIObject.GetChild<UILabel>("AlphaText", "name").text = Localization.Get("Stronghold_Contest");
        UIObject.GetChild<UILabel>("AlphaText", "name").color = GameViewHelper.GetPaleYellowColor();

        UIObject.GetChild<UILabel>("CityText", "name").text = string.Format("\u26CA {0} \u26CA", data.Zone);
        UIObject.GetChild<UILabel>("CityText", "name").color = GameViewHelper.GetPaleYellowColor();
      }
      else
      {
        UIObject.GetChild("AlphaText").SetActive(true);
        UIObject.GetChild("LocText").SetActive(false);
        UIObject.GetChild("CityText").SetActive(true);

        if (data.ComplexInfo.IsFortress)
        {
          UIObject.GetChild<UILabel>("AlphaText", "name").text = string.Format("\u2620 [{0}] {1}", data.ownerGuild.GuildShortCode, data.ownerName);
        }
        else
        {
          UIObject.GetChild<UILabel>("AlphaText", "name").text = string.Format("\u26F2 {0} [{1}] {2}", data.ComplexInfo.TempleOwnerTitle, data.ownerGuild.GuildShortCode, data.ownerName);
        }

        UIObject.GetChild<UILabel>("AlphaText", "name").color = data.TextColor;

        UIObject.GetChild<UILabel>("CityText", "name").text = string.Format("\u26CA {0} \u26CA", data.Zone);
        UIObject.GetChild<UILabel>("CityText", "name").color = GameViewHelper.GetPaleYellowColor();
      }

    // Takes the current scale as the new base, with any _z_scale already applied divided out, so
    // later SetScale calls do not multiply it twice.
    if (_z_scale != 0f)
      _origScale = UIObject.transform.localScale / _z_scale;
    SetZoneIndex(2);
  }
}
