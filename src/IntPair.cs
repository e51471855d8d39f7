/// <summary>
/// Holds two ints tagged with the string keys A and B.
/// </summary>
public sealed class IntPair
{
	[StringKey("A")]
	public int FirstValue;
	[StringKey("B")]
	public int SecondValue;
	
	public IntPair()
	{
	}
}
