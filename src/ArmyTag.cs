/// <summary>
/// One entry of TextTable: a portrait prefab (Title) under its Code, with the level that orders it.
/// </summary>
public sealed class ArmyTag
{
	[StringKey("A")]
	public string Code;

	[StringKey("B")]
	public string Title;

	[StringKey("C")]
	public int Level;
}
