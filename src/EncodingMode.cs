/// <summary>
/// Which way a compression stream runs.
/// </summary>
public enum EncodingMode
{
	Compress,
	Decompress
}
