/*
 * Wraps a DeflateCore engine in a Stream, passing it reads, writes, flushes and tuning settings;
 * most members throw ObjectDisposedException after disposal. Seeking, Length and setting Position
 * are unsupported. Position reports the engine's byte counters according to its reader or writer
 * mode. The static helpers build a stream over a MemoryStream and hand it to DeflateCore's string
 * or byte routines, returning the memory contents.
 */
using System;
using System.IO;
using UnityEngine;

public sealed class CompressionStream : Stream
{
    /// <summary>
    /// Created once in the four-argument constructor and closed only through Dispose.
    /// </summary>
    internal DeflateCore Engine;
    internal Stream BaseStream;
    /// <summary>
    /// Set once by Dispose; the setters, CanRead, CanWrite, Flush, Read and Write check it, while
    /// the getters and Position do not.
    /// </summary>
    private bool _disposed;

    public CompressionStream(Stream _basestream, EncodingMode _mode)
        : this(_basestream, _mode, CompressionStrength.Default, false)
    {
    }

    public CompressionStream(Stream _basestream, EncodingMode _mode, CompressionStrength _compLevel)
        : this(_basestream, _mode, _compLevel, false)
    {
    }

    public CompressionStream(Stream _basestream, EncodingMode _mode, bool _Leaveopen)
        : this(_basestream, _mode, CompressionStrength.Default, _Leaveopen)
    {
    }

    /// <summary>
    /// Every other constructor ends up here, defaulting to CompressionStrength.Default and
    /// leave-open false; the window size is always WindowSize.DEFLATE.
    /// </summary>
    public CompressionStream(Stream _basestream, EncodingMode _mode, CompressionStrength _compLevel, bool _Leaveopen)
    {
        BaseStream = _basestream;
        Engine = new DeflateCore(_basestream, _mode, _compLevel, WindowSize.DEFLATE, _Leaveopen);
    }

    /// <summary>
    /// Returns the engine's FlushMode value as stored, with no disposed check.
    /// </summary>
    public CompressionDictionary GetCodebook()
    {
        return Engine.FlushMode;
    }

    public void SetCodebook(CompressionDictionary value)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        Engine.FlushMode = value;
    }

    public int GetBufferSize()
    {
        return Engine.BufferSize;
    }

    /// <summary>
    /// The size can only change before the engine has allocated OutputBuffer, and it must be at
    /// least 1024; e.g. 512 throws GameException2 and 1024 is accepted.
    /// </summary>
    public void SetBufferSize(int value)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        if (Engine.OutputBuffer != null)
        {
            throw new GameException2("The working buffer is already set.");
        }
        if (value < 1024)
        {
            throw new GameException2(String.Format("Don't be silly. That buffer is too small ({0} bytes) (< {1}) bytes.", value, 1024));
        }
        Engine.BufferSize = value;
    }

    public FlushOptions GetOptions()
    {
        return Engine.PresetDictionary;
    }

    public void SetOptions(FlushOptions strategy)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        Engine.PresetDictionary = strategy;
    }

    /// <summary>
    /// Both counters read the engine's Compressor totals directly and work after disposal too.
    /// </summary>
    public long GetBytesIn()
    {
        return Engine.Compressor.TotalIn;
    }

    public long GetBytesOut()
    {
        return Engine.Compressor.TotalOut;
    }

    /// <summary>
    /// Engine.Close runs only on an explicit dispose and only the first time; base.Dispose sits in
    /// finally so it still runs if Close throws.
    /// </summary>
    protected override void Dispose(bool _disposing)
    {
        try
        {
            if (!_disposed)
            {
                if (_disposing && (Engine != null))
                {
                    Engine.Close();
                }
                _disposed = true;
            }
        }
        finally
        {
            base.Dispose(_disposing);
        }
    }

    public override sealed bool CanRead 

    {
        get
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("DeflateStream");
            }
            return Engine.InnerStream.CanRead;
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
            if (_disposed)
            {
                throw new ObjectDisposedException("DeflateStream");
            }
            return Engine.InnerStream.CanWrite;
        }
    }

    public override void Flush()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        Engine.Flush();
    }

    public override sealed long Length

    {
        get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// In Writer mode this returns Compressor.TotalOut, in Reader mode Compressor.TotalIn, and 0 in
    /// any other mode.
    /// </summary>
    public override long Position
    {
        get
        {
            if (Engine.StreamState == DeflateCore.PositionMode.Writer)
            {
                return Engine.Compressor.TotalOut;
            }
            if (Engine.StreamState == DeflateCore.PositionMode.Reader)
            {
                return Engine.Compressor.TotalIn;
            }
            return 0;
        }

        set { throw new NotSupportedException(); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        return Engine.Read(buffer, offset, count);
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
        if (_disposed)
        {
            throw new ObjectDisposedException("DeflateStream");
        }
        Engine.Write(buffer, offset, count);
    }

    /// <summary>
    /// Uses BestCompression; the returned array is whatever DeflateCore.WriteString has pushed into
    /// ms by the time ToArray is read.
    /// </summary>
    public static byte[] CompressString(string s)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            Stream compressor = new CompressionStream(ms, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteString(s, compressor);
            return ms.ToArray();
        }
    }
    
    public static byte[] CompressBytes(byte[] b)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            Stream compressor = new CompressionStream(ms, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteBytes(b, compressor);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Uses default strength; both the raw array and the stream reading it are passed to
    /// DeflateCore.ReadAllText.
    /// </summary>
    public static string DecompressToString(byte[] compressed)
    {
        using (MemoryStream ms = new MemoryStream(compressed))
        {
            Stream decompressor = new CompressionStream(ms, EncodingMode.Decompress);
            return DeflateCore.ReadAllText(compressed, decompressor);
        }
    }

    public static byte[] DecompressBytes(byte[] compressed)
    {
        using (MemoryStream ms = new MemoryStream(compressed))
        {
            Stream decompressor = new CompressionStream(ms, EncodingMode.Decompress);
            return DeflateCore.ReadAllBytes(compressed, decompressor);
        }
    }
}
