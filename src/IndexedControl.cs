/// <summary>
/// Wraps a UI object as a control that only stores and returns the index it was built with.
/// </summary>
public sealed class IndexedControl : Mineria.GUI.UIControl
{
    private int index;
    public IndexedControl(UnityEngine.GameObject uiObject, int controlIndex) : base(StringTable.Get(-474651470), uiObject)
    {
        index = controlIndex;
    }
    public int GetIndex()
    {
        return index;
    }
}
