/// <summary>
/// Shows a fading mesh highlight built from grid data. SetGridData rebuilds quads from the cells of
/// an IPathRoute, assigns the constructor's material and starts the MaterialAlphaAnimation on it.
/// SetActive and SetMiddleAlpha switch that animation between a pulse that fades out and a steady
/// alpha. Disposal writes StartAlpha back into the material's color and destroys the object.
/// </summary>
public sealed class GridHighlight : Mineria.Data.DisposableObject {
    private Mineria.GUI.MaterialAlphaAnimation alphaAnimation;

    private bool isActive;

    private UnityEngine.GameObject highlightObject;

    private float tileSize;

    private IPathRoute gridData;

    /// <summary>
    /// The object stays inactive until the first rebuild; the default pulse goes 0, 0.2, 0 with
    /// periods of 0.3, 1.5 and 1.
    /// </summary>
    public GridHighlight(UnityEngine.Transform parent, UnityEngine.Material material) {
        highlightObject = new UnityEngine.GameObject(StringTable.igx(-474632658));
        highlightObject.transform.parent = parent;
        highlightObject.SetActive(false);
        alphaAnimation = highlightObject.AddComponent<Mineria.GUI.MaterialAlphaAnimation>();
        alphaAnimation.Target = material;
        alphaAnimation.StartAlpha = 0f;
        alphaAnimation.MiddleAlpha = 0.2f;
        alphaAnimation.EndAlpha = 0f;
        alphaAnimation.EntrancePeriod = 0.3f;
        alphaAnimation.StaticPeriod = 1.5f;
        alphaAnimation.ExitPeriod = 1f;
    }

    public float GetMiddleAlpha() {
        return alphaAnimation.MiddleAlpha;
    }

    /// <summary>
    /// While active, all three alphas follow the new value so the level stays steady; otherwise
    /// only the pulse peak changes.
    /// </summary>
    public void SetMiddleAlpha(float alpha) {
        if (IsActive()) {
            alphaAnimation.StartAlpha = alphaAnimation.EndAlpha = alphaAnimation.MiddleAlpha = alpha;
        } else {
            alphaAnimation.MiddleAlpha = alpha;
        }
    }

    public bool IsActive() {
        return isActive;
    }

    /// <summary>
    /// Turning on sets start and end to the middle alpha for a steady level. Turning off sets the
    /// end to 0 with a 0.7 hold and restarts the animation to fade out. Calls with the current
    /// value do nothing.
    /// </summary>
    public void SetActive(bool active) {
        if (isActive != active) {
            if (active) {
                alphaAnimation.StartAlpha = alphaAnimation.EndAlpha = alphaAnimation.MiddleAlpha;
            } else {
                alphaAnimation.EndAlpha = 0f;
                alphaAnimation.StaticPeriod = 0.7f;
                alphaAnimation.StartAnimation();
            }
            isActive = active;
        }
    }

    public UnityEngine.GameObject GetHighlightObject() {
        return highlightObject;
    }

    public float GetTileSize() {
        return tileSize;
    }

    /// <summary>
    /// Only RebuildMesh reads the size, so set it before SetGridData for it to take effect.
    /// </summary>
    public void SetTileSize(float size) {
        tileSize = size;
    }

    public IPathRoute GetGridData() {
        return gridData;
    }

    public void SetGridData(IPathRoute data) {
        gridData = data;
        RebuildMesh();
    }

    protected override void _DisposeInternal() {
        // The material comes from the caller, so its alpha is set back to StartAlpha before the
        // object is destroyed.
        if (alphaAnimation != null && alphaAnimation.Target != null) {
            UnityEngine.Color color = alphaAnimation.Target.color;
            color.a = alphaAnimation.StartAlpha;
            alphaAnimation.Target.color = color;
        }
        ResourceHelper.DestroyAndClear<UnityEngine.GameObject>(ref highlightObject);
    }

    /// <summary>
    /// Cells outside the grid, and all cells when there is no grid data, count as set.
    /// GetStartIndex serves as the width and GetEndIndex as the height.
    /// </summary>
    private bool IsCellSet(int x, int y) {
        bool result = true;
        if (gridData != null && 0 <= x && x < gridData.GetStartIndex() && 0 <= y && y < gridData.GetEndIndex()) {
            result = gridData.__ned95463e475be6dc922e125e(x, y);
        }
        return result;
    }

    private void RebuildMesh() {
        int x;
        int y;
        BitGrid corners;
        int cornerX;
        int cornerY;
        UnityEngine.MeshFilter meshFilter;
        UnityEngine.MeshRenderer meshRenderer;
        System.Collections.Generic.List<UnityEngine.Vector3> vertices = new System.Collections.Generic.List<UnityEngine.Vector3>();
        System.Collections.Generic.List<UnityEngine.Vector2> uvs = new System.Collections.Generic.List<UnityEngine.Vector2>();
        System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
        if (gridData != null) {
            // The corner grid is one larger in each direction; each cell that is not set marks its
            // four corners.
            corners = new BitGrid(gridData.GetStartIndex() + 1, gridData.GetEndIndex() + 1);
            for (x = 0; x < gridData.GetStartIndex(); x++) {
                for (y = 0; y < gridData.GetEndIndex(); y++) {
                    if (!IsCellSet(x, y)) {
                        corners[x + 1, y + 1] = true;
                        corners[x, y + 1] = true;
                        corners[x + 1, y] = true;
                        corners[x, y] = true;
                    }
                }
            }
            for (cornerX = 0; cornerX < corners.GetStartIndex(); cornerX++) {
                for (cornerY = 0; cornerY < corners.GetEndIndex(); cornerY++) {
                    // A quad is added at each corner whose CellValue is 0. With a width of 4,
                    // cornerX runs from 0 to 4, and the x offset runs from -2.5 to 1.5 tile sizes.
                    if (corners.CellValue(cornerX, cornerY) == 0) {
                        ScreenGeometry.AddQuad(vertices, uvs, triangles, new UnityEngine.Vector2(tileSize * (cornerX - gridData.GetStartIndex() / 2f - 0.5f), tileSize * (cornerY - gridData.GetEndIndex() / 2f - 0.5f)), new UnityEngine.Vector2(tileSize, tileSize), new UnityEngine.Rect(0f, 0f, 0.5f, 0.5f));
                    }
                }
            }
        }
        if (highlightObject != null) {
            meshFilter = highlightObject.GetComponent<UnityEngine.MeshFilter>();
            if (meshFilter == null) {
                meshFilter = highlightObject.AddComponent<UnityEngine.MeshFilter>();
            }
            meshRenderer = highlightObject.GetComponent<UnityEngine.MeshRenderer>();
            if (meshRenderer == null) {
                meshRenderer = highlightObject.AddComponent<UnityEngine.MeshRenderer>();
            }
            // Each rebuild makes a new Mesh; with no grid data the mesh is empty.
            meshFilter.mesh = new UnityEngine.Mesh(){vertices = vertices.ToArray(), uv = uvs.ToArray(), triangles = triangles.ToArray()};
            meshRenderer.sharedMaterial = alphaAnimation.Target;
            highlightObject.SetActive(true);
            // When not active, the pulse is reset to start from 0 with a 1.5 hold, so each rebuild
            // flashes once; when active, the steady level is kept.
            if (!IsActive()) {
                alphaAnimation.StaticPeriod = 1.5f;
                alphaAnimation.StartAlpha = 0f;
            }
            alphaAnimation.StartAnimation();
        }
    }
}
