/// <summary>
/// Fixed sizes of the Deflate format: the longest code lengths, the alphabet sizes, and symbols 16
/// to 18 of the code-length alphabet.
/// </summary>
internal static class DeflateConstants {
	internal static readonly int MaxBits=15;
	internal static readonly int BitLengthCodeCount=19;
	internal static readonly int DistanceCodeCount=30;
	internal static readonly int LiteralCount=256;
	internal static readonly int LengthCodeCount=29;
	/// <summary>
	/// 256 literals, one end-of-block symbol and 29 length codes give 286.
	/// </summary>
	internal static readonly int LiteralLengthCodeCount=DeflateConstants.LiteralCount+1+DeflateConstants.LengthCodeCount;
	internal static readonly int MaxCodeLengthBits=7;
	internal static readonly int RepeatPrevious=16;
	internal static readonly int RepeatZeroShort=17;
	internal static readonly int RepeatZeroLong=18;
}
