/*
 * Block cipher over 16-byte blocks, each read as four little-endian 32-bit words and mixed with a
 * 20-word key table. Init chooses the direction and expands the key through SetKey. ProcessBlock
 * then checks the buffers and runs EncryptBlock, or DecryptBlock, which undoes the same steps in
 * reverse order. Init must run before the first block; Reset leaves the key table unchanged.
 */
using System;
using UnityEngine;

public sealed class Rc5Cipher : IBlockCipher
{
	private int[] expandedKey;

	private bool forEncryption;

	public Rc5Cipher()
	{
	}

	private static readonly int WordSize = 32;

	/// <summary>
	/// 32 / 8 = 4 bytes per word, so GetBlockSize returns 4 * 4 = 16.
	/// </summary>
	private static readonly int BytesPerWord = Rc5Cipher.WordSize / 8;

	private static readonly int Rounds = 8;

	private static readonly int MagicP = -1209970333;

	private static readonly int MagicQ = -1640531527;

	private static readonly int LogWordSize = 5;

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
		return 4 * Rc5Cipher.BytesPerWord;
	}

	/// <summary>
	/// Any parameter other than a BinaryPayload throws ArgumentException; the key bytes come from
	/// CopyBytes.
	/// </summary>
	public void Init(bool forEncryption, BinaryBase parameters)
	{
		if (!(parameters is BinaryPayload))
		{
			throw new ArgumentException("invalid parameter passed to GHIJ init - " + parameters.GetType().ToString());
		}
		this.forEncryption = forEncryption;
		BinaryPayload payload = (BinaryPayload)parameters;
		this.SetKey(payload.CopyBytes());
	}

	public int ProcessBlock(byte[] src, int srcOff, byte[] dst, int dstOff)
	{
		int blockSize = this.GetBlockSize();
		if (this.expandedKey == null)
		{
			throw new InvalidOperationException("GHIJ engine not initialised");
		}
		// Both offsets must leave a whole 16-byte block: with a 32-byte input, srcOff 16 passes
		// and 17 throws.
		if (srcOff + blockSize > src.Length)
		{
			throw new ServiceException("input buffer too short");
		}
		if (dstOff + blockSize > dst.Length)
		{
			throw new ServiceException("output buffer too short");
		}
		int result;
		if (this.forEncryption)
		{
			result = this.EncryptBlock(src, srcOff, dst, dstOff);
		}
		else
		{
			result = this.DecryptBlock(src, srcOff, dst, dstOff);
		}
		return result;
	}

	public void Reset()
	{
	}

	private void SetKey(byte[] bytes)
	{
		int[] keyWords;
		int byteIndex;
		int tableIndex;
		int mixA;
		int mixB;
		int keyIndex;
		int wordIndex;
		int step;
		int value;
		// Packs the key little-endian into ceil(length / 4) words, walking from the last byte and
		// shifting left by 8: bytes 01 02 03 04 05 give 0x04030201 and 0x00000005.
		keyWords = new int[(bytes.Length + Rc5Cipher.BytesPerWord - 1) / Rc5Cipher.BytesPerWord];
		for (byteIndex = bytes.Length - 1; byteIndex >= 0; byteIndex--)
		{
			keyWords[byteIndex / Rc5Cipher.BytesPerWord] = (keyWords[byteIndex / Rc5Cipher.BytesPerWord] << 8) + ((int)bytes[byteIndex] & 255);
		}
		// 2 + 8 * 2 + 2 = 20 entries: 0 and 1 before the rounds, 2 to 17 for rounds 1 to 8, and 18
		// and 19 after them.
		this.expandedKey = new int[2 + Rc5Cipher.Rounds * 2 + 2];
		this.expandedKey[0] = Rc5Cipher.MagicP;
		for (tableIndex = 1; tableIndex < this.expandedKey.Length; tableIndex++)
		{
			this.expandedKey[tableIndex] = this.expandedKey[tableIndex - 1] + Rc5Cipher.MagicQ;
		}
		// Runs three times the longer array's length, which is 60 steps for keys up to 80 bytes,
		// so each word of both arrays is reworked at least three times.
		int iterations;
		if (keyWords.Length > this.expandedKey.Length)
		{
			iterations = 3 * keyWords.Length;
		}
		else
		{
			iterations = 3 * this.expandedKey.Length;
		}
		mixA = 0;
		mixB = 0;
		keyIndex = 0;
		wordIndex = 0;
		for (step = 0; step < iterations; step++)
		{
			// Adds both running values to a table word and rotates it by 3, then adds them to a
			// key word and rotates it by their sum; keyWords is overwritten.
			this.expandedKey[keyIndex] = (value = this.RotateLeft(this.expandedKey[keyIndex] + mixA + mixB, 3));
			mixA = value;
			keyWords[wordIndex] = (value = this.RotateLeft(keyWords[wordIndex] + mixA + mixB, mixA + mixB));
			mixB = value;
			keyIndex = (keyIndex + 1) % this.expandedKey.Length;
			wordIndex = (wordIndex + 1) % keyWords.Length;
		}
	}

	private int EncryptBlock(byte[] src, int srcOff, byte[] dst, int dstOff)
	{
		int a = this.BytesToWord(src, srcOff);
		int b = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord);
		int c = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord * 2);
		int d = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord * 3);
		b += this.expandedKey[0];
		d += this.expandedKey[1];
		for (int i = 1; i <= Rc5Cipher.Rounds; i++)
		{
			int t = 0;
			int u = 0;
			// t and u are b*(2b+1) and d*(2d+1) with wrapping int overflow, rotated left by 5;
			// their low five bits set the rotations of a and c.
			t = b * (2 * b + 1);
			t = this.RotateLeft(t, Rc5Cipher.LogWordSize);
			u = d * (2 * d + 1);
			u = this.RotateLeft(u, Rc5Cipher.LogWordSize);
			a ^= t;
			a = this.RotateLeft(a, u);
			a += this.expandedKey[2 * i];
			c ^= u;
			c = this.RotateLeft(c, t);
			c += this.expandedKey[2 * i + 1];
			int temp = a;
			a = b;
			b = c;
			c = d;
			d = temp;
		}
		a += this.expandedKey[2 * Rc5Cipher.Rounds + 2];
		c += this.expandedKey[2 * Rc5Cipher.Rounds + 3];
		this.WordToBytes(a, dst, dstOff);
		this.WordToBytes(b, dst, dstOff + Rc5Cipher.BytesPerWord);
		this.WordToBytes(c, dst, dstOff + Rc5Cipher.BytesPerWord * 2);
		this.WordToBytes(d, dst, dstOff + Rc5Cipher.BytesPerWord * 3);
		return 4 * Rc5Cipher.BytesPerWord;
	}

	private int DecryptBlock(byte[] src, int srcOff, byte[] dst, int dstOff)
	{
		int a = this.BytesToWord(src, srcOff);
		int b = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord);
		int c = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord * 2);
		int d = this.BytesToWord(src, srcOff + Rc5Cipher.BytesPerWord * 3);
		// Removes the final whitening first, then for rounds 8 down to 1 rotates the registers
		// back before recomputing t and u from the restored b and d.
		c -= this.expandedKey[2 * Rc5Cipher.Rounds + 3];
		a -= this.expandedKey[2 * Rc5Cipher.Rounds + 2];
		for (int i = Rc5Cipher.Rounds; i >= 1; i--)
		{
			int t = 0;
			int u = 0;
			int temp = d;
			d = c;
			c = b;
			b = a;
			a = temp;
			t = b * (2 * b + 1);
			t = this.RotateLeft(t, Rc5Cipher.LogWordSize);
			u = d * (2 * d + 1);
			u = this.RotateLeft(u, Rc5Cipher.LogWordSize);
			c -= this.expandedKey[2 * i + 1];
			c = this.RotateRight(c, t);
			c ^= u;
			a -= this.expandedKey[2 * i];
			a = this.RotateRight(a, u);
			a ^= t;
		}
		d -= this.expandedKey[1];
		b -= this.expandedKey[0];
		this.WordToBytes(a, dst, dstOff);
		this.WordToBytes(b, dst, dstOff + Rc5Cipher.BytesPerWord);
		this.WordToBytes(c, dst, dstOff + Rc5Cipher.BytesPerWord * 2);
		this.WordToBytes(d, dst, dstOff + Rc5Cipher.BytesPerWord * 3);
		return 4 * Rc5Cipher.BytesPerWord;
	}

	/// <summary>
	/// The count is masked to 0..31; at 0 the right shift is by 32, which C# also masks to 0, so
	/// the result is x | x = x.
	/// </summary>
	private int RotateLeft(int x, int rot)
	{
		return x << (rot & Rc5Cipher.WordSize - 1) | (int)((uint)x >> Rc5Cipher.WordSize - (rot & Rc5Cipher.WordSize - 1));
	}

	private int RotateRight(int x, int rot)
	{
		return (int)((uint)x >> (rot & Rc5Cipher.WordSize - 1)) | x << Rc5Cipher.WordSize - (rot & Rc5Cipher.WordSize - 1);
	}

	private int BytesToWord(byte[] src, int srcOff)
	{
		int word = 0;
		for (int i = Rc5Cipher.BytesPerWord - 1; i >= 0; i--)
		{
			word = (word << 8) + ((int)src[i + srcOff] & 255);
		}
		return word;
	}

	/// <summary>
	/// Writes the low byte first, the inverse of BytesToWord; the unsigned shift keeps sign bits
	/// out.
	/// </summary>
	private void WordToBytes(int x, byte[] dst, int dstOff)
	{
		for (int i = 0; i < Rc5Cipher.BytesPerWord; i++)
		{
			dst[i + dstOff] = (byte)x;
			x = (int)((uint)x >> 8);
		}
	}
}
