/*
 * Wraps a UI object holding a main label and a sub label, and stores a CityBonus target alongside
 * it. Each text and colour accessor finds its child label by name on every call rather than
 * caching it.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class MapLabelControl : UIControl
{
    /// <summary>
    /// Only stored and returned; setting it does not change either label.
    /// </summary>
    private CityBonus target;

    /// <summary>
    /// Uses a fixed name from the string table; the second constructor takes the name from the
    /// caller.
    /// </summary>
    public MapLabelControl(GameObject uiObject) : base(StringTable.Get(-474632420), uiObject)
    {

    }

    public MapLabelControl(string name, GameObject uiObject) : base(name, uiObject)
    {

    }

    public CityBonus GetTarget()
    {
        return this.target;
    }

    public void SetTarget(CityBonus value)
    {
        this.target = value;
    }

    public UIWidget GetWidget()
    {
        return UIObject.GetComponent<UIWidget>();
    }

    public string GetLabelText()
    {
        // Looks up the main label child on each call; the sub-label accessors use a different
        // child name.
        return MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474632219)).text;
    }

    public void SetLabelText(string text)
    {
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474632219)).text = text;
    }

    public string GetSubLabelText()
    {
        return MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474622391)).text;
    }

    public void SetSubLabelText(string text)
    {
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474622391)).text = text;
    }

    public Color GetLabelColor()
    {
        return MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474632219)).color;
    }

    public void SetLabelColor(Color color)
    {
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474632219)).color = color;
    }

    public Color GetSubLabelColor()
    {
        return MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474622391)).color;
    }

    public void SetSubLabelColor(Color color)
    {
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474622391)).color = color;
    }
}
