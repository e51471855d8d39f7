/*
 * Computes a table-driven CRC-32 over streams, buffers and single bytes. The constructor builds a
 * 256-entry table from the polynomial, which defaults to the reflected CRC-32 polynomial
 * 0xEDB88320. The register starts with all bits set, each append step folds bytes into it, and the
 * hash value is the inverted register. With reverseBits set, the table is stored bit-reversed and
 * bytes enter at the high end of the register. AppendCrc combines in the CRC of a following block
 * of a given length using GF(2) matrix squaring, and Reset returns the register to its starting
 * value.
 */
using System;

[System.Runtime.InteropServices.Guid("ebc25cf6-9120-4283-b972-0e5520d0000C")]
[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
public sealed class Crc32Calculator
{
	private uint polynomial;
	private long bytesProcessed;
	private bool reverseBits;
	private uint[] table;
	public Crc32Calculator() : this(false)
	{}
	public Crc32Calculator(bool reverseBits) : this(unchecked((int)0xEDB88320), reverseBits)
	{}
	/// <summary>
	/// Starting register value, all 32 bits set; GetHashValue and ComputeHashAndCopy return its
	/// complement.
	/// </summary>
	private uint register = 4294967295;
	public Crc32Calculator(int polynomial, bool reverseBits)
	{
		this.reverseBits = reverseBits;
		this.polynomial = unchecked((uint)polynomial);
		BuildTable();
	}
	public long GetBytesProcessed()
	{
		return bytesProcessed;
	}
	public int GetHashValue()
	{
		return unchecked((int)~register);
	}
	public int ComputeHash(System.IO.Stream input)
	{
		return ComputeHashAndCopy(input, null);
	}
	public int ComputeHashAndCopy(System.IO.Stream input, System.IO.Stream output)
	{
		if (input == null)
		{
			throw new Exception(StringTable.igx(-474612491));
		}
		byte[] buffer = new byte[8192];
		int bufferSize = 8192;
		// bytesProcessed restarts for each stream but the register does not, so call Reset first
		// to hash one stream on its own.
		bytesProcessed = 0;
		int read = input.Read(buffer, 0, bufferSize);
		if (output != null)
		{
			// Each chunk is written to output before it is hashed, including the final read that
			// returns zero bytes.
			output.Write(buffer, 0, read);
		}
		while (read > 0)
		{
			AppendBuffer(buffer, 0, read);
			read = input.Read(buffer, 0, bufferSize);
			if (output != null)
			{
				output.Write(buffer, 0, read);
			}
		}
		return unchecked((int)~register);
	}
	public int CrcStep(int crc, byte value)
	{
		return CrcStepUnsigned(unchecked((uint)crc), value);
	}
	internal int CrcStepUnsigned(uint crc, byte value)
	{
		// One reflected step: the low byte of crc XOR value selects a table entry, which is XORed
		// with crc shifted right by 8. The register is not touched.
		return unchecked((int)(table[(crc ^ value) & 255] ^ (crc >> 8)));
	}
	public void AppendBuffer(byte[] buffer, int offset, int count)
	{
		if (buffer == null)
		{
			throw new Exception(StringTable.igx(-474612574));
		}
		for (int i = 0; i < count; i++)
		{
			int position = offset + i;
			byte value = buffer[position];
			if (reverseBits)
			{
				uint index = (register >> 24) ^ value;
				register = (register << 8) ^ table[index];
			}
			else
			{
				uint index = (register & 0x000000FF) ^ value;
				register = (register >> 8) ^ table[index];
			}
		}
		// Only AppendBuffer adds to bytesProcessed; AppendByte and AppendRepeatedByte leave it
		// unchanged.
		bytesProcessed += count;
	}
	public void AppendByte(byte value)
	{
		if (reverseBits)
		{
			uint index = (register >> 24) ^ value;
			register = (register << 8) ^ table[index];
		}
		else
		{
			uint index = (register & 0x000000FF) ^ value;
			register = (register >> 8) ^ table[index];
		}
	}
	public void AppendRepeatedByte(byte value, int count)
	{
		while (count-- > 0)
		{
			if (reverseBits)
			{
				uint index = (register >> 24) ^ value;
				register = (register << 8) ^ table[index];
			}
			else
			{
				uint index = (register & 0x000000FF) ^ value;
				register = (register >> 8) ^ table[index];
			}
		}
	}
	static private uint ReverseBits(uint value)
	{
		uint result = value;
		result = ((result & 0x55555555) << 1) | ((result >> 1) & 0x55555555);
		result = ((result & 0x33333333) << 2) | ((result >> 2) & 0x33333333);
		result = ((result & 0x0F0F0F0F) << 4) | ((result >> 4) & 0x0F0F0F0F);
		// After swapping single bits, pairs and nibbles, this swaps the four bytes, which
		// completes a full 32-bit reversal.
		result = (result << 24) | ((result & 0xFF00) << 8) | ((result >> 8) & 0xFF00) | (result >> 24);
		return result;
	}
	static private byte ReverseByte(byte value)
	{
		// Multiplying by 0x0802 and 0x8020 spreads copies of the byte apart. The masks and the
		// final multiply by 0x10101 gather the bits in reverse order into bits 16 to 23.
		uint spread = value;
		uint mask = 0x22110;
		uint low = unchecked(spread * 0x0802u) & mask;
		uint high = unchecked(spread * 0x8020u) & (mask << 2);
		return unchecked((byte)((0x10101u * (low + high)) >> 16));
	}
	private void BuildTable()
	{
		table = new uint[256];
		uint crc;
		byte value = 0;
		do
		{
			crc = value;
			// Eight right shifts, each with a conditional XOR of the polynomial, give the
			// reflected CRC of the byte value.
			for (byte bit = 8; bit > 0; bit--)
			{
				if ((crc & 1) == 1)
					crc = (crc >> 1) ^ polynomial;
				else
					crc >>= 1;
			}
			if (reverseBits)
				table[ReverseByte(value)] = ReverseBits(crc);
			else
				table[value] = crc;
			// value is a byte, so the loop ends when it wraps from 255 back to 0, after all 256
			// entries are filled.
			value++;
		} while (value != 0);
	}
	private uint MultiplyMatrixVector(uint[] matrix, uint vector)
	{
		// Entry n of the matrix is XORed into the sum when bit n of vector is set; this multiplies
		// over GF(2).
		uint sum = 0;
		int row = 0;
		while (vector != 0)
		{
			if ((vector & 1) == 1)
				sum ^= matrix[row];
			vector >>= 1;
			row++;
		}
		return sum;
	}
	private void SquareMatrix(uint[] square, uint[] matrix)
	{
		for (int i = 0; i < 32; i++)
			square[i] = MultiplyMatrixVector(matrix, matrix[i]);
	}
	public void AppendCrc(int crc, int length)
	{
		uint[] even = new uint[32];
		uint[] odd = new uint[32];
		// A zero length leaves the register unchanged.
		if (length == 0)
			return;
		uint result = ~register;
		uint other = unchecked((uint)crc);
		// odd starts as the operator for one zero bit: entry 0 is the polynomial, and entry n for
		// n >= 1 is 1 << (n-1), a right shift.
		odd[0] = polynomial;
		uint row = 1;
		for (int i = 1; i < 32; i++)
		{
			odd[i] = row;
			row <<= 1;
		}
		// These two squarings leave the operator for two zero bits in even and four in odd, so the
		// first squaring inside the loop gives one zero byte.
		SquareMatrix(even, odd);
		SquareMatrix(odd, even);
		uint remaining = unchecked((uint)length);
		do
		{
			SquareMatrix(even, odd);
			// Bits of length are taken from the lowest up. Each set bit applies the operator for
			// 2^k zero bytes; for example, length 5 applies 1 byte and then 4 bytes.
			if ((remaining & 1) == 1)
				result = MultiplyMatrixVector(even, result);
			remaining >>= 1;
			if (remaining == 0)
				break;
			SquareMatrix(odd, even);
			if ((remaining & 1) == 1)
				result = MultiplyMatrixVector(odd, result);
			remaining >>= 1;
		} while (remaining != 0);
		result ^= other;
		register = ~result;
	}
	public void Reset()
	{
		register = 4294967295;
	}
}
