using System;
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
}
