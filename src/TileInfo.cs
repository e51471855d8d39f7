using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Holds display information for a tile.
/// </summary>
public class TileInfo
{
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

    #endregion
}
