/*
 * Block hash built on the 32-bit SHA-2 compression functions. ProcessBlock feeds it one big-endian
 * word at a time, and every 16 words (64 bytes) are compressed. ProcessBitLength places the
 * message length in words 14 and 15. Push runs Finish, writes seven of the eight state words as a
 * 28-byte big-endian digest and resets. The copy constructor duplicates the state, the schedule
 * and the fill position, so a partial hash can be forked.
 */
using System;

public sealed class Sha256Digest : BlockHashAlgorithm
{
    private uint _h0;
    private uint _h1;
    private uint _h2;
    private uint _h3;
    private uint _h4;
    private uint _h5;
    private uint _h6;
    private uint _h7;
    /// <summary>
    /// Words 0 to 15 hold the current block; words 16 to 63 are filled by expansion in
    /// FinalizeBlock.
    /// </summary>
    private uint[] _w = new uint[64];
    private int _wOffset;

    internal static readonly uint[] roundConstants = 
    {
        0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
        0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
        0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
        0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
        0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
        0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
        0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
        0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
    };

    public Sha256Digest()
    {
        this.Reset();
    }

    public Sha256Digest(Sha256Digest source)
        : base(source)
    {
        this._h0 = source._h0;
        this._h1 = source._h1;
        this._h2 = source._h2;
        this._h3 = source._h3;
        this._h4 = source._h4;
        this._h5 = source._h5;
        this._h6 = source._h6;
        this._h7 = source._h7;
        Array.Copy(source._w, 0, this._w, 0, source._w.Length);
        this._wOffset = source._wOffset;
    }

    public override string Name
    {
        get { return StringTable.Get(-474617291); }
    }

    public override int GetSize()
    {
        return 28;
    }

    internal override void ProcessBlock(byte[] input, int offset)
    {
        // Each call consumes the four bytes at offset as one word, and the sixteenth word triggers
        // compression.
        this._w[this._wOffset] = EndianBitConverter.ReadUInt32BigEndian(input, offset);

        if (++this._wOffset == 16)
        {
            this.FinalizeBlock();
        }
    }

    internal override void ProcessBitLength(long bitLength)
    {
        // The length needs words 14 and 15 free. If more than 14 words are already filled, the
        // block is compressed first and the length goes into a fresh zeroed block.
        if (this._wOffset > 14)
        {
            this.FinalizeBlock();
        }

        // The 64-bit length is split high word first.
        this._w[14] = (uint)((ulong)bitLength >> 32);
        this._w[15] = (uint)bitLength;
    }

    public override int Push(byte[] output, int offset)
    {
        this.Finish();

        //outbound buffer
        EndianBitConverter.WriteUInt32BigEndian(this._h0, output, offset);
        // _h7 is never written, which keeps the output at 28 bytes.
        EndianBitConverter.WriteUInt32BigEndian(this._h1, output, offset + 4);
        EndianBitConverter.WriteUInt32BigEndian(this._h2, output, offset + 8);
        EndianBitConverter.WriteUInt32BigEndian(this._h3, output, offset + 12);
        EndianBitConverter.WriteUInt32BigEndian(this._h4, output, offset + 16);
        EndianBitConverter.WriteUInt32BigEndian(this._h5, output, offset + 20);
        EndianBitConverter.WriteUInt32BigEndian(this._h6, output, offset + 24);

        // The hash resets after output, so the same instance can start a new message.
        this.Reset();

        return 28;
    }

    public override void Reset()
    {
        base.Reset();

        //Set the init values:
        this._h0 = 0xc1059ed8;
        this._h1 = 0x367cd507;
        this._h2 = 0x3070dd17;
        this._h3 = 0xf70e5939;
        this._h4 = 0xffc00b31;
        this._h5 = 0x68581511;
        this._h6 = 0x64f98fa7;
        this._h7 = 0xbefa4fa4;
        // Clearing _wOffset and all of _w starts the next message with an empty block.
        this._wOffset = 0;
        Array.Clear(this._w, 0, this._w.Length);
    }

    internal override void FinalizeBlock()
    {
        //Prepare the final 64 UInt32s
        for (int i = 16; i < 64; ++i) { this._w[i] = Theta1(this._w[i - 2]) + this._w[i - 7] + Theta0(this._w[i - 15]) + this._w[i - 16]; }

        //Save 'old' values
        var a = this._h0;
        var b = this._h1;
        var c = this._h2;
        var d = this._h3;
        var e = this._h4;
        var f = this._h5;
        var g = this._h6;
        var h = this._h7;

        // The eight variables are never shifted. Instead, each unrolled step rotates which
        // variable plays which role. Eight steps per pass over eight passes give 64 rounds, and j
        // indexes both the constants and the schedule.
        var j = 0;

        for (int i = 0; i < 8; ++i)
        {
            // In each step, the variable in the h role gains Sum1, Ch, the round constant and the
            // schedule word. That sum is added into the d role, and then Sum0 and Maj complete the
            // new h.
            h += Sum1(e) + Ch(e, f, g) + roundConstants[j] + this._w[j];
            d += h;
            h += Sum0(a) + Maj(a, b, c);
            ++j;

            g += Sum1(d) + Ch(d, e, f) + roundConstants[j] + this._w[j];
            c += g;
            g += Sum0(h) + Maj(h, a, b);
            ++j;

            f += Sum1(c) + Ch(c, d, e) + roundConstants[j] + this._w[j];
            b += f;
            f += Sum0(g) + Maj(g, h, a);
            ++j;

            e += Sum1(b) + Ch(b, c, d) + roundConstants[j] + this._w[j];
            a += e;
            e += Sum0(f) + Maj(f, g, h);
            ++j;

            d += Sum1(a) + Ch(a, b, c) + roundConstants[j] + this._w[j];
            h += d;
            d += Sum0(e) + Maj(e, f, g);
            ++j;

            c += Sum1(h) + Ch(h, a, b) + roundConstants[j] + this._w[j];
            g += c;
            c += Sum0(d) + Maj(d, e, f);
            ++j;

            b += Sum1(g) + Ch(g, h, a) + roundConstants[j] + this._w[j];
            f += b;
            b += Sum0(c) + Maj(c, d, e);
            ++j;

            a += Sum1(f) + Ch(f, g, h) + roundConstants[j] + this._w[j];
            e += a;
            a += Sum0(b) + Maj(b, c, d);
            ++j;
        }

        // The working values are added back into the state, so each block builds on the previous
        // result.
        this._h0 += a;
        this._h1 += b;
        this._h2 += c;
        this._h3 += d;
        this._h4 += e;
        this._h5 += f;
        this._h6 += g;
        this._h7 += h;

        this._wOffset = 0;
        // Only words 0 to 15 need clearing, because the rest are rewritten by the next expansion.
        Array.Clear(this._w, 0, 16);
    }

    private static uint Ch(uint x, uint y, uint z)
    {
        // For each bit, takes y where x is 1 and z where x is 0.
        return (x & y) ^ (~x & z);
    }

    private static uint Maj(uint x, uint y, uint z)
    {
        // Each output bit takes the value held by at least two of the three inputs.
        return (x & y) ^ (x & z) ^ (y & z);
    }

    private static uint Sum0(uint x)
    {
        // Sum0 and Sum1 XOR three right rotations, each built from a shift pair. The Theta
        // functions combine two rotations with a plain right shift and feed the schedule
        // expansion.
        return (x >> 2 | x << 30) ^ (x >> 13 | x << 19) ^ (x >> 22 | x << 10);
    }

    private static uint Sum1(uint x)
    {
        return (x >> 6 | x << 26) ^ (x >> 11 | x << 21) ^ (x >> 25 | x << 7);
    }

    private static uint Theta0(uint x)
    {
        return (x >> 7 | x << 25) ^ (x >> 18 | x << 14) ^ (x >> 3);
    }

    private static uint Theta1(uint x)
    {
        return (x >> 17 | x << 15) ^ (x >> 19 | x << 13) ^ (x >> 10);
    }
}
