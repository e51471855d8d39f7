/*
 * An IStreamWriter wrapper in which the plain byte-array and long writes go straight to the inner
 * writer and empty the internal buffer. WriteBlock and the ranged Write work the other way round:
 * they overwrite the caller's array with internal buffer bytes, taken from the end backwards. Each
 * time the buffer runs out, the whole buffer is first passed to the inner writer. All four writes
 * lock on this object.
 */
using System;

public sealed class ReverseBufferStream : IStreamWriter
{
    private readonly IStreamWriter inner;
    private byte[] buffer;
    private int remaining;

    public ReverseBufferStream(IStreamWriter stream, int bufferSize)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        // At least two bytes are required. The buffer is allocated zero-filled.
        if (bufferSize < 2)
        {
            throw new ArgumentException("Buffer size must be at least 2.", "bufferSize");
        }
        inner = stream;
        buffer = new byte[bufferSize];
    }

    public void Write(byte[] data)
    {
        lock (this)
        {
            // Zeroing remaining makes the next ranged write pass the full buffer to inner and
            // restart from its last byte.
            remaining = 0;
            inner.Write(data);
        }
    }

    public void Write(long value)
    {
        lock (this)
        {
            remaining = 0;
            inner.Write(value);
        }
    }

    public void WriteBlock(byte[] data)
    {
        FillReversed(data, 0, data.Length);
    }

    public void Write(byte[] data, int offset, int count)
    {
        FillReversed(data, offset, count);
    }

    private void FillReversed(byte[] data, int offset, int count)
    {
        lock (this)
        {
            int done = 0;
            while (done < count)
            {
                if (remaining < 1)
                {
                    inner.Write(buffer, 0, buffer.Length);
                    remaining = buffer.Length;
                }
                // Example with bufferSize 4 and count 6: remaining starts at 0, so the buffer goes
                // to inner. data[0..3] take buffer[3..0], the buffer goes to inner again, and
                // data[4], data[5] take buffer[3], buffer[2]. Two bytes remain for the next call.
                data[offset + done++] = buffer[--remaining];
            }
        }
    }
}
