using System;
using Xunit;

public class RandomTests
{
	private static byte[] Draw(ReseedingRandom random, int count)
	{
		var bytes = new byte[count];
		random.NextBytes(bytes);
		return bytes;
	}

	private static ReseedingRandom Seeded(byte seed)
	{
		var random = new ReseedingRandom(new CounterModeWriter(new Sha1Hasher()));
		random.Reseed(new byte[] { seed, 2, 3 });
		return random;
	}

	[Fact]
	public void SameSeedGivesSameStreamAndAnotherSeedAnother()
	{
		byte[] first = Draw(Seeded(1), 64), again = Draw(Seeded(1), 64), other = Draw(Seeded(9), 64);
		Assert.Equal(first, again);
		Assert.NotEqual(first, other);
		var random = Seeded(1);
		for (int i = 0; i < 200; i++)
		{
			int value = random.Next(-5, 7);
			Assert.InRange(value, -5, 6);
			Assert.InRange(random.NextDouble(), 0.0, 0.9999999999);
		}
	}

	[Fact]
	public void ReseedingChangesWhatFollows()
	{
		var a = Seeded(1);
		var b = Seeded(1);
		Assert.Equal(Draw(a, 10), Draw(b, 10));
		b.ReseedWithValue(42);
		Assert.NotEqual(Draw(a, 32), Draw(b, 32));
	}

	[Fact]
	public void ThreadTimingSourceFillsTheRequestedLength()
	{
		byte[] bytes = new RandomBytesSource().CreateBytes(16, true);
		Assert.Equal(16, bytes.Length);
		Assert.NotEqual(new byte[16], bytes);
	}
}
