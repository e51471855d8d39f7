/// <summary>
/// Serialized under keys "A" and "B".
/// </summary>
public sealed class PositionPair
{

	[StringKey ("A")]
	public int MinValue;

	[StringKey ("B")]
	public int MaxValue;

	/// <summary>
	/// A technology level's power (its Reward is this pair).
	/// </summary>
	[Singleton]
	public int Power { get { return MaxValue; } }

}
