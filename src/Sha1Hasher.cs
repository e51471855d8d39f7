/*
 * Computes SHA-1 digests using the standard initial values, round functions and constants.
 * ProcessBlock consumes four big-endian bytes at a time into a 16-word block and compresses it
 * when the block is full. ProcessBitLength places the message length in the last two words. Push
 * calls Finish, writes the five state words as a 20-byte digest and resets the hasher so it can be
 * reused. The copy constructor clones the entire state, so a copy can continue from the middle of
 * a block.
 */
using System;

public sealed class Sha1Hasher : BlockHashAlgorithm {
    /// <summary>
    /// H0 to H4 hold the chaining state, Offset counts the words filled in the current block, and
    /// words holds the 80-word schedule.
    /// </summary>
    uint H0, H1, H2, H3, H4;
	int Offset = 0;
	uint[] words = new uint[80];

	public Sha1Hasher() {
		Reset();
	}

	public Sha1Hasher(Sha1Hasher o) : base(o) {
		H0 = o.H0;
		H1 = o.H1;
		H2 = o.H2;
		H3 = o.H3;
		H4 = o.H4;
		Array.Copy(o.words, 0, words, 0, o.words.Length);
		Offset = o.Offset;
	}

	public override string Name {
		get {
			return StringTable.igx(-474617297);
		}
	}

	public override int GetSize() {
		return 20;
	}

	internal override void ProcessBlock(byte[] inputBuffer, int inputOffset) {
		// Each call adds one word; the sixteenth word triggers compression, and FinalizeBlock sets
		// Offset back to 0.
		words[Offset] = EndianBitConverter.ReadUInt32BigEndian(inputBuffer, inputOffset);

		if (++Offset == 16) {
			FinalizeBlock();
		}
	}

	internal override void ProcessBitLength(long length) {
		// The length needs words 14 and 15. If 15 words are already filled, the block is
		// compressed first, and the length lands in a fresh zeroed block.
		if (Offset > 14) {
			FinalizeBlock();
		}

		// The cast to ulong keeps the shift logical. For example, length 0x100000008 gives word 14
		// = 1 and word 15 = 8.
		words[14] = (uint)((ulong)length >> 32);
		words[15] = (uint)length;
	}

	public override int Push(byte[] destByteArr, int offset) {
		Finish();
		// The destination needs 20 bytes from offset onward.
		EndianBitConverter.WriteUInt32BigEndian(H0, destByteArr, offset);
		EndianBitConverter.WriteUInt32BigEndian(H1, destByteArr, offset + 4);
		EndianBitConverter.WriteUInt32BigEndian(H2, destByteArr, offset + 8);
		EndianBitConverter.WriteUInt32BigEndian(H3, destByteArr, offset + 12);
		EndianBitConverter.WriteUInt32BigEndian(H4, destByteArr, offset + 16);
		Reset();
		return 20;
	}

	public override void Reset() {
		base.Reset();
		H0 = 0x67452301;
		H1 = 0xefcdab89;
		H2 = 0x98badcfe;
		H3 = 0x10325476;
		H4 = 0xc3d2e1f0;
		Offset = 0;
		Array.Clear(words, 0, words.Length);
	}

	/// <summary>
	/// F is the choice function, G is parity and is used for two of the four round groups, and H is
	/// majority.
	/// </summary>
	static uint F(uint u, uint v, uint w) {
		return ((u & v) | (~u & w));
	}

	static uint G(uint u, uint v, uint w) {
		return (u ^ v ^ w);
	}

	static uint H(uint u, uint v, uint w) {
		return ((u & v) | (u & w) | (v & w));
	}

	internal override void FinalizeBlock() {
		uint a, b, c, d, e, temp;
		int i, t;

		// fill the rest of the words array
		for (t = 16; t < 80; t++) {
			// Each schedule word is the XOR of words t-3, t-8, t-14 and t-16, rotated left by one.
			temp = words[t - 3] ^ words[t - 8] ^ words[t - 14] ^ words[t - 16];
			words[t] = (temp << 1) | (temp >> 31);
		}

		a = H0;
		b = H1;
		c = H2;
		d = H3;
		e = H4;

		t = 0;
		// Each iteration performs five rounds by rotating the roles of a to e instead of moving
		// values. Four iterations make 20 rounds, so t reaches 20, 40, 60 and finally 80.
		for (i = 0; i < 4; i++) {
			e += ((a << 5) | (a >> 27)) + F(b, c, d) + words[t++] + 0x5a827999;
			// A left rotation by 30 is applied to the variable that was just used as b.
			b = (b << 30) | (b >> 2);
			d += ((e << 5) | (e >> 27)) + F(a, b, c) + words[t++] + 0x5a827999;
			a = (a << 30) | (a >> 2);
			c += ((d << 5) | (d >> 27)) + F(e, a, b) + words[t++] + 0x5a827999;
			e = (e << 30) | (e >> 2);
			b += ((c << 5) | (c >> 27)) + F(d, e, a) + words[t++] + 0x5a827999;
			d = (d << 30) | (d >> 2);
			a += ((b << 5) | (b >> 27)) + F(c, d, e) + words[t++] + 0x5a827999;
			c = (c << 30) | (c >> 2);
		}

		for (i = 0; i < 4; i++) {
			e += ((a << 5) | (a >> 27)) + G(b, c, d) + words[t++] + 0x6ed9eba1;
			b = (b << 30) | (b >> 2);
			d += ((e << 5) | (e >> 27)) + G(a, b, c) + words[t++] + 0x6ed9eba1;
			a = (a << 30) | (a >> 2);
			c += ((d << 5) | (d >> 27)) + G(e, a, b) + words[t++] + 0x6ed9eba1;
			e = (e << 30) | (e >> 2);
			b += ((c << 5) | (c >> 27)) + G(d, e, a) + words[t++] + 0x6ed9eba1;
			d = (d << 30) | (d >> 2);
			a += ((b << 5) | (b >> 27)) + G(c, d, e) + words[t++] + 0x6ed9eba1;
			c = (c << 30) | (c >> 2);
		}

		for (i = 0; i < 4; i++) {
			e += ((a << 5) | (a >> 27)) + H(b, c, d) + words[t++] + 0x8f1bbcdc;
			b = (b << 30) | (b >> 2);
			d += ((e << 5) | (e >> 27)) + H(a, b, c) + words[t++] + 0x8f1bbcdc;
			a = (a << 30) | (a >> 2);
			c += ((d << 5) | (d >> 27)) + H(e, a, b) + words[t++] + 0x8f1bbcdc;
			e = (e << 30) | (e >> 2);
			b += ((c << 5) | (c >> 27)) + H(d, e, a) + words[t++] + 0x8f1bbcdc;
			d = (d << 30) | (d >> 2);
			a += ((b << 5) | (b >> 27)) + H(c, d, e) + words[t++] + 0x8f1bbcdc;
			c = (c << 30) | (c >> 2);
		}

		for (i = 0; i < 4; i++) {
			e += ((a << 5) | (a >> 27)) + G(b, c, d) + words[t++] + 0xca62c1d6;
			b = (b << 30) | (b >> 2);
			d += ((e << 5) | (e >> 27)) + G(a, b, c) + words[t++] + 0xca62c1d6;
			a = (a << 30) | (a >> 2);
			c += ((d << 5) | (d >> 27)) + G(e, a, b) + words[t++] + 0xca62c1d6;
			e = (e << 30) | (e >> 2);
			b += ((c << 5) | (c >> 27)) + G(d, e, a) + words[t++] + 0xca62c1d6;
			d = (d << 30) | (d >> 2);
			a += ((b << 5) | (b >> 27)) + G(c, d, e) + words[t++] + 0xca62c1d6;
			c = (c << 30) | (c >> 2);
		}

		// The additions wrap modulo 2^32, as SHA-1 expects.
		H0 += a;
		H1 += b;
		H2 += c;
		H3 += d;
		H4 += e;

		Offset = 0;
		// Only words 0 to 15 are cleared because 16 to 79 are rebuilt for every block. This keeps
		// any words not written before the length step at zero.
		Array.Clear(words, 0, 16);
	}
}
