using Mineria.Data;
using UnityEngine;

/// <summary>
/// Representes a persistent string.
/// </summary>
public sealed class WorldLabel : DisposableObject
{
    /// <summary>
    /// Holds the position offset.
    /// </summary>
    private Vector3 position;

    /// <summary>
    /// Holds the text game object.
    /// </summary>
    private GameObject textGo;

    /// <summary>
    /// Holds the 3d slider script.
    /// </summary>
    private Mineria.GUI.UI3DSlider textSlider;

    /// <summary>
    /// Holds the text.
    /// </summary>
    private TextMesh text;

    /// <summary>
    /// Initializes an instance of the <see cref="WorldLabel"/> class.
    /// </summary>
    /// <param name="parent">The parent game object.</param>
    /// <param name="count">The count of tiles.</param>
    public WorldLabel(GameObject parent, int count)
    {
        this.Init(parent, StringTable.igx(-474641989), this.GetInitialPosition(parent, count));
    }

    /// <summary>
    /// Initializes an instance of the <see cref="WorldLabel"/> class.
    /// </summary>
    /// <param name="parent">The parent game object.</param>
    /// <param name="prefabName">The prefab name.</param>
    /// <param name="count">The count of tiles.</param>
    public WorldLabel(GameObject parent, string prefabName, int count)
    {
        this.Init(parent, prefabName, this.GetInitialPosition(parent, count));
    }

    /// <summary>
    /// Initializes an instance of the <see cref="WorldLabel"/> class.
    /// </summary>
    /// <param name="parent">The parent game object.</param>
    /// <param name="prefabName">The prefab name.</param>
    /// <param name="position">The offset.</param>
    public WorldLabel(GameObject parent, string prefabName, Vector3 position)
    {
        this.Init(parent, prefabName, position);
    }

    /// <summary>
    /// Returns the vector offset.
    /// </summary>
    public Vector3 GetOffset()
    {
        return this.position;
    }

    /// <summary>
    /// Gets the root game object.
    /// </summary>
    public GameObject GetLabelObject()
    {
        return textGo;
    }

    /// <summary>
    /// Gets the internal 3d slider.
    /// </summary>
    public Mineria.GUI.UI3DSlider GetSlider()
    {
        return this.textSlider;
    }

    /// <summary>
    /// Gets the text.
    /// </summary>
    public string GetText()
    {
        // A hidden text reads as empty even if the mesh still holds an older string.
        return this.text.gameObject.activeSelf ? this.text.text : string.Empty;
    }

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="value">The new text.</param>
    public void SetText(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            this.text.gameObject.SetActive(false);
            // Clearing the text resets the label to its stored offset, undoing any position change
            // made by others.
            textGo.transform.localPosition = this.position;
        }
        else
        {
            this.text.gameObject.SetActive(true);
            this.text.text = value;
            // The named child mesh gets the same string, so both meshes always show matching text.
            this.text.gameObject.GetChild<TextMesh>(StringTable.igx(-474634506)).text = value;
        }
    }

    /// <summary>
    /// Gets the text color.
    /// </summary>
    public Color GetColor()
    {
        return text.color;
    }

    /// <summary>
    /// Sets the text color.
    /// </summary>
    /// <param name="value">The new color.</param>
    public void SetColor(Color value)
    {
        this.text.color = value;
    }

    /// <summary>
    /// Gets the initial position of the text.
    /// </summary>
    private Vector3 GetInitialPosition(GameObject parent, int cityLevel)
    {
        // Handle World Prefab loading.

        var prefabLoader = parent.GetComponent<Mineria.GUI.UIPrefabLoader>();

        if (prefabLoader != null)
        {
            // A prefab loader's own offset takes precedence, and the tile count is then ignored.
            return prefabLoader.Offset;
        }

        // Scale applied to the tile offset.
        const float TILE_YEAR_SCALE = .9f;

        var pos = parent.transform.position;

        // The label is placed diagonally out by count tiles scaled by 0.9, at the top of the
        // parent's outer bounds, and converted into the parent's local space. With a tile size of
        // 10 and count 2, each of x and z is shifted by 18.
        return parent.transform.InverseTransformPoint(
            pos.x + ScreenGeometry.tileSize * cityLevel * TILE_YEAR_SCALE,
            parent.GetOutermostRendererBounds().max.y,
            pos.z + ScreenGeometry.tileSize * cityLevel * TILE_YEAR_SCALE);
    }
        
    /// <summary>
    /// Initializes and loads the Control with this GameObject.
    /// </summary>
    /// <param name="parent">The parent GameObject.</param>
    /// <param name="prefabName">The prefab name.</param>
    /// <param name="position">The offset.</param>
    private void Init(GameObject parent, string prefabName, Vector3 position)
    {
        this.position = position;
        this.textGo = ResourceHelper.LoadInstance(prefabName);
        // The parent is assigned before the local position, so the position is taken relative to
        // the parent.
        this.textGo.transform.parent = parent.transform;
        this.textGo.transform.localPosition = position;

        this.textSlider = textGo.GetComponent<Mineria.GUI.UI3DSlider>();
        this.text = textGo.GetChild<TextMesh>(StringTable.igx(-474635657));

        if (this.textSlider != null)
        {
            // With a slider present, its width is fixed and the text is raised and pulled forward
            // so that it sits in front of the bar.
            this.textSlider.Width = 150;
            this.text.transform.localPosition = new Vector3(0, .4f, -.2f);
        }
    }

    /// <summary>
    /// Cleans up the object.
    /// </summary>
    protected override void _DisposeInternal()
    {
        // The slider is a component of textGo and is destroyed with it, so only the reference is
        // cleared here.
        textSlider = null;
        ResourceHelper.DestroyAndClear(ref textGo);
    }
}
