/// <summary>
/// Deflate level: higher values search longer for matches.
/// </summary>
public enum CompressionStrength
{
	Default = 6,
	BestCompression = 9
}
