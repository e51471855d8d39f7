/// <summary>
/// Serialized under keys "A" and "B".
/// </summary>
public sealed class PositionPair
{

	[StringKey ("A")]
	public int MinValue;

	[StringKey ("B")]
	public int MaxValue;

}
