/*
 * Wraps a block cipher engine so that input of any length can be processed as a stream. Incoming
 * bytes are collected in a buffer one block long, and each full block goes to the engine. Whatever
 * is left over waits in the buffer until a final call writes it out and resets the state. Callers
 * must first call Encode(bool, BinaryBase) to set the direction and initialise the engine. They
 * then feed data through the byte or array Encode overloads, and end with Finish or Encode(byte[],
 * int). Decode(byte[], int, int) does the feeding and the final flush in one call.
 */
using System;

public class CipherTransform : ByteStreamCodec
{
    /// <summary>
    /// Holds the bytes of the current unfinished block; the public constructor sizes it to the
    /// engine's block size, which the array loop relies on.
    /// </summary>
    internal byte[] buffer;
    /// <summary>
    /// Count of bytes waiting in buffer. It stays between 0 and buffer.Length - 1 between calls,
    /// because a full buffer is always processed and reset at once.
    /// </summary>
    internal int bufferPosition;
    internal bool forEncryption;
    internal IBlockCipher engine;

    /// <summary>
    /// Leaves engine and buffer unset, so a subclass that uses this constructor must assign both
    /// before any other member is called.
    /// </summary>
    protected CipherTransform()
    {
    }

    public CipherTransform(IBlockCipher cipher)
    {
        if (cipher == null)
        {
            throw new ArgumentNullException(StringTable.igx(-474617581));
        }
        this.engine = cipher;
        this.buffer = new byte[cipher.GetBlockSize()];
        this.bufferPosition = 0;
    }

    public override string AlgorithmName
    {
        get
        {
            return this.engine.AlgorithmName;
        }
    }

    /// <summary>
    /// Must run before any data call. Wrapped parameters are unwrapped to their inner value, and
    /// Reset drops any bytes buffered under a previous setting before the engine is re-initialised.
    /// </summary>
    public override void Encode(bool forEncryption, BinaryBase parameters)
    {
        this.forEncryption = forEncryption;
        if (parameters is OptionsWrapper)
        {
            parameters = ((OptionsWrapper)parameters).GetInner();
        }
        this.Reset();
        this.engine.Init(forEncryption, parameters);
    }

    public override int GetBlockSize()
    {
        return this.engine.GetBlockSize();
    }

    /// <summary>
    /// Returns how many whole-block bytes can be written now, not counting the final partial block.
    /// Example with 8-byte blocks, 3 bytes buffered and length 10: total 13, leftover 5, result 8.
    /// </summary>
    public override int Decode(int length)
    {
        int total = length + this.bufferPosition;
        int leftOver = total % this.buffer.Length;
        return total - leftOver;
    }

    /// <summary>
    /// Upper bound for a final call: new bytes plus buffered ones, with nothing rounded, since the
    /// flush may emit a partial block.
    /// </summary>
    public override int Encode(int length)
    {
        return length + this.bufferPosition;
    }

    /// <summary>
    /// Returns 0 while the block is still filling, and otherwise the engine's output count for the
    /// completed block. The space check happens only when a block is about to be written.
    /// </summary>
    public override int Encode(byte input, byte[] output, int outOff)
    {
        this.buffer[this.bufferPosition++] = input;
        if (this.bufferPosition == this.buffer.Length)
        {
            if (outOff + this.buffer.Length > output.Length)
            {
                throw new ServiceException(StringTable.igx(-474617362));
            }
            // Position is cleared before ProcessBlock, so the next byte starts a fresh block.
            this.bufferPosition = 0;
            return this.engine.ProcessBlock(this.buffer, 0, output, outOff);
        }
        return 0;
    }

    public override byte[] Encode(byte input)
    {
        int outLength = this.Decode(1);
        // Output stays null when the byte does not complete a block; in that case Encode writes
        // nothing and null is returned.
        byte[] output = outLength > 0 ? new byte[outLength] : null;
        int count = this.Encode(input, output, 0);
        if (outLength > 0 && count < outLength)
        {
            byte[] trimmed = new byte[count];
            Array.Copy(output, 0, trimmed, 0, count);
            output = trimmed;
        }
        return output;
    }

    /// <summary>
    /// A length below 1 returns null, and negative lengths are not rejected here. Otherwise the
    /// result is trimmed to the bytes the engine actually wrote.
    /// </summary>
    public override byte[] Encode(byte[] input, int inOff, int length)
    {
        if (input == null)
        {
            throw new ArgumentNullException(StringTable.igx(-474617400));
        }
        if (length < 1)
        {
            return null;
        }
        int outLength = this.Decode(length);
        byte[] output = outLength > 0 ? new byte[outLength] : null;
        int count = this.Encode(input, inOff, length, output, 0);
        if (outLength > 0 && count < outLength)
        {
            byte[] trimmed = new byte[count];
            Array.Copy(output, 0, trimmed, 0, count);
            output = trimmed;
        }
        return output;
    }

    /// <summary>
    /// Example with 8-byte blocks, 3 bytes buffered and length 20. The first 5 bytes complete the
    /// buffer, which is processed. One more block is processed straight from input, leaving 7.
    /// Those 7 bytes are buffered, the result is 16 and the position becomes 7.
    /// </summary>
    public override int Encode(byte[] input, int inOff, int length, byte[] output, int outOff)
    {
        if (length < 1)
        {
            if (length < 0)
            {
                throw new ArgumentException(StringTable.igx(-474617401));
            }
            return 0;
        }
        int blockSize = this.GetBlockSize();
        int outLength = this.Decode(length);
        // Output space is checked once, up front, against the whole-block size that Decode
        // predicts.
        if (outLength > 0 && outOff + outLength > output.Length)
        {
            throw new ServiceException(StringTable.igx(-474617362));
        }
        int resultLength = 0;
        // Room left in the current block; the input first tops this up before any block is taken
        // directly from input.
        int gapLength = this.buffer.Length - this.bufferPosition;
        if (length > gapLength)
        {
            Array.Copy(input, inOff, this.buffer, this.bufferPosition, gapLength);
            resultLength += this.engine.ProcessBlock(this.buffer, 0, output, outOff);
            this.bufferPosition = 0;
            length -= gapLength;
            inOff += gapLength;
            // The strict comparison keeps a final exact block out of this loop; it goes through
            // the buffer and is processed below instead.
            while (length > this.buffer.Length)
            {
                resultLength += this.engine.ProcessBlock(input, inOff, output, outOff + resultLength);
                length -= blockSize;
                inOff += blockSize;
            }
        }
        Array.Copy(input, inOff, this.buffer, this.bufferPosition, length);
        this.bufferPosition += length;
        // Processes the buffer as soon as it fills, which keeps the invariant that bufferPosition
        // is below the block length between calls.
        if (this.bufferPosition == this.buffer.Length)
        {
            resultLength += this.engine.ProcessBlock(this.buffer, 0, output, outOff + resultLength);
            this.bufferPosition = 0;
        }
        return resultLength;
    }

    /// <summary>
    /// When nothing is buffered, the result is the empty array and the state is reset; otherwise
    /// the flush writes the tail and resets it.
    /// </summary>
    public override byte[] Finish()
    {
        byte[] output = ByteStreamCodec.EmptyBytes;
        int length = this.Encode(0);
        if (length > 0)
        {
            output = new byte[length];
            int count = this.Encode(output, 0);
            if (count < output.Length)
            {
                byte[] trimmed = new byte[count];
                Array.Copy(output, 0, trimmed, 0, count);
                output = trimmed;
            }
        }
        else
        {
            this.Reset();
        }
        return output;
    }

    /// <summary>
    /// One-shot path: processes the input and then flushes the tail into the same array. Both
    /// together can be at most length + bufferPosition bytes.
    /// </summary>
    public override byte[] Decode(byte[] input, int inOff, int length)
    {
        if (input == null)
        {
            throw new ArgumentNullException(StringTable.igx(-474617411));
        }
        int outLength = this.Encode(length);
        byte[] output = ByteStreamCodec.EmptyBytes;
        if (outLength > 0)
        {
            output = new byte[outLength];
            // count marks where the flushed tail starts, so it follows the full blocks with no
            // gap.
            int count = length > 0 ? this.Encode(input, inOff, length, output, 0) : 0;
            count += this.Encode(output, count);
            if (count < output.Length)
            {
                byte[] trimmed = new byte[count];
                Array.Copy(output, 0, trimmed, 0, count);
                output = trimmed;
            }
        }
        else
        {
            this.Reset();
        }
        return output;
    }

    /// <summary>
    /// Writes out a trailing partial block and returns its length, or 0 when nothing is buffered.
    /// The finally block resets the state on every exit, including a throw.
    /// </summary>
    public override int Encode(byte[] output, int outOff)
    {
        try
        {
            if (this.bufferPosition != 0)
            {
                // A leftover partial block is accepted only when the engine reports that it can
                // handle one.
                if (!this.engine.IsPartialBlockOkay)
                {
                    throw new ServiceException(StringTable.igx(-474617464));
                }
                if (outOff + this.bufferPosition > output.Length)
                {
                    throw new ServiceException(StringTable.igx(-474617234));
                }
                // The engine runs over the whole buffer in place, but only the first
                // bufferPosition bytes are copied to output.
                this.engine.ProcessBlock(this.buffer, 0, this.buffer, 0);
                Array.Copy(this.buffer, 0, output, outOff, this.bufferPosition);
            }
            return this.bufferPosition;
        }
        finally
        {
            this.Reset();
        }
    }

    /// <summary>
    /// Zeroes the buffer and resets the engine, so nothing from an earlier message carries into the
    /// next one.
    /// </summary>
    public override void Reset()
    {
        Array.Clear(this.buffer, 0, this.buffer.Length);
        this.bufferPosition = 0;
        this.engine.Reset();
    }

    // The names that BlockBufferStream overrides and its callers use for the members above.
    public virtual void FinishStream(bool forEncryption, BinaryBase parameters) => Encode(forEncryption, parameters);
    public virtual int GetOutputSize(int length) => Encode(length);
    public virtual int GetUnpaddedSize(int length) => Decode(length);
    public virtual int WriteByte(byte input, byte[] output, int outOffset) => Encode(input, output, outOffset);
    public virtual int WriteBlocks(byte[] input, int inOffset, int length, byte[] output, int outOffset) => Encode(input, inOffset, length, output, outOffset);
    public virtual int FinishWithPadding(byte[] output, int outOffset) => Encode(output, outOffset);
}
