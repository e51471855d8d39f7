/// <summary>
/// Four integer values serialized under the keys A to D.
/// </summary>
public sealed class CounterRecord
{
   [StringKey("A")]
   public int firstValue;

   [StringKey("B")]
   public int secondValue;

   [StringKey("C")]
   public int thirdValue;

   [StringKey("D")]
   public int fourthValue;
}
