/// <summary>
/// The compressing engine behind ZStream: LZ77 matching over a 32 KiB window, each block coded
/// with the fixed Huffman codes or stored when that is shorter, with the zlib header and Adler-32
/// trailer when they are wanted. pending holds the coded bytes not yet copied out, from
/// pendingOffset on, pendingCount of them.
/// </summary>
internal sealed class InflateEngine
{
	private const int WSize = 32768, WMask = WSize - 1, HashSize = 1 << 15, MinMatch = 3, MaxMatch = 258;
	private const int MinLookahead = MaxMatch + MinMatch + 1, MaxDistance = WSize - MinLookahead, MaxTokens = 16384;

	internal byte[] pending = new byte[1 << 17];
	internal int pendingOffset;
	internal int pendingCount;

	private ZStream codec;
	private bool wantHeader = true;
	private int level;
	private FlushOptions strategy;
	/// <summary>
	/// 0 before the header, 1 while coding, 2 once the final block is out.
	/// </summary>
	private int status;
	private byte[] window = new byte[2 * WSize];
	private int[] head = new int[HashSize];
	private int[] prev = new int[WSize];
	private int strstart;
	private int lookahead;
	private int blockStart;
	private bool dictionarySet;
	private uint bitBuffer;
	private int bitCount;
	private ushort[] tokenLength = new ushort[MaxTokens];
	private ushort[] tokenDistance = new ushort[MaxTokens];
	private int tokenCount;
	private long fixedBits;
	private bool flushed = true;

	internal void SetWantHeader(bool header)
	{
		wantHeader = header;
	}

	internal bool WantsHeader()
	{
		return wantHeader;
	}

	internal int Init(ZStream z, CompressionStrength strength, int bits, FlushOptions options)
	{
		codec = z;
		z.Message = null;
		level = (int)strength;
		strategy = options;
		Reset();
		return 0;
	}

	internal int SetParams(CompressionStrength strength, FlushOptions options)
	{
		level = (int)strength;
		strategy = options;
		return 0;
	}

	/// <summary>
	/// Starts over: counters, window, pending bytes and checksum.
	/// </summary>
	internal void Reset()
	{
		codec.TotalIn = codec.TotalOut = 0;
		codec.Message = null;
		pendingOffset = pendingCount = 0;
		status = 0;
		strstart = lookahead = blockStart = 0;
		tokenCount = 0;
		fixedBits = 0;
		bitBuffer = 0;
		bitCount = 0;
		dictionarySet = false;
		flushed = true;
		System.Array.Fill(head, -1);
		codec.Checksum = Adler32.Update(0, null, 0, 0);
	}

	/// <summary>
	/// Only before the first deflate call: the last window's worth of the dictionary becomes the
	/// history that matches may refer to, and its Adler-32 goes into the zlib header.
	/// </summary>
	internal int SetDictionary(byte[] dictionary)
	{
		if (status != 0)
			return -2;
		codec.Checksum = Adler32.Update(1u, dictionary, 0, dictionary.Length);
		int length = System.Math.Min(dictionary.Length, MaxDistance);
		System.Array.Copy(dictionary, dictionary.Length - length, window, 0, length);
		for (int p = 0; p + MinMatch <= length; p++)
			Insert(p);
		strstart = blockStart = length;
		dictionarySet = true;
		return 0;
	}

	/// <summary>
	/// Returns 0 while work or output is left, 1 once a Finish call has written everything, -2 for
	/// missing buffers and -5 when there is no output room.
	/// </summary>
	internal int Deflate(CompressionDictionary flush)
	{
		if (codec.OutputBuffer == null || (codec.InputBuffer == null && codec.AvailableInput != 0))
		{
			codec.Message = "stream error";
			return -2;
		}
		if (codec.AvailableOutput == 0)
			return -5;
		if (status == 0)
		{
			status = 1;
			if (wantHeader)
			{
				int flags = (level < 2 ? 0 : level < 6 ? 1 : level == 6 ? 2 : 3) << 6;
				if (dictionarySet)
					flags |= 0x20;
				flags += 31 - (0x7800 + flags) % 31;
				PutShort(0x7800 + flags);
				if (dictionarySet)
				{
					PutShort((int)(codec.Checksum >> 16));
					PutShort((int)(codec.Checksum & 0xffff));
					codec.Checksum = Adler32.Update(0, null, 0, 0);
				}
			}
		}
		codec.CopyOutput();
		if (pendingCount != 0)
			return 0;
		if (status == 2)
			return 1;
		while (true)
		{
			if (lookahead < MinLookahead)
			{
				Fill();
				if (lookahead == 0 || (lookahead < MinLookahead && flush == CompressionDictionary.None))
					break;
			}
			int length = 0, distance = 0;
			if (lookahead >= MinMatch)
			{
				int candidate = Insert(strstart);
				length = FindMatch(candidate, out distance);
			}
			if (length >= MinMatch)
			{
				for (int p = strstart + 1; p < strstart + length && p + MinMatch <= strstart + lookahead; p++)
					Insert(p);
				AddToken(length, distance);
				strstart += length;
				lookahead -= length;
			}
			else
			{
				AddToken(window[strstart], 0);
				strstart++;
				lookahead--;
			}
			flushed = false;
			if (tokenCount == MaxTokens)
				EndBlock(false);
			if (pendingCount != 0)
			{
				codec.CopyOutput();
				if (codec.AvailableOutput == 0)
					return 0;
			}
		}
		if (pendingCount != 0)
		{
			codec.CopyOutput();
			if (codec.AvailableOutput == 0)
				return 0;
		}
		if (flush == CompressionDictionary.Finish)
		{
			EndBlock(true);
			if (bitCount > 0)
				PutBits(0, 8 - bitCount);
			if (wantHeader)
			{
				PutShort((int)(codec.Checksum >> 16));
				PutShort((int)(codec.Checksum & 0xffff));
			}
			status = 2;
		}
		else if (flush == CompressionDictionary.Sync && !flushed)
		{
			// An empty stored block ends the data on a byte boundary: 00 00 FF FF after the bits.
			EndBlock(false);
			PutBits(0, 3);
			if (bitCount > 0)
				PutBits(0, 8 - bitCount);
			PutShort(0);
			PutShort(0xffff);
			flushed = true;
		}
		codec.CopyOutput();
		return status == 2 && pendingCount == 0 ? 1 : 0;
	}

	/// <summary>
	/// Reads input behind the lookahead. The upper half slides down once the position nears the
	/// end; the open block is written first, since its bytes leave the window.
	/// </summary>
	private void Fill()
	{
		if (strstart >= 2 * WSize - MinLookahead)
		{
			if (strstart > blockStart)
				EndBlock(false);
			System.Array.Copy(window, WSize, window, 0, WSize);
			strstart -= WSize;
			blockStart -= WSize;
			for (int h = 0; h < HashSize; h++)
				head[h] = head[h] >= WSize ? head[h] - WSize : -1;
			for (int h = 0; h < WSize; h++)
				prev[h] = prev[h] >= WSize ? prev[h] - WSize : -1;
		}
		int room = window.Length - strstart - lookahead;
		if (room > 0 && codec.AvailableInput > 0)
			lookahead += codec.ReadOutput(window, strstart + lookahead, room);
	}

	/// <summary>
	/// Enters position p in its hash chain and returns the previous head of that chain.
	/// </summary>
	private int Insert(int p)
	{
		int h = ((window[p] << 10) ^ (window[p + 1] << 5) ^ window[p + 2]) & (HashSize - 1);
		int candidate = head[h];
		prev[p & WMask] = candidate;
		head[h] = p;
		return candidate;
	}

	/// <summary>
	/// Walks the chain for the longest earlier match, more links for higher levels.
	/// </summary>
	private int FindMatch(int candidate, out int distance)
	{
		int best = 0;
		distance = 0;
		int limit = strstart - MaxDistance;
		int chain = 4 << level;
		int max = System.Math.Min(MaxMatch, lookahead);
		while (candidate >= 0 && candidate > limit && chain-- > 0)
		{
			if (window[candidate + best] == window[strstart + best])
			{
				int length = 0;
				while (length < max && window[candidate + length] == window[strstart + length])
					length++;
				if (length > best)
				{
					best = length;
					distance = strstart - candidate;
					if (length == max)
						break;
				}
			}
			candidate = prev[candidate & WMask];
		}
		return best;
	}

	/// <summary>
	/// A distance of 0 marks a literal. The fixed-code size of the block is kept as tokens come.
	/// </summary>
	private void AddToken(int length, int distance)
	{
		tokenLength[tokenCount] = (ushort)length;
		tokenDistance[tokenCount++] = (ushort)distance;
		if (distance == 0)
		{
			fixedBits += length < 144 ? 8 : 9;
			return;
		}
		int l = LengthCode(length), d = DistanceCode(distance);
		fixedBits += (l < 280 - 257 ? 7 : 8) + HuffmanTreeBuilder.LengthExtra[l] + 5 + HuffmanTreeBuilder.DistanceExtra[d];
	}

	private static int LengthCode(int length)
	{
		int code = 28;
		while (HuffmanTreeBuilder.LengthBase[code] > length)
			code--;
		return code;
	}

	private static int DistanceCode(int distance)
	{
		int code = 29;
		while (HuffmanTreeBuilder.DistanceBase[code] > distance)
			code--;
		return code;
	}

	/// <summary>
	/// Writes the bytes from blockStart to strstart as one block: stored when that is shorter than
	/// the fixed codes, for incompressible data.
	/// </summary>
	private void EndBlock(bool last)
	{
		int raw = strstart - blockStart;
		if (raw * 8L + 32 + 7 < fixedBits + 7)
		{
			PutBits(last ? 1 : 0, 3);
			if (bitCount > 0)
				PutBits(0, 8 - bitCount);
			Put(raw & 0xff);
			Put(raw >> 8);
			Put(~raw & 0xff);
			Put((~raw >> 8) & 0xff);
			System.Array.Copy(window, blockStart, pending, pendingOffset + pendingCount, raw);
			pendingCount += raw;
		}
		else
		{
			PutBits(last ? 3 : 2, 3);
			for (int t = 0; t < tokenCount; t++)
			{
				int length = tokenLength[t], distance = tokenDistance[t];
				if (distance == 0)
				{
					PutSymbol(length);
					continue;
				}
				int l = LengthCode(length), d = DistanceCode(distance);
				PutSymbol(257 + l);
				PutBits(length - HuffmanTreeBuilder.LengthBase[l], HuffmanTreeBuilder.LengthExtra[l]);
				PutReversed(d, 5);
				PutBits(distance - HuffmanTreeBuilder.DistanceBase[d], HuffmanTreeBuilder.DistanceExtra[d]);
			}
			PutSymbol(256);
		}
		tokenCount = 0;
		fixedBits = 0;
		blockStart = strstart;
	}

	private void PutSymbol(int symbol)
	{
		if (symbol < 144)
			PutReversed(0x30 + symbol, 8);
		else if (symbol < 256)
			PutReversed(0x190 + symbol - 144, 9);
		else if (symbol < 280)
			PutReversed(symbol - 256, 7);
		else
			PutReversed(0xc0 + symbol - 280, 8);
	}

	/// <summary>
	/// Huffman codes go out most significant bit first.
	/// </summary>
	private void PutReversed(int code, int bits)
	{
		int reversed = 0;
		for (int b = 0; b < bits; b++)
			reversed |= ((code >> b) & 1) << (bits - 1 - b);
		PutBits(reversed, bits);
	}

	private void PutBits(int value, int bits)
	{
		bitBuffer |= (uint)value << bitCount;
		bitCount += bits;
		while (bitCount >= 8)
		{
			Put((int)(bitBuffer & 0xff));
			bitBuffer >>= 8;
			bitCount -= 8;
		}
	}

	private void PutShort(int value)
	{
		Put(value >> 8);
		Put(value & 0xff);
	}

	private void Put(int value)
	{
		pending[pendingOffset + pendingCount++] = (byte)value;
	}
}
