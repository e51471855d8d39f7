/*
 * Owns a selection ring loaded from a resource and, when asked, a grid object placed under it. The
 * ring's size, validity and grid visibility live on its SelectionRing component, and the getters
 * and setters forward to it. The grid scale is kept here and decides whether the grid object
 * exists. Dispose destroys the ring's tiles and then the ring.
 */
using Mineria.GUI;
using SH;
using SH.GUI.Control;
using UnityEngine;

public sealed class MoveHighlight : Mineria.Data.DisposableObject
{
    private GameObject ringObject;

    private GameObject gridObject;

    private SH.GUI.Control.SelectionRing selectionRing;

    private int gridScale;

    public MoveHighlight(int size, Transform parent)
    {
        ringObject = ResourceHelper.LoadInstance(StringTable.GetString(-474651697));
        ringObject.transform.parent = parent;
        selectionRing = ringObject.GetComponent<SelectionRing>();
        selectionRing.Init();
        selectionRing.Size = size;
    }

    public static MoveHighlight Create(int size, Transform parent)
    {
        return new MoveHighlight(size, parent);
    }

    public GameObject GetRingObject()
    {
        return ringObject;
    }

    public int GetSize()
    {
        return selectionRing.Size;
    }

    public void SetSize(int size)
    {
        selectionRing.Size = size;
    }

    public int GetGridScale()
    {
        return gridScale;
    }

    /// <summary>
    /// A scale of 0 destroys the grid object and clears the field. Any other value, negative
    /// included, creates the grid once under the ring and then scales it uniformly to scale times
    /// ScreenGeometry.tileSize, so a scale of 3 spans three tiles per axis.
    /// </summary>
    public void SetGridScale(int scale)
    {
        gridScale = scale;
        if (gridScale == 0)
        {
            ResourceHelper.DestroyAndClear<UnityEngine.GameObject>(ref gridObject);
        }
        else
        {
            if (gridObject == null)
            {
                gridObject = ResourceHelper.LoadInstance(StringTable.GetString(-474651689));
                gridObject.transform.parent = ringObject.transform;
            }
            gridObject.transform.localScale = UnityEngine.Vector3.one * gridScale * ScreenGeometry.tileSize;
        }
    }

    public bool GetIsValid()
    {
        return selectionRing.IsValid;
    }

    public void SetIsValid(bool isValid)
    {
        selectionRing.IsValid = isValid;
    }

    public bool GetIsGridVisible()
    {
        return selectionRing.IsGridVisible;
    }

    public void SetIsGridVisible(bool isVisible)
    {
        selectionRing.IsGridVisible = isVisible;
    }

    /// <summary>
    /// SetMoving toggles the ring's own grid flag, while SetRange drives the separate grid object;
    /// the two are independent of each other.
    /// </summary>
    public void SetMoving(bool isMoving) { SetIsGridVisible(isMoving); }
    public void SetRange(int range) { SetGridScale(range); }

    /// <summary>
    /// The grid object is a child of the ring, so destroying the ring removes it as well.
    /// </summary>
    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear<TileMap>(ref selectionRing.Tiles);
        ResourceHelper.DestroyAndClear<UnityEngine.GameObject>(ref ringObject);
    }
}
