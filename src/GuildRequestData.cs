/// <summary>
/// Serializable pair of a name and a long id, under keys A and B.
/// </summary>
public sealed class GuildRequestData {

	[StringKey("A")]
	public string Name;

	[StringKey("B")]
	public long Id;

	public GuildRequestData() {}
}
