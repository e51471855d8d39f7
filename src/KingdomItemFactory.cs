public sealed class KingdomItemFactory : Mineria.GUI.IVirtualizedItemFactory2 {
    public KingdomItemFactory() {}

    /// <summary>
    /// Each call returns a new KingdomListItem bound to the given root.
    /// </summary>
    public Mineria.GUI.IVirtualizedListItem2 Create(UnityEngine.GameObject root) {
        return new KingdomListItem(root);
    }
}
