/// <summary>
/// Decodes the literal, length and distance codes of one deflate block into the Inflater's
/// window. It keeps its place between calls, so a call that runs out of input or window space
/// resumes where it stopped.
/// </summary>
internal sealed class InflateCodeDecoder
{
	private const int Length = 0, LengthExtra = 1, Distance = 2, DistanceExtra = 3, Copy = 4, Literal = 5, End = 6, Bad = 7;

	private int mode;
	private int[] literals;
	private int literalOffset;
	private int[] distances;
	private int distanceOffset;
	private int value;
	private int extra;
	private int distance;

	internal void StartBlock(int bl, int bd, int[] tl, int tlIndex, int[] td, int tdIndex)
	{
		mode = Length;
		literals = tl;
		literalOffset = tlIndex;
		distances = td;
		distanceOffset = tdIndex;
	}

	/// <summary>
	/// Returns 1 at the end of the block, after giving whole unused bytes back to the input;
	/// otherwise the Inflater's flush result.
	/// </summary>
	internal int Decode(Inflater s, int r)
	{
		ZStream z = s.stream;
		int q = s.bitBuffer;
		int p = s.bitCount;
		int n = z.AvailableInput;
		int i = z.NextInputIndex;
		int k = s.writeIndex;
		int m = k < s.readIndex ? s.readIndex - k - 1 : s.windowSize - k;
		while (true)
		{
			if (mode == Length || mode == Distance)
			{
				int bits;
				int symbol = HuffmanTreeBuilder.Decode(mode == Length ? literals : distances, mode == Length ? literalOffset : distanceOffset, q, p, out bits);
				if (symbol == -1)
				{
					if (n == 0)
						break;
					r = 0;
					n--;
					q |= (z.InputBuffer[i++] & 0xff) << p;
					p += 8;
					continue;
				}
				if (symbol >= 0)
				{
					q >>= bits;
					p -= bits;
				}
				if (mode == Distance)
				{
					if (symbol < 0 || symbol >= 30)
					{
						mode = Bad;
						z.Message = "invalid distance code";
						continue;
					}
					distance = HuffmanTreeBuilder.DistanceBase[symbol];
					extra = HuffmanTreeBuilder.DistanceExtra[symbol];
					mode = DistanceExtra;
				}
				else if (symbol >= 0 && symbol < 256)
				{
					value = symbol;
					mode = Literal;
				}
				else if (symbol == 256)
				{
					mode = End;
				}
				else if (symbol > 256 && symbol < 286)
				{
					value = HuffmanTreeBuilder.LengthBase[symbol - 257];
					extra = HuffmanTreeBuilder.LengthExtra[symbol - 257];
					mode = LengthExtra;
				}
				else
				{
					mode = Bad;
					z.Message = "invalid literal/length code";
				}
				continue;
			}
			if (mode == LengthExtra || mode == DistanceExtra)
			{
				if (p < extra)
				{
					if (n == 0)
						break;
					r = 0;
					n--;
					q |= (z.InputBuffer[i++] & 0xff) << p;
					p += 8;
					continue;
				}
				int add = q & BitMaskTable.Masks[extra];
				q >>= extra;
				p -= extra;
				if (mode == LengthExtra)
				{
					value += add;
					mode = Distance;
				}
				else
				{
					distance += add;
					mode = Copy;
				}
				continue;
			}
			if (mode == Literal || mode == Copy)
			{
				// A full window wraps when the reader has left its start, else it is flushed.
				if (m == 0)
				{
					if (k == s.windowSize && s.readIndex != 0)
					{
						k = 0;
						m = k < s.readIndex ? s.readIndex - k - 1 : s.windowSize - k;
					}
					if (m == 0)
					{
						s.writeIndex = k;
						r = s.Flush(r);
						k = s.writeIndex;
						m = k < s.readIndex ? s.readIndex - k - 1 : s.windowSize - k;
						if (k == s.windowSize && s.readIndex != 0)
						{
							k = 0;
							m = k < s.readIndex ? s.readIndex - k - 1 : s.windowSize - k;
						}
						if (m == 0)
							break;
					}
				}
				if (mode == Literal)
				{
					s.window[k++] = (byte)value;
					m--;
					mode = Length;
					continue;
				}
				int from = k - distance;
				if (from < 0)
					from += s.windowSize;
				while (value != 0 && m != 0)
				{
					s.window[k++] = s.window[from++];
					if (from == s.windowSize)
						from = 0;
					m--;
					value--;
				}
				if (value == 0)
					mode = Length;
				continue;
			}
			if (mode == End)
			{
				int unused = p >> 3;
				n += unused;
				i -= unused;
				p &= 7;
				q &= BitMaskTable.Masks[p];
				r = 1;
			}
			else
			{
				r = -3;
			}
			break;
		}
		s.bitBuffer = q;
		s.bitCount = p;
		z.AvailableInput = n;
		z.TotalIn += i - z.NextInputIndex;
		z.NextInputIndex = i;
		s.writeIndex = k;
		return r == 1 ? r : s.Flush(r);
	}
}
