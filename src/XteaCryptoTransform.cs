using System;

/// <summary>
/// Block cipher working on 16 byte blocks made of four 32 bit words.
/// </summary>
public sealed class XteaCryptoTransform : IBlockCipher
{
    #region Private Static Fields

    /// <summary>
    /// Word size in bits.
    /// </summary>
    private static readonly int BLOCK_SIZE = 32;
    private static readonly int BLOCK_BYTES = BLOCK_SIZE / 8;

    /// <summary>
    /// Number of rounds to perform.
    /// </summary>
    private static readonly int LOOP_CYCLES_LOG = 3;

    /// <summary>
    /// 0xB7E15163, start value of the key schedule.
    /// </summary>
    private static readonly int INITIAL_SUM = unchecked((int)0xB7E15163);

    /// <summary>
    /// 0x9E3779B9
    /// </summary>
    private static readonly int DELTA = unchecked((int)0x9E3779B9);
    #endregion Private Static Fields

    #region Private Fields

    /// <summary>
    /// Key to be used.
    /// </summary>
    private int[] key;
    #endregion Private Fields

    #region Public Interface Impl IBlockCipher

    public string AlgorithmName
    {
        get
        {
            return string.Empty;
        }
    }

    public bool IsPartialBlockOkay
    {
        get
        {
            return false;
        }
    }

    public int GetBlockSize()
    {
        // 4 words * BLOCK_BYTES (4) gives 16 bytes.
        return 4 * BLOCK_BYTES;
    }

    /// <summary>
    /// Rejects any key that is not a BinaryPayload. The encrypting flag is not read, so every call
    /// runs the same forward transform.
    /// </summary>
    public void Init(bool encrypting, BinaryBase key)
    {
        if (!(key is BinaryPayload))
            throw new System.ArgumentException(Localization.Erp_InvalidConfigKeyErrorMsg + key.GetType());

        var configKey = key as BinaryPayload;
        this.SetKey(configKey.CopyBytes());
    }

    /// <summary>
    /// Needs a key and a full 16 bytes available at both offsets. Partial blocks are rejected.
    /// </summary>
    public int ProcessBlock(byte[] inBuf, int inOffset, byte[] outBuf, int outOffset)
    {
        // sanity checks
        int blockSize = this.GetBlockSize();
        if (key == null)
        {
            throw new System.InvalidOperationException(Localization.Erp_ErrorMsg1);
        }
        if (inOffset + blockSize > inBuf.Length)
        {
            throw new ServiceException(Localization.Erp_ErrorMsg2);
        }
        if (outOffset + blockSize > outBuf.Length)
        {
            throw new ServiceException(Localization.Erp_ErrorMsg3);
        }
        return this.Encrypt(inBuf, inOffset, outBuf, outOffset);
    }

    public void Reset()
    {
        // nothing to be done.
    }
    #endregion Public Interface Impl IBlockCipher

    #region Private Helpers
    /// <summary>
    /// Sets the Encryption to use.
    /// </summary>
    /// <param name="key">Key to use.</param>
    private void SetKey(byte[] key)
    {
        // Packs the key bytes little-endian into words, rounding up. A 16-byte key gives 4 words
        // and a 5-byte key gives 2.
        int[] key_int = new int[(key.Length + BLOCK_BYTES - 1) / BLOCK_BYTES];
        for (int i = key.Length - 1; i >= 0; i--)
        {
            // Looping from the high byte down makes byte i land in bits 8*(i%4) of its word.
            key_int[i / BLOCK_BYTES] = (key_int[i / BLOCK_BYTES] << 8) + (((int)key[i]) & 0xFF);
        }
        // Schedule length is 2 + 2*3 + 2 = 10 words: two for pre-whitening, two per cycle and two
        // for post-whitening.
        this.key = new int[2 + 2 * LOOP_CYCLES_LOG + 2];
        this.key[0] = INITIAL_SUM;
        for (int i = 1; i < this.key.Length; i++)
        {
            this.key[i] = this.key[i - 1] + DELTA;
        }

        // Stir the key into the key bits.
        int size, a, b, c, d, x;
        // Three passes over the longer of the two arrays, so 30 steps for a 16-byte key. An empty
        // key gives a zero-length key_int, and the modulo then divides by zero.
        if (key_int.Length > this.key.Length)
        {
            size = 3 * key_int.Length;
        }
        else
        {
            size = 3 * this.key.Length;
        }
        a = 0;
        b = 0;
        c = 0;
        d = 0;
        for (int i = 0; i < size; i++)
        {
            this.key[c] = x = lshift(this.key[c] + a + b, 3);
            a = x;
            key_int[d] = x = lshift(key_int[d] + b + a, a + b);
            b = x;
            c = (c + 1) % this.key.Length;
            d = (d + 1) % key_int.Length;
        }
    }

    /// <summary>
    /// Encrypt the bytes in the inBuf into the outBuf given this key.
    /// </summary>
    /// <param name="inBuf">Buffer storing the bytes to encrypt.</param>
    /// <param name="inOffset">Offset index in inBuf pointing to the first byte to encrypt.</param>
    /// <param name="outBuf">Buffer to store the result of the encryption.</param>
    /// <param name="outOffset">Offset index in outBuf pointing to the first byte of the result.</param>
    /// <returns>Number of bytes processed.</returns>
    private int Encrypt(byte[] inBuf, int inOffset, byte[] outBuf, int outOffset)
    {
        int fst = AsInt(inBuf, inOffset);
        int fstHigh = AsInt(inBuf, inOffset + BLOCK_BYTES);
        int snd = AsInt(inBuf, inOffset + BLOCK_BYTES * 2);
        int sndHigh = AsInt(inBuf, inOffset + BLOCK_BYTES * 3);
        fstHigh += this.key[0];
        sndHigh += this.key[1];

        for (int i = 1; i <= LOOP_CYCLES_LOG; i++)
        {
            int tb = 0, fb = 0;

            // x*(2x+1) mixes in the upper bits. Rotating by 5 brings the top 5 bits to the bottom
            // so they can serve as the rotate amount.
            tb = fstHigh * (2 * fstHigh + 1);
            tb = lshift(tb, 5);
            fb = sndHigh * (2 * sndHigh + 1);
            fb = lshift(fb, 5);

            fst ^= tb;
            // Only the low 5 bits of the other word are used as the rotate amount, which keeps it
            // in 0..31.
            fst = lshift(fst, fb & (BLOCK_SIZE - 1));
            fst += this.key[2 * i];
            snd ^= fb;
            snd = lshift(snd, tb & (BLOCK_SIZE - 1));
            snd += this.key[2 * i + 1];

            // Rotates the four words one place left, so each cycle works on a different pair.
            int swap = fst;
            fst = fstHigh;
            fstHigh = snd;
            snd = sndHigh;
            sndHigh = swap;
        }

        // The indexes 8 and 9 are the last two schedule words, which is why the schedule has 10
        // words.
        fst += this.key[2 * LOOP_CYCLES_LOG + 2];
        snd += this.key[2 * LOOP_CYCLES_LOG + 3];

        AsBytes(fst, outBuf, outOffset);
        AsBytes(fstHigh, outBuf, outOffset + BLOCK_BYTES);
        AsBytes(snd, outBuf, outOffset + BLOCK_BYTES * 2);
        AsBytes(sndHigh, outBuf, outOffset + BLOCK_BYTES * 3);
        return 4 * BLOCK_BYTES;
    }

    /// <summary>
    /// Rotate left.
    /// </summary>
    ///<param name="a">Value to be rotated.</param>
    /// <param name="b">Amount to rotate it by.</param>
    /// <returns>Result of the rotation.</returns>
    private int lshift(int a, int b)
    {
        // Masking keeps the shift in 0..31. For b&31 == 0 the right shift is 32, which C# masks to
        // 0, and the OR still returns a.
        return (a << (b & BLOCK_SIZE - 1)) | (int)(((uint)a) >> (BLOCK_SIZE - (b & BLOCK_SIZE - 1)));
    }

    /// <summary>
    /// Rotate right.
    /// </summary>
    ///<param name="a">Value to be rotated.</param>
    /// <param name="b">Amount to rotate it by.</param>
    /// <returns>Result of the rotation.</returns>
    private int rshift(int a, int b)
    {
        return (int)(((uint)a) >> (b & BLOCK_SIZE - 1)) | (a << (BLOCK_SIZE - (b & BLOCK_SIZE - 1)));
    }


    /// <summary>
    /// Get an integer representation of BLOCK_BYTES bytes in the buffer starting
    /// at the offset index.
    /// </summary>
    /// <param name="a">Buffer from which to read the result.</param>
    /// <param name="b">Index in the buffer where the result starts.</param>
    /// <returns>result.</returns>
    private int AsInt(byte[] a, int b)
    {
        // Reads 4 bytes little-endian. Masking with 0xFF stops sign extension.
        int c = 0;
        for (int i = BLOCK_BYTES - 1; i >= 0; i--)
        {
            // we force as unsigned here.
            c = (c << 8) + (((int)a[i + b]) & 0xFF);
        }
        return c;
    }

    /// <summary>
    /// In the provided buffer, store the integer as bytes.
    /// </summary>
    /// <param name="a">Integer to store.</param>
    /// <param name="b">Buffer to store in.</param>
    /// <param name="c">Offset index in the buffer to start store.</param>
    private void AsBytes(int a, byte[] b, int c)
    {
        // Writes the low byte first, so this mirrors AsInt.
        for (int i = 0; i < BLOCK_BYTES; i++)
        {
            b[i + c] = (byte)a;
            a = (int)(((uint)a) >> 8);
        }
    }
    #endregion Private Helpers
}
