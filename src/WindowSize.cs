/// <summary>
/// The framing around the deflate data: zlib header and trailer, none, or gzip.
/// </summary>
public enum WindowSize
{
	Zlib,
	DEFLATE,
	Gzip
}
