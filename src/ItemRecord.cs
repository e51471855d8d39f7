/// <summary>
/// A plain data record whose three fields are bound to the keys ID, A and B.
/// </summary>
public sealed class ItemRecord
{
	[StringKey("ID")]
	public string Id;
	[StringKey("A")]
	public CityBase Reward;
	[StringKey("B")]
	public string Note;
}
