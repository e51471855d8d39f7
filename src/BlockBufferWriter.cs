/*
 * Gathers bytes into a block-sized buffer and passes them to an IBufferTransform in whole buffers.
 * Input that does not fill the buffer stays in it until later calls complete it.
 */
using System;

public sealed class BlockBufferWriter
{
    internal byte[] Buffer;
    internal int BufferPosition;
    internal IBufferTransform Transform;

    public BlockBufferWriter(IBufferTransform transform, int size)
    {
        Transform = transform;
        // The buffer size must be a whole multiple of the transform's ProcessBlock() value,
        // otherwise construction throws.
        if (size % transform.ProcessBlock() != 0)
        {
            throw new ArgumentException(StringTable.igx(-474621841));
        }
        Buffer = new byte[size];
    }

    /// <summary>
    /// Returns 0 until this byte fills the buffer. At that point the whole buffer is processed into
    /// output at outputOffset and the position resets to 0.
    /// </summary>
    public int TransformByte(byte value, byte[] output, int outputOffset)
    {
        int written = 0;
        Buffer[BufferPosition++] = value;
        if (BufferPosition == Buffer.Length)
        {
            written = Transform.ProcessBlock(Buffer, 0, Buffer.Length, output, outputOffset);
            BufferPosition = 0;
        }
        return written;
    }

    public int TransformBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        if (count < 0)
        {
            throw new ArgumentException(StringTable.igx(-474617401));
        }
        int written = 0;
        // Example with a 16-byte buffer holding 10 bytes and a count of 30. Free space is 6, so 6
        // bytes complete the buffer and it is processed. The remaining 24 give whole = 16, which
        // is processed straight from the input, and the last 8 bytes are kept with position 8.
        int free = Buffer.Length - BufferPosition;
        if (count > free)
        {
            Array.Copy(input, inputOffset, Buffer, BufferPosition, free);
            written += Transform.ProcessBlock(Buffer, 0, Buffer.Length, output, outputOffset);
            BufferPosition = 0;
            count -= free;
            inputOffset += free;
            outputOffset += written;
            // whole can be 0, and ProcessBlock is then called with a zero count.
            int whole = count - count % Buffer.Length;
            written += Transform.ProcessBlock(input, inputOffset, whole, output, outputOffset);
            count -= whole;
            inputOffset += whole;
        }
        // The leftover is always less than one buffer and is only stored. Nothing is written for
        // it.
        if (count != 0)
        {
            Array.Copy(input, inputOffset, Buffer, BufferPosition, count);
            BufferPosition += count;
        }
        return written;
    }
}
