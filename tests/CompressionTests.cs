using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using Xunit;

public class CompressionTests
{
	/// <summary>
	/// Text that repeats, then bytes that don't, over 100 KiB: matches, window slides and a
	/// stored block for the incompressible part.
	/// </summary>
	private static byte[] Sample()
	{
		var data = new MemoryStream();
		byte[] text = Encoding.ASCII.GetBytes("the quick brown fox jumps over the lazy dog; ");
		for (int i = 0; i < 1500; i++)
			data.Write(text, 0, text.Length - i % 7);
		var random = new byte[40000];
		new Random(7).NextBytes(random);
		data.Write(random, 0, random.Length);
		return data.ToArray();
	}

	private static byte[] ReadAll(Stream stream)
	{
		var output = new MemoryStream();
		stream.CopyTo(output);
		return output.ToArray();
	}

	[Fact]
	public void DeflateThenInflateGivesTheInputBack()
	{
		byte[] data = Sample();
		byte[] packed = CompressionStream.CompressBytes(data);
		Assert.True(packed.Length < data.Length * 3 / 4);
		Assert.Equal(data, CompressionStream.DecompressBytes(packed));
		Assert.Equal(data, ReadAll(new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress)));
	}

	[Fact]
	public void ZlibOfDotNetIsReadAndOursIsReadByDotNet()
	{
		byte[] data = Sample();
		var theirs = new MemoryStream();
		using (var z = new ZLibStream(theirs, CompressionLevel.Optimal))
			z.Write(data, 0, data.Length);
		var reader = new CompressionStream2(new MemoryStream(theirs.ToArray()), EncodingMode.Decompress);
		Assert.Equal(data, ReadAll(reader));

		var ours = new MemoryStream();
		using (var writer = new CompressionStream2(ours, EncodingMode.Compress, true))
			writer.Write(data, 0, data.Length);
		byte[] packed = ours.ToArray();
		Assert.Equal(0x78, packed[0]);
		Assert.Equal(0, (packed[0] * 256 + packed[1]) % 31);
		Assert.Equal(data, ReadAll(new ZLibStream(new MemoryStream(packed), CompressionMode.Decompress)));
	}

	[Fact]
	public void TruncatedStreamGivesThePrefixDecodedSoFar()
	{
		byte[] data = Sample();
		byte[] packed = CompressionStream.CompressBytes(data);
		byte[] cut = new byte[packed.Length / 2];
		Array.Copy(packed, cut, cut.Length);
		byte[] prefix = CompressionStream.DecompressBytes(cut);
		Assert.NotEmpty(prefix);
		Assert.True(prefix.Length < data.Length);
		Assert.Equal(new ArraySegment<byte>(data, 0, prefix.Length), new ArraySegment<byte>(prefix));
	}

	/// <summary>
	/// Packs bit fields the way DEFLATE stores them: values low bit first, Huffman codes high bit
	/// first.
	/// </summary>
	private static byte[] Bits(params (int value, int count, bool code)[] fields)
	{
		var bytes = new MemoryStream();
		int buffer = 0, used = 0;
		foreach (var (value, count, code) in fields)
			for (int b = 0; b < count; b++)
			{
				buffer |= ((code ? value >> (count - 1 - b) : value >> b) & 1) << used;
				if (++used == 8)
				{
					bytes.WriteByte((byte)buffer);
					buffer = used = 0;
				}
			}
		bytes.WriteByte((byte)buffer);
		bytes.Write(new byte[8], 0, 8);
		return bytes.ToArray();
	}

	public static IEnumerable<object[]> CorruptBlocks()
	{
		// Fixed codes: a length, then distance code 30, which does not exist.
		yield return new object[] { Bits((1, 1, false), (1, 2, false), (1, 7, true), (30, 5, true)), "invalid distance code" };
		// Fixed codes: literal/length symbol 286, which does not exist.
		yield return new object[] { Bits((1, 1, false), (1, 2, false), (0xC6, 8, true)), "invalid literal/length code" };
		// Dynamic block whose four code-length codes all have length 1.
		yield return new object[] { Bits((1, 1, false), (2, 2, false), (0, 5, false), (0, 5, false), (0, 4, false), (1, 3, false), (1, 3, false), (1, 3, false), (1, 3, false)), "oversubscribed dynamic bit lengths tree" };
	}

	[Theory]
	[MemberData(nameof(CorruptBlocks))]
	public void CorruptBlocksAreRefusedWithTheReason(byte[] data, string reason)
	{
		var z = new ZStream();
		z.StartDeflate(false);
		z.InputBuffer = data;
		z.AvailableInput = data.Length;
		z.OutputBuffer = new byte[64];
		z.AvailableOutput = 64;
		Assert.ThrowsAny<Exception>(() => z.DeflateBuffer(CompressionDictionary.None));
		Assert.Equal(reason, z.Message);
	}
}
