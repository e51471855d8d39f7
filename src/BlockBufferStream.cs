/// <summary>
/// Buffers bytes into blocks for a block cipher engine and applies padding at the end of the
/// stream, with a new PkcsPadding unless another padding is given. FinishStream sets the direction
/// and initialises the padding and then the engine. WriteByte and WriteBlocks pass blocks to the
/// engine but keep the last block in the buffer, even a full one. FinishWithPadding then processes
/// that held block, padding it when encrypting or stripping its padding when decrypting, and
/// resets.
/// </summary>
public sealed class BlockBufferStream : CipherTransform {
    private readonly IPayloadSerializer padding;

    public BlockBufferStream(IBlockCipher cipher, IPayloadSerializer padding) {
        this.engine = cipher;
        this.padding = padding;
        // The buffer holds one block, sized by the engine's no-argument
        // __n76a0fbbec83b7917784f5aad(), the same call FinishWithPadding uses as its block size.
        this.buffer = new byte[cipher.__n76a0fbbec83b7917784f5aad()];
        this.bufferPosition = 0;
    }

    public BlockBufferStream(IBlockCipher cipher) : this(cipher, new PkcsPadding()) {
    }

    public override void FinishStream(bool forEncryption, BinaryBase parameters) {
        this.forEncryption = forEncryption;
        ReseedingRandom random = null;
        // An OptionsWrapper is unwrapped: its ReseedingRandom goes to the padding and its inner
        // parameters to the engine; otherwise random stays null.
        if (parameters is OptionsWrapper) {
            OptionsWrapper wrapper = (OptionsWrapper)parameters;
            random = wrapper.GetOptionsCore();
            parameters = wrapper.GetInner();
        }
        ((ByteStreamCodec)this).Reset();
        // The padding is given the random source before the engine is initialised with the
        // direction and parameters.
        padding.Serialize(random);
        engine.__n76a0fbbec83b7917784f5aad(forEncryption, parameters);
    }

    /// <summary>
    /// Counts the buffered bytes too. With block 16, 5 buffered and length 20, the total of 25
    /// leaves 9, giving 32. At a total of 32, encryption gives 48 for the extra padding block and
    /// decryption gives 32.
    /// </summary>
    public override int GetOutputSize(int length) {
        int total = length + bufferPosition;
        int leftOver = total % buffer.Length;
        if (leftOver == 0) {
            if (forEncryption) {
                return total + buffer.Length;
            }
            return total;
        }
        return total - leftOver + buffer.Length;
    }

    /// <summary>
    /// Bytes the next write emits, since the last block is held back: with block 16, a total of 32
    /// gives 16, and a total of 25 also gives 16.
    /// </summary>
    public override int GetUnpaddedSize(int length) {
        int total = length + bufferPosition;
        int leftOver = total % buffer.Length;
        if (leftOver == 0) {
            return total - buffer.Length;
        }
        return total - leftOver;
    }

    public override int WriteByte(byte input, byte[] output, int outOffset) {
        int written = 0;
        // A full buffer is processed only when another byte arrives, so the final block waits for
        // FinishWithPadding.
        if (bufferPosition == buffer.Length) {
            written = engine.__n76a0fbbec83b7917784f5aad(buffer, 0, output, outOffset);
            bufferPosition = 0;
        }
        buffer[bufferPosition++] = input;
        return written;
    }

    public override int WriteBlocks(byte[] input, int inOffset, int length, byte[] output, int outOffset) {
        if (length < 0) {
            throw new System.ArgumentException(StringTable.igx(-474617401));
        }
        int blockSize = GetBlockSize();
        int outLength = GetUnpaddedSize(length);
        // The capacity check uses GetUnpaddedSize, which equals what this call writes.
        if (outLength > 0 && outOffset + outLength > output.Length) {
            throw new ServiceException(StringTable.igx(-474617362));
        }
        int written = 0;
        int gap = buffer.Length - bufferPosition;
        if (length > gap) {
            System.Array.Copy(input, inOffset, buffer, bufferPosition, gap);
            written += engine.__n76a0fbbec83b7917784f5aad(buffer, 0, output, outOffset);
            bufferPosition = 0;
            length -= gap;
            inOffset += gap;
            // The loop stops at one block or less, so a final full block is buffered, not
            // processed. With block 16, 10 buffered and length 40, the 6-byte gap completes one
            // block and the loop processes two more. That writes 48 and leaves 2 bytes buffered.
            while (length > buffer.Length) {
                written += engine.__n76a0fbbec83b7917784f5aad(input, inOffset, output, outOffset + written);
                length -= blockSize;
                inOffset += blockSize;
            }
        }
        System.Array.Copy(input, inOffset, buffer, bufferPosition, length);
        bufferPosition += length;
        return written;
    }

    public override int FinishWithPadding(byte[] output, int outOffset) {
        int blockSize = engine.__n76a0fbbec83b7917784f5aad();
        int written = 0;
        if (forEncryption) {
            // A full held block is processed before the padding block, so room for both is checked
            // before anything is written.
            if (bufferPosition == blockSize) {
                if (outOffset + 2 * blockSize > output.Length) {
                    ((ByteStreamCodec)this).Reset();
                    throw new ServiceException(StringTable.igx(-474617362));
                }
                written = engine.__n76a0fbbec83b7917784f5aad(buffer, 0, output, outOffset);
                bufferPosition = 0;
            }
            // The padding call gets the buffer and its fill level before the last block goes to
            // the engine.
            padding.Serialize(buffer, bufferPosition);
            written += engine.__n76a0fbbec83b7917784f5aad(buffer, 0, output, outOffset + written);
            ((ByteStreamCodec)this).Reset();
        } else {
            // Decryption needs the held block to be full; a partial block resets and throws.
            if (bufferPosition == blockSize) {
                written = engine.__n76a0fbbec83b7917784f5aad(buffer, 0, buffer, 0);
                bufferPosition = 0;
            } else {
                ((ByteStreamCodec)this).Reset();
                throw new ServiceException(StringTable.igx(-474616901));
            }
            try {
                // The value returned by the padding call on the decrypted block is subtracted from
                // the written count, and only the remaining bytes are copied out; Reset runs even
                // if this throws.
                written -= padding.Serialize(buffer);
                System.Array.Copy(buffer, 0, output, outOffset, written);
            } finally {
                ((ByteStreamCodec)this).Reset();
            }
        }
        return written;
    }

    // The base names lead to the padded versions above.
    public override void Encode(bool forEncryption, BinaryBase parameters) => FinishStream(forEncryption, parameters);
    public override int Encode(int length) => GetOutputSize(length);
    public override int Decode(int length) => GetUnpaddedSize(length);
    public override int Encode(byte input, byte[] output, int outOffset) => WriteByte(input, output, outOffset);
    public override int Encode(byte[] input, int inOffset, int length, byte[] output, int outOffset) => WriteBlocks(input, inOffset, length, output, outOffset);
    public override int Encode(byte[] output, int outOffset) => FinishWithPadding(output, outOffset);
}
