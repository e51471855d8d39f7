/*
 * An 8-byte block cipher with a 16-byte key that runs 16 rounds over two big-endian 32-bit halves,
 * each half updated from the other. Init stores the direction and expands the key into two
 * per-round tables, and ProcessBlock then checks state and buffer room before encrypting or
 * decrypting one block. Decryption applies the same round functions in reverse order with
 * subtraction.
 */
using System;
using Mineria.HumanInput;

public sealed class XteaCipher : IBlockCipher
{
	private bool initialised;

	private bool encrypting;

	private uint[] key = new uint[4];

	private uint[] sum0 = new uint[32];

	private uint[] sum1 = new uint[32];

	public XteaCipher()
	{
		initialised = false;
	}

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
		return 8;
	}

	public void Init(bool forEncryption, BinaryBase parameters)
	{
		if (!(parameters is BinaryPayload))
		{
			throw new ArgumentException(StringTable.igx(-474617203) + parameters.GetType().FullName);
		}
		// Init must be called before ProcessBlock; the key is taken from the first 16 bytes of the
		// payload.
		encrypting = forEncryption;
		initialised = true;
		BinaryPayload payload = (BinaryPayload)parameters;
		SetKey(payload.CopyBytes());
	}

	public int ProcessBlock(byte[] input, int inOff, byte[] output, int outOff)
	{
		if (!initialised)
		{
			throw new InvalidOperationException(AlgorithmName + StringTable.igx(-474617081));
		}
		// Each call needs 8 bytes from inOff and room for 8 bytes at outOff; the return value is
		// always 8.
		if (inOff + 8 > input.Length)
		{
			throw new ServiceException(StringTable.igx(-474617020));
		}
		if (outOff + 8 > output.Length)
		{
			throw new ServiceException(StringTable.igx(-474617362));
		}
		int num = encrypting ? EncryptBlock(input, inOff, output, outOff) : DecryptBlock(input, inOff, output, outOff);
		return num;
	}

	public void Reset()
	{
	}

	private void SetKey(byte[] keyBytes)
	{
		for (int i = 0; i < 4; i++)
		{
			key[i] = EndianBitConverter.ReadUInt32BigEndian(keyBytes, i * 4);
		}
		uint sum = 0u;
		// Both tables mix the running sum with a key word chosen by its bits, and uint arithmetic
		// wraps. In round 0, sum0[0] is key[0] and the sum becomes 2654435769, whose bits 11 and
		// 12 are both set, so sum1[0] is 2654435769 + key[3].
		for (int i = 0; i < 16; i++)
		{
			sum0[i] = sum + key[sum & 3];
			sum += 2654435769u;
			sum1[i] = sum + key[(sum >> 11) & 3];
		}
	}

	private int EncryptBlock(byte[] input, int inOff, byte[] output, int outOff)
	{
		uint num = EndianBitConverter.ReadUInt32BigEndian(input, inOff);
		uint num2 = EndianBitConverter.ReadUInt32BigEndian(input, inOff + 4);
		for (int i = 0; i < 16; i++)
		{
			// + binds tighter than ^, and the shifts tighter than both, so each step adds ((v << 4
			// ^ v >> 5) + v) ^ table[i] to the other half.
			num += (num2 << 4 ^ (num2 >> 5)) + num2 ^ sum0[i];
			num2 += (num << 4 ^ (num >> 5)) + num ^ sum1[i];
		}
		EndianBitConverter.WriteUInt32BigEndian(num, output, outOff);
		EndianBitConverter.WriteUInt32BigEndian(num2, output, outOff + 4);
		return 8;
	}

	private int DecryptBlock(byte[] input, int inOff, byte[] output, int outOff)
	{
		uint num = EndianBitConverter.ReadUInt32BigEndian(input, inOff);
		uint num2 = EndianBitConverter.ReadUInt32BigEndian(input, inOff + 4);
		// Runs the rounds from 15 down to 0 and undoes the second half's update before the first,
		// reversing EncryptBlock; wrapping subtraction restores the values exactly.
		for (int num3 = 15; num3 >= 0; num3--)
		{
			num2 -= (num << 4 ^ (num >> 5)) + num ^ sum1[num3];
			num -= (num2 << 4 ^ (num2 >> 5)) + num2 ^ sum0[num3];
		}
		EndianBitConverter.WriteUInt32BigEndian(num, output, outOff);
		EndianBitConverter.WriteUInt32BigEndian(num2, output, outOff + 4);
		return 8;
	}
}
