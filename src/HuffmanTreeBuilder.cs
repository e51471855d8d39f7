/// <summary>
/// Builds the Huffman tables of a deflate block. The code-length table is a lookup of three ints
/// per entry (unused, bits, symbol) indexed by the low bits of the input; literal/length and
/// distance tables are 16 counts per code length followed by the symbols in code order.
/// </summary>
internal sealed class HuffmanTreeBuilder
{
	internal static readonly int[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
	internal static readonly int[] LengthExtra = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
	internal static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
	internal static readonly int[] DistanceExtra = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

	/// <summary>
	/// Offset of the distance table inside the shared table space, after 16 + 286 literal ints.
	/// </summary>
	private const int DistanceOffset = 302;

	private static int[] fixedLiterals;
	private static int[] fixedDistances;

	/// <summary>
	/// Counts and sorts the n lengths at c[co] into t[off]. Returns 0 for a complete code, a
	/// positive number for an incomplete one and -1 when the lengths oversubscribe.
	/// </summary>
	private static int Build(int[] c, int co, int n, int[] t, int off)
	{
		for (int len = 0; len < 16; len++)
			t[off + len] = 0;
		for (int s = 0; s < n; s++)
			t[off + c[co + s]]++;
		int left = 1;
		for (int len = 1; len < 16; len++)
		{
			left = (left << 1) - t[off + len];
			if (left < 0)
				return -1;
		}
		int[] next = new int[16];
		for (int len = 1; len < 15; len++)
			next[len + 1] = next[len] + t[off + len];
		for (int s = 0; s < n; s++)
		{
			if (c[co + s] != 0)
				t[off + 16 + next[c[co + s]]++] = s;
		}
		return left;
	}

	/// <summary>
	/// Decodes one symbol from the p bits in q. Returns -1 when more bits are needed and -2 for a
	/// code that is not in the table.
	/// </summary>
	internal static int Decode(int[] t, int off, int q, int p, out int bits)
	{
		int code = 0, first = 0, index = 0;
		for (bits = 1; bits < 16; bits++)
		{
			if (bits > p)
				return -1;
			code |= (q >> (bits - 1)) & 1;
			int count = t[off + bits];
			if (code - first < count)
				return t[off + 16 + index + code - first];
			index += count;
			first = (first + count) << 1;
			code <<= 1;
		}
		return -2;
	}

	internal static int GetFixedTrees(int[] bl, int[] bd, int[][] tl, int[][] td, ZStream z)
	{
		if (fixedLiterals == null)
		{
			int[] c = new int[318];
			for (int s = 0; s < 318; s++)
				c[s] = s < 144 ? 8 : s < 256 ? 9 : s < 280 ? 7 : s < 288 ? 8 : 5;
			int[] distances = new int[46];
			Build(c, 288, 30, distances, 0);
			int[] literals = new int[304];
			Build(c, 0, 288, literals, 0);
			fixedDistances = distances;
			fixedLiterals = literals;
		}
		bl[0] = 9;
		bd[0] = 5;
		tl[0] = fixedLiterals;
		td[0] = fixedDistances;
		return 0;
	}

	/// <summary>
	/// The code-length code: a complete code is required, and bb is set to its longest length.
	/// </summary>
	internal int BuildBitLengthTree(int[] c, int[] bb, int[] tb, int[] hp, ZStream z)
	{
		int[] t = new int[35];
		int left = Build(c, 0, 19, t, 0);
		if (left != 0)
		{
			z.Message = left < 0 ? "oversubscribed dynamic bit lengths tree" : "incomplete dynamic bit lengths tree";
			return -3;
		}
		int max = 15;
		while (t[max] == 0)
			max--;
		bb[0] = max;
		tb[0] = 0;
		int code = 0, index = 16;
		for (int len = 1; len <= max; len++)
		{
			for (int j = 0; j < t[len]; j++, code++)
			{
				int reversed = 0;
				for (int b = 0; b < len; b++)
					reversed |= ((code >> b) & 1) << (len - 1 - b);
				for (int e = reversed; e < 1 << max; e += 1 << len)
				{
					hp[e * 3] = 0;
					hp[e * 3 + 1] = len;
					hp[e * 3 + 2] = t[index];
				}
				index++;
			}
			code <<= 1;
		}
		return 0;
	}

	/// <summary>
	/// The literal/length and distance codes of a dynamic block. An incomplete code is allowed
	/// only when it has a single code of length 1 or none at all.
	/// </summary>
	internal int BuildDynamicTrees(int nl, int nd, int[] c, int[] bl, int[] bd, int[] tl, int[] td, int[] hp, ZStream z)
	{
		int left = Build(c, 0, nl, hp, 0);
		if (left < 0 || (left > 0 && nl != hp[0] + hp[1]) || c[256] == 0)
		{
			z.Message = left < 0 ? "oversubscribed literal/length tree" : "incomplete literal/length tree";
			return -3;
		}
		left = Build(c, nl, nd, hp, DistanceOffset);
		if (left < 0 || (left > 0 && nd != hp[DistanceOffset] + hp[DistanceOffset + 1]))
		{
			z.Message = left < 0 ? "oversubscribed distance tree" : "incomplete distance tree";
			return -3;
		}
		tl[0] = 0;
		td[0] = DistanceOffset;
		return 0;
	}
}
