/// <summary>
/// Flush kind for one deflate or inflate call, with zlib's values.
/// </summary>
public enum CompressionDictionary
{
	None = 0,
	Sync = 2,
	Finish = 4
}
