using System;

/// <summary>
/// A byte stream codec.
/// </summary>
public abstract partial class ByteStreamCodec : IByteCodec
{
    public abstract void Encode(Boolean val, BinaryBase target);

    public abstract Int32 Encode(Int32 val);

    public abstract Int32 Decode(Int32 val);

    /// <summary>
    /// Encodes a byte value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <returns>The byte sequence that represents the encoded value.</returns>
    public abstract Byte[] Encode(Byte val);

    /// <summary>
    /// Encodes a byte array value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <param name="valOffset">The array offset to read from.</param>
    /// <param name="valCount">The number of bytes to encode.</param>
    /// <returns>The byte sequence that represents the encoded value.</returns>
    public abstract Byte[] Encode(Byte[] val, Int32 valOffset, Int32 valCount);

    public abstract Byte[] Decode(Byte[] val, Int32 valOffset, Int32 valCount);

    public abstract string AlgorithmName { get; }

    public abstract int GetBlockSize();

    /// <summary>
    /// Writes out what is still buffered and returns it.
    /// </summary>
    public abstract Byte[] Finish();

    public abstract void Reset();

    protected ByteStreamCodec()
    {
    }

    /// <summary>
    /// An empty byte sequence.
    /// </summary>
    protected static readonly Byte[] EmptyBytes = new Byte[0];

    /// <summary>
    /// Encodes a byte value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <param name="buffer">The buffer to encode to.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <returns>The length of the encoded value (in bytes).</returns>
    public virtual Int32 Encode(Byte val, Byte[] buffer, Int32 offset)
    {
        // A null result writes nothing and returns 0; the buffer is left unchanged.
        Byte[] encoded = Encode(val);
        if (encoded == null)
        {
            return (0);
        }
        // Checks room before copying, so a short buffer raises ServiceException with no partial
        // write.
        if (offset + encoded.Length > buffer.Length)
        {
            throw new ServiceException(StringTable.Get(-474617362));
        }
        encoded.CopyTo(buffer, offset);
        return (encoded.Length);
    }

    /// <summary>
    /// Encodes a byte array value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <returns>The byte sequence that represents the encoded value.</returns>
    public virtual Byte[] Encode(Byte[] val)
    {
        // A null array throws here when Length is read.
        return (Encode(val, 0, val.Length));
    }

    /// <summary>
    /// Encodes a byte array value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <param name="buffer">The buffer to encode to.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <returns>The length of the encoded value (in bytes).</returns>
    public virtual Int32 Encode(Byte[] val, Byte[] buffer, Int32 offset)
    {
        return (Encode(val, 0, val.Length, buffer, offset));
    }

    /// <summary>
    /// Encodes a byte array value.
    /// </summary>
    /// <param name="val">The value to encode.</param>
    /// <param name="valOffset">The array offset to read from.</param>
    /// <param name="valCount">The number of bytes to encode.</param>
    /// <param name="buffer">The buffer to encode to.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <returns>The length of the encoded value (in bytes).</returns>
    public virtual Int32 Encode(Byte[] val, Int32 valOffset, Int32 valCount, Byte[] buffer, Int32 offset)
    {
        // Same rule as the single-byte form: null means 0 bytes written, and overflow throws
        // before any copy.
        Byte[] encoded = Encode(val, valOffset, valCount);
        if (encoded == null)
        {
            return (0);
        }
        if (offset + encoded.Length > buffer.Length)
        {
            throw new ServiceException(StringTable.Get(-474617362));
        }
        encoded.CopyTo(buffer, offset);
        return (encoded.Length);
    }

    /// <summary>
    /// Decodes a byte array value.
    /// </summary>
    /// <param name="val">The value to decode.</param>
    /// <returns>The decoded byte sequence.</returns>
    public virtual Byte[] Decode(Byte[] val)
    {
        return (Decode(val, 0, val.Length));
    }

    /// <summary>
    /// Writes the terminating sequence.
    /// </summary>
    /// <param name="buffer">The buffer to write to.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <returns>The length of the written sequence (in bytes).</returns>
    public virtual Int32 Encode(Byte[] buffer, Int32 offset)
    {
        // Unlike the other overloads there is no null check here, so the terminating sequence must
        // not be null.
        Byte[] encoded = Finish();
        if (offset + encoded.Length > buffer.Length)
        {
            throw new ServiceException(StringTable.Get(-474617362));
        }
        encoded.CopyTo(buffer, offset);
        return (encoded.Length);
    }

    public virtual Int32 Decode(Byte[] val, Byte[] buffer, Int32 offset)
    {
        return (Decode(val, 0, val.Length, buffer, offset));
    }

    /// <summary>
    /// Writes the encoded data and then the terminating sequence right after it; the return is the
    /// sum of both lengths.
    /// </summary>
    public virtual Int32 Decode(Byte[] val, Int32 valOffset, Int32 valCount, Byte[] buffer, Int32 offset)
    {
        Int32 length = Encode(val, valOffset, valCount, buffer, offset);
        // The offset passed on is offset + length, so the terminator follows the data with no gap.
        length += Encode(buffer, offset + length);
        return (length);
    }
}
