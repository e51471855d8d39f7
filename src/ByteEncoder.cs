using System.IO;

/// <summary>
/// Hex encoding.
/// </summary>
public sealed class ByteEncoder
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ByteEncoder"/> class.
	/// </summary>
	private ByteEncoder ()
	{
	}

	/// <summary>
	/// The codec.
	/// </summary>
	private static readonly IStreamCodec _hexCodec = new HexCodec ();

    /// <summary>
    /// Encodes the data into a hex string representation.
    /// </summary>
    /// <returns>Hexadecimal representation string of data.</returns>
    /// <param name="data">Data.</param>
    public static string BytesToHex(byte[] data)
    {
        byte[] lResult = EncodeBytes(data, 0, data.Length);
        return ByteStringConverter.BytesToAscii(lResult);
    }

    /// <summary>
    /// Encodes the data into a hex string representation.
    /// </summary>
    /// <returns>Hexadecimal representation string of data.</returns>
    /// <param name="data">Data.</param>
    /// <param name="offset">Start at this offset within data.</param>
    /// <param name="length">Only encode this number of bytes.</param>
    public static string BytesToHexRange(byte[] data, int offset, int length)
    {
        byte[] lResult = EncodeBytes(data, offset, length);
        return ByteStringConverter.BytesToAscii(lResult);
    }

    /// <summary>
    /// Encodes the data into a hex char-array representation.
    /// </summary>
    /// <returns>Hexadecimal representation array of data.</returns>
    /// <param name="data">Data.</param>
    public static byte[] CopyBytes(byte[] data)
    {
        byte[] lResult = EncodeBytes(data, 0, data.Length);

        return lResult;
    }

    /// <summary>
    /// Encodes the data into a hex char-array representation.
    /// </summary>
    /// <returns>Hexadecimal representation byte array of data.</returns>
    /// <param name="data">Data.</param>
    /// <param name="offset">Start at this offset within data.</param>
    /// <param name="length">Only encode this number of bytes.</param>
    public static byte[] EncodeBytes(byte[] data, int offset, int length)
    {
        // Hex output uses two bytes per input byte, so the stream is sized to length*2. For
        // example, 16 bytes become 32.
        MemoryStream outStream = new MemoryStream (length * 2);

        _hexCodec.Write(data, offset, length, outStream);

        return outStream.ToArray();
    }

    /// <summary>
    /// Encodes the data into a hex char-array representation.
    /// </summary>
    /// <returns>Number of characters written to outStream.</returns>
    /// <param name="data">Data.</param>
    /// <param name="outStream">Out stream.</param>
    public static int WriteHex(byte[] data, Stream outStream)
    {
        return _hexCodec.Write(data, 0, data.Length, outStream);
    }

    /// <summary>
    /// Encodes the data into a hex char-array representation.
    /// </summary>
    /// <returns>Number of characters written to outStream.</returns>
    /// <param name="data">Data.</param>
    /// <param name="offset">Start at this offset within data.</param>
    /// <param name="length">Only encode this number of bytes.</param>
    /// <param name="outStream">Out stream.</param>
    public static int WriteHexRange(byte[] data, int offset, int length, Stream outStream)
    {
        return _hexCodec.Write(data, offset, length, outStream);
    }

    /// <summary>
    /// Decodes a Hex encoded char-array back into its raw data.
    /// </summary>
    /// <returns>
    /// The raw data that was originally encoded into the hex byte array.
    /// </returns>
    /// <param name="data">hex byte array to decode.</param>
    public static byte[] HexToBytes(byte[] data)
    {
        // The capacity is rounded up in case an odd-length input comes in. For example, 7
        // characters reserve 4 bytes.
        MemoryStream lOStream = new MemoryStream ((data.Length + 1) / 2);

        _hexCodec.Read(data, 0, data.Length, lOStream);

        return lOStream.ToArray();
    }
    /// <summary>
    /// Writes the string data through the codec.
    /// </summary>
    /// <returns>
    /// The written bytes.
    /// </returns>
    /// <param name="data">The string.</param>
    public static byte[] HexStringToBytes(string data)
    {
        // This passes the string through the codec's Write path, not Read.
        MemoryStream lOStream = new MemoryStream ((data.Length + 1) / 2);

        _hexCodec.Write(data, lOStream);

        return lOStream.ToArray();
    }

    public static int WriteHexString(string data, Stream outStream)
    {
        return _hexCodec.Write(data, outStream);
    }
}
