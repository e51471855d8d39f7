/// <summary>
/// The strategy setting handed to the deflater with the level; the deflater keeps it but codes
/// every value the same way.
/// </summary>
public enum FlushOptions
{
	Default,
	Sync,
	BestCompression
}
