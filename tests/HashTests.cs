using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class HashTests
{
	private static readonly byte[] Abc = Encoding.ASCII.GetBytes("abc");

	/// <summary>
	/// 1000 bytes cross every padding case: the length words spill into an extra block at 56
	/// (or 112) bytes into a block.
	/// </summary>
	private static byte[] Long()
	{
		var data = new byte[1000];
		for (int i = 0; i < data.Length; i++)
			data[i] = (byte)(i * 7 + i / 13);
		return data;
	}

	private static string Digest(IByteTransfer hash, byte[] data)
	{
		hash.Push(data, 0, data.Length);
		var output = new byte[hash.GetSize()];
		Assert.Equal(output.Length, hash.Push(output, 0));
		return Convert.ToHexString(output).ToLowerInvariant();
	}

	private static string Hex(byte[] data)
	{
		return Convert.ToHexString(data).ToLowerInvariant();
	}

	[Fact]
	public void Md5OfKnownTextAndOfLongInput()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hex(Md5Hash.ComputeHash(Abc)));
		Assert.Equal(Hex(MD5.HashData(Long())), Hex(Md5Hash.ComputeHash(Long())));
	}

	[Fact]
	public void Sha1OfKnownTextAndOfLongInput()
	{
		Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Digest(new Sha1Hasher(), Abc));
		Assert.Equal(Hex(SHA1.HashData(Long())), Digest(new Sha1Hasher(), Long()));
	}

	[Fact]
	public void Sha256DigestGivesSha224()
	{
		Assert.Equal("23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7", Digest(new Sha256Digest(), Abc));
	}

	/// <summary>
	/// SHA-512 except for its fourth initial word (...6f1d36f1 for ...5f1d36f1); the value was
	/// worked out with an independent SHA-512 given that word.
	/// </summary>
	[Fact]
	public void RandomStateBlockIsSha512WithItsOwnStart()
	{
		Assert.Equal("64ecfe46dcc9a40ed573cdf6f126f5ac21f7a53d1481b5b6d850fd02441da7e66fc611661c6da8bed19ece464103261559f969eaef5ee774c55121e47f8bb6f7", Digest(new RandomStateBlock(), Abc));
		Assert.Equal("80e989b09e0b7e355814edb9eb2cb7ee121c84e45710a1d8ac8640c97f9d15480cd78a97e06341574c050d820809469871fa4c84a1daa41d304a209a87eb4d93", Digest(new RandomStateBlock(), Long()));
	}

	[Fact]
	public void ForkedHashFinishesEachBranchOnItsOwn()
	{
		var first = new Sha1Hasher();
		first.Push(Abc, 0, 2);
		var second = new Sha1Hasher(first);
		first.Push(Abc, 2, 1);
		Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Digest(first, new byte[0]));
		Assert.Equal(Hex(SHA1.HashData(Encoding.ASCII.GetBytes("abx"))), Digest(second, Encoding.ASCII.GetBytes("x")));
	}

	[Fact]
	public void Crc32OfKnownTextAndOfJoinedParts()
	{
		var crc = new Crc32Calculator();
		byte[] data = Encoding.ASCII.GetBytes("123456789");
		crc.AppendBuffer(data, 0, data.Length);
		Assert.Equal(unchecked((int)0xCBF43926), crc.GetHashValue());

		// The CRC of a tail appended to the CRC of a head gives the CRC of the whole.
		data = Long();
		var head = new Crc32Calculator();
		head.AppendBuffer(data, 0, 300);
		var tail = new Crc32Calculator();
		tail.AppendBuffer(data, 300, 700);
		head.AppendCrc(tail.GetHashValue(), 700);
		var whole = new Crc32Calculator();
		whole.AppendBuffer(data, 0, data.Length);
		Assert.Equal(whole.GetHashValue(), head.GetHashValue());
	}

	[Fact]
	public void Crc32InReversedModeIsTheMsbFirstCrc()
	{
		// Reversed mode runs the same polynomial high bit first, as CRC-32/BZIP2 does.
		var crc = new Crc32Calculator(true);
		byte[] data = Encoding.ASCII.GetBytes("123456789");
		crc.AppendBuffer(data, 0, data.Length);
		Assert.Equal(unchecked((int)0xFC891918), crc.GetHashValue());
	}
}
