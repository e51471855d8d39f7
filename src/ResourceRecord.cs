/// <summary>
/// Resource record; the string keys name the wire fields, and D is not used.
/// </summary>
public sealed class ResourceRecord
{
    [StringKey("A")]
    public string Key;

    [StringKey("B")]
    public int Tier;

    [StringKey("C")]
    public int Count;

    [StringKey("E")]
    public string Icon;

    [StringKey("F")]
    public string Label;

    [StringKey("G")]
    public int Cost;

    [StringKey("H")]
    public int Order;

    [StringKey("I")]
    public string Category;

    /// <summary>
    /// The names the events bar reads: title key (F), icon (E), icon size (B by C) and order (H).
    /// </summary>
    [Singleton] public string TitleKey { get { return Label; } }
    [Singleton] public int IconWidth { get { return Tier; } }
    [Singleton] public int IconHeight { get { return Count; } }
}
