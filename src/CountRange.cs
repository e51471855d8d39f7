/*
 * Serialized pair of integer bounds, Low and High, keyed "A" and "B".
 */
using Mineria.Data; // CloneableObject

public sealed class CountRange : CloneableObject {
  [StringKey("A")]
  public int Low;
  [StringKey("B")]
  public int High;
  public CountRange() {
  }
}
