/// <summary>
/// Serialized record whose nine fields are keyed by the letters A to I; ActionCode is a read-only
/// view of the score field.
/// </summary>
public sealed class ServerRecord2 {
	[StringKey("A")]
	public string label;

	[StringKey("B")]
	public int level;

	[StringKey("C")]
	public int rank;

	[StringKey("D")]
	public int score;

	[StringKey("E")]
	public int power;

	[StringKey("F")]
	public string code;

	[StringKey("G")]
	public string title;

	[StringKey("H")]
	public int count;

	[StringKey("I")]
	public string note;

	[Singleton]
	public int ActionCode
	{
		get { return score; }
	}
}
