/*
 * Wraps another stream as a one-direction compressing or decompressing Stream and hands all data
 * work to a DeflateCore built with the zlib window size. This class adds disposed checks and
 * access to core's settings on top of that core. The constructors chain into the four-argument
 * one, which defaults to CompressionStrength.Default and leaveOpen false. Read and Write pass
 * straight through to core. Position reports one of the compressor's byte counters, chosen by the
 * direction core is in. Static helpers wrap a MemoryStream so a whole string or byte array can be
 * compressed or expanded in one call.
 */
using System;
using System.IO;

public sealed class CompressionStream2 : Stream
{
    /// <summary>
    /// Holds all stream state. Every member except the disposed flag reads or writes through it.
    /// </summary>
    internal DeflateCore core;
    /// <summary>
    /// Set once by Dispose. Most members then throw ObjectDisposedException, but GetLevel,
    /// GetBufferSize, GetTotalIn, GetTotalOut and Position still read core.
    /// </summary>
    private bool disposed;

    public CompressionStream2(Stream stream, EncodingMode mode) : this(stream, mode, CompressionStrength.Default, false)
    {
    }

    public CompressionStream2(Stream stream, EncodingMode mode, CompressionStrength strength) : this(stream, mode, strength, false)
    {
    }

    public CompressionStream2(Stream stream, EncodingMode mode, bool leaveOpen) : this(stream, mode, CompressionStrength.Default, leaveOpen)
    {
    }

    public CompressionStream2(Stream stream, EncodingMode mode, CompressionStrength strength, bool leaveOpen)
    {
        // leaveOpen goes to core together with the zlib window size. What happens to the wrapped
        // stream on close is up to core.Close.
        core = new DeflateCore(stream, mode, strength, WindowSize.Zlib, leaveOpen);
    }

    public CompressionDictionary GetLevel()
    {
        return core.FlushMode;
    }

    public void SetLevel(CompressionDictionary value)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(StringTable.GetString(-474618025));
        }
        core.FlushMode = value;
    }

    public int GetBufferSize()
    {
        return core.BufferSize;
    }

    public void SetBufferSize(int value)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(StringTable.GetString(-474618025));
        }
        // The buffer size can only change before core has allocated its output buffer. Once
        // OutputBuffer is non-null, the call throws instead.
        if (core.OutputBuffer != null)
        {
            throw new GameException2(StringTable.GetString(-474612007));
        }
        // The minimum is 1024 bytes. For example, 512 is rejected with a message formatted from
        // 512 and 1024, while 1024 is stored.
        if (value < 1024)
        {
            throw new GameException2(string.Format(StringTable.GetString(-474612042), value, 1024));
        }
        core.BufferSize = value;
    }

    public long GetTotalIn()
    {
        return core.Compressor.TotalIn;
    }

    public long GetTotalOut()
    {
        return core.Compressor.TotalOut;
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            // This guard makes repeated Dispose calls close core only once. base.Dispose still
            // runs on every call because it sits in the finally block.
            if (!disposed)
            {
                // core.Close runs only for explicit disposal (disposing true) and not on the
                // finalizer path.
                if (disposing && core != null)
                {
                    core.Close();
                }
                disposed = true;
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    public override bool CanRead
    {
        get
        {
            if (disposed)
            {
                throw new ObjectDisposedException(StringTable.GetString(-474618025));
            }
            // CanRead and CanWrite report the wrapped stream's abilities, not the mode chosen at
            // construction.
            return core.InnerStream.CanRead;
        }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get
        {
            if (disposed)
            {
                throw new ObjectDisposedException(StringTable.GetString(-474618025));
            }
            return core.InnerStream.CanWrite;
        }
    }

    public override void Flush()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(StringTable.GetString(-474618025));
        }
        core.Flush();
    }

    public override long Length
    {
        get { throw new NotSupportedException(); }
    }

    public override long Position
    {
        get
        {
            // In writer state, Position is the count of bytes the compressor has emitted. In
            // reader state it is the count consumed. Any other state gives 0, and setting Position
            // always throws.
            if (core.StreamState == DeflateCore.PositionMode.Writer)
            {
                return core.Compressor.TotalOut;
            }
            if (core.StreamState == DeflateCore.PositionMode.Reader)
            {
                return core.Compressor.TotalIn;
            }
            return 0L;
        }
        set { throw new NotSupportedException(); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(StringTable.GetString(-474618025));
        }
        return core.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(StringTable.GetString(-474618025));
        }
        core.Write(buffer, offset, count);
    }

    public static byte[] CompressString(string text)
    {
        using (MemoryStream output = new MemoryStream())
        {
            // Uses BestCompression rather than the default strength. The returned array is
            // whatever WriteString has put into the MemoryStream by the time it returns.
            Stream compressor = new CompressionStream2(output, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteString(text, compressor);
            return output.ToArray();
        }
    }

    public static byte[] CompressBytes(byte[] data)
    {
        using (MemoryStream output = new MemoryStream())
        {
            Stream compressor = new CompressionStream2(output, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteBytes(data, compressor);
            return output.ToArray();
        }
    }

    public static string DecompressToString(byte[] data)
    {
        using (MemoryStream input = new MemoryStream(data))
        {
            Stream decompressor = new CompressionStream2(input, EncodingMode.Decompress);
            // The same bytes go both to the MemoryStream under the decompressor and to ReadAllText
            // as its first argument.
            return DeflateCore.ReadAllText(data, decompressor);
        }
    }

    public static byte[] DecompressBytes(byte[] data)
    {
        using (MemoryStream input = new MemoryStream(data))
        {
            Stream decompressor = new CompressionStream2(input, EncodingMode.Decompress);
            return DeflateCore.ReadAllBytes(data, decompressor);
        }
    }
}
