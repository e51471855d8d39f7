/*
 * Collects input bytes into 64-bit big-endian words and groups 16 words into a block. It then runs
 * the SHA-512 compression over each block and adds the result into the eight chaining words
 * HashWord0 to HashWord7. Push feeds bytes, ProcessWord collects words, and ProcessPendingBlock
 * compresses a full block. Finish appends the 0x80 pad, a zero fill and the 128-bit bit length,
 * then compresses the last block. Subclasses supply digest output, naming and size through the
 * abstract members, and the chaining words are internal so those subclasses can read them.
 */
using System;

public abstract class Sha512Algorithm : IByteTransfer
{
    /// <summary>
    /// Holds at most one partial 8-byte word; xBufOff counts how many of its bytes are filled.
    /// </summary>
    private byte[] xBuf;
    private int xBufOff;
    /// <summary>
    /// Input length in bytes. AdjustByteCounts moves any bits above bit 61 into byteCount2, so
    /// byteCount &lt;&lt; 3 cannot overflow.
    /// </summary>
    private long byteCount;
    private long byteCount2;
    internal ulong HashWord0;
    internal ulong HashWord1;
    internal ulong HashWord2;
    internal ulong HashWord3;
    internal ulong HashWord4;
    internal ulong HashWord5;
    internal ulong HashWord6;
    internal ulong HashWord7;
    private int wOff;
    public abstract int Push(byte[] output, int outOff);
    public abstract string GetAlgorithmName();
    public abstract int GetDigestSize();
    public string Name { get { return GetAlgorithmName(); } }
    public int GetSize() { return GetDigestSize(); }
    /// <summary>
    /// Reset is virtual and is called here, so a subclass override runs before that subclass's
    /// constructor body.
    /// </summary>
    internal Sha512Algorithm()
    {
        DigestSize = 128;
        W = new ulong[80];
        xBuf = new byte[8];
        Reset();
    }
    private int DigestSize = 128;
    private ulong[] W = new ulong[80];
    /// <summary>
    /// Copies the buffer, counters, chaining words and schedule, so the copy can go on hashing
    /// independently of the source. W is already allocated by its field initializer before this
    /// body runs.
    /// </summary>
    internal Sha512Algorithm(Sha512Algorithm t)
    {
        xBuf = new byte[t.xBuf.Length];
        Array.Copy(t.xBuf, 0, xBuf, 0, t.xBuf.Length);
        xBufOff = t.xBufOff;
        byteCount = t.byteCount;
        byteCount2 = t.byteCount2;
        HashWord0 = t.HashWord0;
        HashWord1 = t.HashWord1;
        HashWord2 = t.HashWord2;
        HashWord3 = t.HashWord3;
        HashWord4 = t.HashWord4;
        HashWord5 = t.HashWord5;
        HashWord6 = t.HashWord6;
        HashWord7 = t.HashWord7;
        Array.Copy(t.W, 0, W, 0, t.W.Length);
        wOff = t.wOff;
    }
    internal static readonly ulong[] RoundConstants = {
        4794697086780616226UL, 8158064640168781261UL, 13096744586834688815UL, 16840607885511220156UL, 4131703408338449720UL,
        6480981068601479193UL, 10538285296894168987UL, 12329834152419229976UL, 15566598209576043074UL, 1334009975649890238UL,
        2608012711638119052UL, 6128411473006802146UL, 8268148722764581231UL, 9286055187155687089UL, 11230858885718282805UL,
        13951009754708518548UL, 16472876342353939154UL, 17275323862435702243UL, 1135362057144423861UL, 2597628984639134821UL,
        3308224258029322869UL, 5365058923640841347UL, 6679025012923562964UL, 8573033837759648693UL, 10970295158949994411UL,
        12119686244451234320UL, 12683024718118986047UL, 13788192230050041572UL, 14330467153632333762UL, 15395433587784984357UL,
        489312712824947311UL, 1452737877330783856UL, 2861767655752347644UL, 3322285676063803686UL, 5560940570517711597UL,
        5996557281743188959UL, 7280758554555802590UL, 8532644243296465576UL, 9350256976987008742UL, 10552545826968843579UL,
        11727347734174303076UL, 12113106623233404929UL, 14000437183269869457UL, 14369950271660146224UL, 15101387698204529176UL,
        15463397548674623760UL, 17586052441742319658UL, 1182934255886127544UL, 1847814050463011016UL, 2177327727835720531UL,
        2830643537854262169UL, 3796741975233480872UL, 4115178125766777443UL, 5681478168544905931UL, 6601373596472566643UL,
        7507060721942968483UL, 8399075790359081724UL, 8693463985226723168UL, 9568029438360202098UL, 10144078919501101548UL,
        10430055236837252648UL, 11840083180663258601UL, 13761210420658862357UL, 14299343276471374635UL, 14566680578165727644UL,
        15097957966210449927UL, 16922976911328602910UL, 17689382322260857208UL, 500013540394364858UL, 748580250866718886UL,
        1242879168328830382UL, 1977374033974150939UL, 2944078676154940804UL, 3659926193048069267UL, 4368137639120453308UL,
        4836135668995329356UL, 5532061633213252278UL, 6448918945643986474UL, 6902733635092675308UL, 7801388544844847127UL
    };
    public void Push(byte input)
    {
        xBuf[xBufOff++] = input;
        if (xBufOff == xBuf.Length)
        {
            ProcessWord(xBuf, 0);
            xBufOff = 0;
        }
        byteCount++;
    }
    public void Push(byte[] input, int inOff, int length)
    {
        // First tops up a partial word byte by byte, so later word reads start on a word boundary.
        while (xBufOff != 0 && length > 0)
        {
            Push(input[inOff]);
            inOff++;
            length--;
        }
        // Whole words are read straight from input. Because the test is strictly greater than, a
        // final full word goes to the byte loop, which processes it when xBuf fills.
        while (length > xBuf.Length)
        {
            ProcessWord(input, inOff);
            inOff += xBuf.Length;
            length -= xBuf.Length;
            byteCount += xBuf.Length;
        }
        while (length > 0)
        {
            Push(input[inOff]);
            inOff++;
            length--;
        }
    }
    public void Finish()
    {
        AdjustByteCounts();
        // The bit length is split into two 64-bit halves: the low half is bytes times 8 and the
        // high half is byteCount2. Example: 2^61 bytes become byteCount 0 and byteCount2 1, which
        // is 2^64 bits.
        long lowBitLength = byteCount << 3;
        long hiBitLength = byteCount2;
        Push(unchecked((byte)128));
        // Zero-fills only up to the next word boundary. The words still unused before W[14] are
        // already zero because each block is cleared after use.
        while (xBufOff != 0)
        {
            Push(unchecked((byte)0));
        }
        WriteLength(lowBitLength, hiBitLength);
        ProcessPendingBlock();
    }
    public virtual void Reset()
    {
        byteCount = 0;
        byteCount2 = 0;
        xBufOff = 0;
        for (int i = 0; i < xBuf.Length; i++)
        {
            xBuf[i] = unchecked((byte)0);
        }
        wOff = 0;
        Array.Clear(W, 0, W.Length);
    }
    internal void ProcessWord(byte[] input, int inOff)
    {
        W[wOff] = EndianBitConverter.ReadUInt64BigEndian(input, inOff);
        // The sixteenth word completes a block, and that block is compressed at once.
        if (++wOff == 16)
        {
            ProcessPendingBlock();
        }
    }
    private void AdjustByteCounts()
    {
        if (byteCount > 2305843009213693951L)
        {
            byteCount2 += (long)((ulong)byteCount >> 61);
            // Example: byteCount 2^61 + 5 moves 1 into byteCount2 and leaves 5.
            byteCount &= 2305843009213693951L;
        }
    }
    internal void WriteLength(long lowW, long hiW)
    {
        // The length must go in W[14] and W[15]. With 15 words already used there is no room, so
        // that block is compressed and cleared first, and the length lands in a fresh zeroed
        // block.
        if (wOff > 14)
        {
            ProcessPendingBlock();
        }
        W[14] = (ulong)hiW;
        W[15] = (ulong)lowW;
    }
    internal void ProcessPendingBlock()
    {
        AdjustByteCounts();
        // Expands the 16 input words into the 80-word message schedule.
        for (int t = 16; t <= 79; t++)
        {
            W[t] = Sigma1(W[t - 2]) + W[t - 7] + Sigma0(W[t - 15]) + W[t - 16];
        }
        ulong a = HashWord0;
        ulong b = HashWord1;
        ulong c = HashWord2;
        ulong d = HashWord3;
        ulong e = HashWord4;
        ulong f = HashWord5;
        ulong g = HashWord6;
        ulong h = HashWord7;
        int t_ = 0;
        // Ten passes of eight rounds make 80 rounds. Instead of shifting a to h each round, the
        // variables swap roles within the unrolled pass, and t_ advances once per round through
        // the constants and the schedule.
        for (int i = 0; i < 10; i++)
        {
            h += Sum1(e) + Ch(e, f, g) + RoundConstants[t_] + W[t_++];
            d += h;
            h += Sum0(a) + Maj(a, b, c);
            g += Sum1(d) + Ch(d, e, f) + RoundConstants[t_] + W[t_++];
            c += g;
            g += Sum0(h) + Maj(h, a, b);
            f += Sum1(c) + Ch(c, d, e) + RoundConstants[t_] + W[t_++];
            b += f;
            f += Sum0(g) + Maj(g, h, a);
            e += Sum1(b) + Ch(b, c, d) + RoundConstants[t_] + W[t_++];
            a += e;
            e += Sum0(f) + Maj(f, g, h);
            d += Sum1(a) + Ch(a, b, c) + RoundConstants[t_] + W[t_++];
            h += d;
            d += Sum0(e) + Maj(e, f, g);
            c += Sum1(h) + Ch(h, a, b) + RoundConstants[t_] + W[t_++];
            g += c;
            c += Sum0(d) + Maj(d, e, f);
            b += Sum1(g) + Ch(g, h, a) + RoundConstants[t_] + W[t_++];
            f += b;
            b += Sum0(c) + Maj(c, d, e);
            a += Sum1(f) + Ch(f, g, h) + RoundConstants[t_] + W[t_++];
            e += a;
            a += Sum0(b) + Maj(b, c, d);
        }
        // Feed-forward: the round result is added into the chaining words, wrapping modulo 2^64 in
        // the default unchecked context.
        HashWord0 += a;
        HashWord1 += b;
        HashWord2 += c;
        HashWord3 += d;
        HashWord4 += e;
        HashWord5 += f;
        HashWord6 += g;
        HashWord7 += h;
        wOff = 0;
        // Only the 16 input words need clearing, because the next expansion overwrites W[16] to
        // W[79].
        Array.Clear(W, 0, 16);
    }
    private static ulong Ch(ulong x, ulong y, ulong z)
    {
        return (x & y) ^ (~x & z);
    }
    private static ulong Maj(ulong x, ulong y, ulong z)
    {
        return (x & y) ^ (x & z) ^ (y & z);
    }
    private static ulong Sum0(ulong x)
    {
        return ((x << 36) | (x >> 28)) ^ ((x << 30) | (x >> 34)) ^ ((x << 25) | (x >> 39));
    }
    private static ulong Sum1(ulong x)
    {
        return ((x << 50) | (x >> 14)) ^ ((x << 46) | (x >> 18)) ^ ((x << 23) | (x >> 41));
    }
    private static ulong Sigma0(ulong x)
    {
        return ((x << 63) | (x >> 1)) ^ ((x << 56) | (x >> 8)) ^ (x >> 7);
    }
    private static ulong Sigma1(ulong x)
    {
        return ((x << 45) | (x >> 19)) ^ ((x << 3) | (x >> 61)) ^ (x >> 6);
    }
    /// <summary>
    /// Returns DigestSize, which both constructors leave at 128.
    /// </summary>
    public int Peek()
    {
        return DigestSize;
    }
}
