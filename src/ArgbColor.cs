/// <summary>
/// Colour with channels serialised under the single-letter keys A, R, G and B.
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

	/// <summary>
	/// The channels as bytes, in field order: alpha, red, green, blue.
	/// </summary>
	[Singleton] public byte cpo { get { return (byte)Alpha; } }
	[Singleton] public byte cpp { get { return (byte)Red; } }
	[Singleton] public byte cpq { get { return (byte)Green; } }
	[Singleton] public byte cpr { get { return (byte)Blue; } }
}
