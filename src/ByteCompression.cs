using System.IO;
using System;

/// <summary>
/// Wrapper around the stream codec to simplify compressing and decompressing data.
/// </summary>
public sealed class ByteCompression
{
    /// <summary>
    ///  The InternalStreamWrapper
    /// </summary>
    private static readonly IStreamCodec InternalStreamWrapper = new DefaultGridLayout();

    /// <summary>
    /// Compresses a byte array.
    /// </summary>
    /// <param name="data">The data to compress.</param>
    /// <returns>The compressed data.</returns>
    public static byte[] Compress(byte[] data)
    {
        // The codec writes the compressed bytes into this stream, and ToArray copies everything it
        // holds.
        MemoryStream outputStream = new MemoryStream();
        try
        {
            // A null data throws NullReferenceException at data.Length before the codec runs. Only
            // IOException is wrapped.
            InternalStreamWrapper.Write(data, 0, data.Length, outputStream);
        }
        catch (IOException err)
        {
            // This message says "Decompression" even on the compress path, so do not tell the two
            // paths apart by message text.
            throw new Exception("Decompression error: " + err.Message, err);
        }

        return outputStream.ToArray();
    } // End of method: Compress


    /// <summary>
    /// Compresses a byte array into a stream
    /// </summary>
    /// <param name="data">Data to be compressed</param>
    /// <param name="outputStream">The stream to accept the compressed data</param>
    /// <returns>The codec's result.</returns>
    public static int CompressTo(byte[] data, Stream outputStream)
    {
        // Unlike Compress, this lets IOException reach the caller unwrapped.
        return InternalStreamWrapper.Write(data, 0, data.Length, outputStream);
    }

    /// <summary>
    /// Decompresses a byte array.
    /// </summary>
    /// <param name="data">The data to decompress.</param>
    /// <returns>The decompressed data.</returns>
    public static byte[] Decompress(byte[] data)
    {
        MemoryStream outputStream = new MemoryStream();
        try
        {
            // Only IOException is rewrapped. Other codec exceptions propagate as they are.
            InternalStreamWrapper.Read(data, 0, data.Length, outputStream);
        }
        catch (IOException err)
        {
            throw new Exception("Decompression error: " + err.Message, err);
        }

        return outputStream.ToArray();
    } // End of method: Decompress

    /// <summary>
    /// Decompresses a byte array into a stream
    /// </summary>
    /// <param name="data">Data to be decompressed</param>
    /// <param name="outputStream">The stream to accept the decompressed data</param>
    /// <returns>The codec's result.</returns>
    public static int DecompressTo(byte[] data, Stream outputStream)
    {
        // Unlike Decompress, this does not wrap IOException.
        return InternalStreamWrapper.Read(data, 0, data.Length, outputStream);
    }

    /// <summary>
    /// Compresses a string
    /// </summary>
    /// <param name="data">The text to compress.</param>
    /// <returns>The compressed data.</returns>
    public static byte[] CompressText(string data)
    {
        MemoryStream outputStream = new MemoryStream();
        try
        {
            // This uses the codec's string overload, so converting text to bytes is left to the
            // codec.
            InternalStreamWrapper.Write(data, outputStream);
        }
        catch (IOException err)
        {
            throw new Exception("Decompression error: " + err.Message, err);
        }

        return outputStream.ToArray();
    } // End of method: CompressText

    /// <summary>
    /// Compresses a string into a Stream
    /// </summary>
    /// <param name="data">The text to compress.</param>
    /// <param name="outputStream">The stream to receive the compressed data</param>
    /// <returns>The codec's result.</returns>
    public static int CompressTextTo(string data, Stream outputStream)
    {
        // Exceptions from the codec are not wrapped here.
        return InternalStreamWrapper.Write(data, outputStream);
    }
} // End of class: ByteCompression
