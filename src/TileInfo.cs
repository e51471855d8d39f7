using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Holds display information for a tile.
/// </summary>
public class TileInfo
{
    /// <summary>
    /// How the label sits on the tile.
    /// </summary>
    public enum Alignment
    {
        Center
    }

    #region Fields

    /// <summary>
    /// Plain display data. Every field may be left unset.
    /// </summary>
    public string IconName;

    public string OptionalString;

    public string ProgressIcon;

    public Vector2 Optional2DVector;

    public int Optional2DLimit;

    public bool OptionalBool;

    public string Level;

    /// <summary>
    /// The key that finds the tile in a NavigationBar.
    /// </summary>
    public string Key;

    /// <summary>
    /// The prefab of the tile's button; empty for the plain one.
    /// </summary>
    public string Style;

    public Alignment alignText;

    #endregion

    #region Other names of the fields

    public string hlx { get { return Key; } set { Key = value; } }
    public string Name { get { return Key; } set { Key = value; } }
    public string tag { get { return Key; } set { Key = value; } }
    public string key { get { return Key; } set { Key = value; } }
    public string hly { get { return OptionalString; } set { OptionalString = value; } }
    public string Label { get { return OptionalString; } set { OptionalString = value; } }
    public string Title { get { return OptionalString; } set { OptionalString = value; } }
    public string name { get { return OptionalString; } set { OptionalString = value; } }
    public string text { get { return OptionalString; } set { OptionalString = value; } }
    public string hlz { get { return IconName; } set { IconName = value; } }
    public string IconSprite { get { return IconName; } set { IconName = value; } }
    public string IconSpriteName { get { return IconName; } set { IconName = value; } }
    public string icon { get { return IconName; } set { IconName = value; } }
    public string sprite { get { return IconName; } set { IconName = value; } }
    public Vector2 hma { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public Vector2 IconSize { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public Vector2 DefaultBackgroundScale { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public Vector2 iconSize { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public Vector2 spriteSize { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public int Count { get { return Optional2DLimit; } set { Optional2DLimit = value; } }
    public int BadgeCount { get { return Optional2DLimit; } set { Optional2DLimit = value; } }
    public int GroupCount { get { return Optional2DLimit; } set { Optional2DLimit = value; } }
    public int hmb { get { return Optional2DLimit; } set { Optional2DLimit = value; } }
    public int data { get { return Optional2DLimit; } set { Optional2DLimit = value; } }
    public bool IsHighlighted { get { return OptionalBool; } set { OptionalBool = value; } }
    public bool HighlightCount { get { return OptionalBool; } set { OptionalBool = value; } }
    public bool hmc { get { return OptionalBool; } set { OptionalBool = value; } }
    public string GroupSpriteName { get { return ProgressIcon; } set { ProgressIcon = value; } }
    public string secondaryText { get { return ProgressIcon; } set { ProgressIcon = value; } }
    public string hmd { get { return Style; } set { Style = value; } }
    public string Icon { get { return IconName; } set { IconName = value; } }
    public Vector2 ButtonSize { get { return Optional2DVector; } set { Optional2DVector = value; } }
    public int IconPadding { get { return Optional2DLimit; } set { Optional2DLimit = value; } }

    #endregion
}
