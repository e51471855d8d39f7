/*
 * Base for block hashes. Bytes are gathered in _buffer, and each full buffer goes to the
 * subclass's ProcessBlock. Finish pads the data and hands the length to ProcessBitLength before
 * FinalizeBlock. Subclasses supply the block work, the output and the name.
 */
using System;
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
public abstract class BlockHashAlgorithm : IByteTransfer
{
    #region Buffer Variables
    private byte[] _buffer;
    private Int32 _bufferOffset;
    /// <summary>
    /// Counts bytes pushed, not bits; Finish converts the count.
    /// </summary>
    private Int64 _bufferBitSize;
    #endregion
    internal abstract void ProcessBlock(byte[] input, int offset);
    internal abstract void ProcessBitLength(long bitLength);
    internal abstract void FinalizeBlock();
    public abstract int Push(byte[] output, int offset);
    public abstract string Name { get; }
    public abstract int GetSize();
    internal BlockHashAlgorithm() { this._buffer = new byte[4]; }
    /// <summary>
    /// Copies the partial block, offset and count so the copy can continue hashing the same input.
    /// </summary>
    internal BlockHashAlgorithm(BlockHashAlgorithm original)
    {
        this._buffer = new Byte[original._buffer.Length];
        Array.Copy(original._buffer, 0, this._buffer, 0, original._buffer.Length);
        this._bufferOffset = original._bufferOffset;
        this._bufferBitSize = original._bufferBitSize;
    }
    /// <summary>
    /// Add the specified byte to be hashed.
    /// </summary>
    public void Push(byte binary)
    {
        this._buffer[this._bufferOffset++] = binary;
        if (this._bufferOffset == this._buffer.Length) { this.ProcessBlock(this._buffer, 0); this._bufferOffset = 0; }
        this._bufferBitSize++;
    }
    public void Push(Byte[] array, Int32 offset, Int32 count)
    {
        // The partial buffer is filled first. Whole blocks are then read straight from array, and
        // the last block and any remainder go through the buffer, which processes a block when it
        // fills.
        while (this._bufferOffset != 0 && count > 0) { this.Push(array[offset]); offset++; count--; }
        while (count > this._buffer.Length)
        {
            this.ProcessBlock(array, offset);
            offset += this._buffer.Length;
            count -= this._buffer.Length;
            this._bufferBitSize += this._buffer.Length;
        }
        while (count > 0) { this.Push(array[offset]); offset++; count--; }
    }
    /// <summary>
    /// Finalizes the hashing.
    /// </summary>
    public void Finish()
    {
        // 8/2-1 is 3, so this is the byte count times 8; e.g. 5 bytes give 40. It is taken before
        // the padding bytes are counted.
        Int64 len = this._bufferBitSize << (8 / 2 - 1);
        this.Push((Byte)128);
        // With a 4-byte buffer and 5 bytes pushed, 0x80 fills offset 1, and zeros at offsets 2 and
        // 3 complete and process the block.
        while (this._bufferOffset != 0) { this.Push((Byte)0); }
        this.ProcessBitLength(len);
        this.FinalizeBlock();
    }
    public virtual void Reset()
    {
        this._bufferBitSize = 0;
        this._bufferOffset = 0;
        Array.Clear(this._buffer, 0, this._buffer.Length);
    }
    public Int32 Peek() { return 64; }
}
