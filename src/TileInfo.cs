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
    public bool HighlightCount { get { return OptionalBool; } set { OptionalBool = value; } }
    public string GroupSpriteName { get { return ProgressIcon; } set { ProgressIcon = value; } }
    public string secondaryText { get { return ProgressIcon; } set { ProgressIcon = value; } }

    #endregion
}
