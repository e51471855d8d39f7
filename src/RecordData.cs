/// <summary>
/// Record holding a tag array and a version number under StringKey "A" and "B".
/// </summary>
public sealed class RecordData
{
    [StringKey("A")]
    public string[] Tags;

    [StringKey("B")]
    public long Version;
}
