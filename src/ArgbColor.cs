/// <summary>
/// Holds four integer colour channels, each serialized under a one-letter string key.
/// </summary>
public sealed class ArgbColor {
	[StringKey("A")]
	public int Alpha;
	[StringKey("R")]
	public int Red;
	[StringKey("G")]
	public int Green;
	[StringKey("B")]
	public int Blue;
}
