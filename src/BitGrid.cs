using System.Collections;
using Mineria.Data;

public sealed class BitGrid : DisposableObject, IPathRoute
{
    private BitArray mask;
    private int width;
    private int height;

    /// <summary>
    /// Resolution of the mask
    /// </summary>
    public BitGrid(int xResolution, int yResolution)
    {
        width = xResolution;
        height = yResolution;
        mask = new BitArray(width * height);
    }

    public BitGrid(BitGrid copySource)
    {
        width = copySource.width;
        height = copySource.height;
        mask = new BitArray(copySource.mask);
    }

    /// <summary>
    /// Decode a mask from an integer array.
    /// </summary>
    /// <param name="xResolution">Width that will become the mask resolution</param>
    /// <param name="yResolution">Heigh that will become the mask resolution</param>
    /// <param name="mask">Bit Mask. Values above 0 are set to true, others to false.</param>
    public static BitGrid FromIntArray(int xResolution, int yResolution, int[] mask)
    {
        var newMask = new BitGrid(xResolution, yResolution);
        for (int x = 0; x < xResolution; x++)
            for (int y = 0; y < yResolution; y++)
                newMask[x, y] = mask[y * xResolution + x] > 0;
        return newMask;
    }

    public bool this[int x, int y]
    {
        // Reads outside the grid return false and writes there are ignored rather than throwing.
        get { return GeometryUtil.IsInBounds(x, y, width, height) ? mask[y * width + x] : false; }
        set { if (GeometryUtil.IsInBounds(x, y, width, height)) mask[y * width + x] = value; }
    }

    public void ClearAll() { mask.SetAll(false); }

    #region IPathRoute
    public bool IsWalkable(int x, int y)
    {
        // A set bit is a blocked cell; anything outside the grid also counts as not walkable.
        return GeometryUtil.IsInBounds(x, y, width, height) ? !mask[y * width + x] : false;
    }
    public int CellValue(int x, int y) { return IsWalkable(x, y) ? 0 : 255; }
    public IRankedItem GetCellItem(int x, int y) { return null; }
    /// <summary>
    /// These hand the path finder the grid width and height.
    /// </summary>
    public int GetStartIndex() { return width; }
    public int GetEndIndex() { return height; }
    #endregion IPathRoute

    protected override void _DisposeInternal() { mask = null; }
}
