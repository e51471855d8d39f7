/*
 * Plain data holder: a Material plus column and row counts, scale, rotation, two flags and an
 * order.
 */
using UnityEngine;

public sealed class MaterialState
{
    #region Object fields
    public Material Surface;
    public int Columns;
    public int Rows;
    public float Scale;
    public float Rotation;
    public bool Animated;
    public bool Flipped;
    public int Order;
    #endregion
}
