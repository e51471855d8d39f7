using System;

/// <summary>
/// Container class representing a control with a label and a prefab loader.
/// </summary>
public partial class PrefabLabelControl : Mineria.GUI.UIControl
{
    /// <summary>
    /// Where the item shown in the control comes from.
    /// </summary>
    public enum BadgeSourceData
    {
        Shop,
        Inventory,
        Bag,
        Item
    }

    /// <summary>
    /// Creates and initializes the control.
    /// </summary>
    /// <param name="prefab">The prefab to load.</param>
    /// <param name="parent">The object that acts as the container for this component.</param>
    public PrefabLabelControl(String prefab, UnityEngine.GameObject parent) : base(prefab, parent)
    {
    }

    /// <summary>
    /// Returns the label text.
    /// </summary>
    /// <returns>The label text.</returns>
    public String GetLabelText()
    {
        return (UIObject.GetChild<UILabel>(StringTable.Get(-474624785)).text);
    }
    /// <summary>
    /// Sets the label text.
    /// </summary>
    /// <param name="val">The label text.</param>
    public void SetLabelText(String val)
    {
        UIObject.GetChild<UILabel>(StringTable.Get(-474624785)).text = val;
    }

    /// <summary>
    /// Sets the prefab path to use.
    /// </summary>
    /// <param name="val">The path to use.</param>
    public void SetPrefab(String val)
    {
        // Looks for the loader on the root first, then on the named child; if neither has one, the
        // call does nothing.
        Mineria.GUI.UIPrefabLoader loader = UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>();
        if (loader == null)
        {
            loader = UIObject.GetChild<Mineria.GUI.UIPrefabLoader>(StringTable.Get(-474635681));
        }
        if (loader != null)
        {
            loader.Prefab = val;
        }
    }
}
