public sealed class LabelPair
{
  /// <summary>
  /// Key and value are serialized under "A" and "B".
  /// </summary>
  [StringKey("A")]
  public string Key;

  [StringKey("B")]
  public string Value;
}
