using System.IO;
using System.Text;
using Xunit;

public class ChecksumTests
{
	[Fact]
	public void Adler32OfKnownText()
	{
		byte[] data = Encoding.ASCII.GetBytes("Wikipedia");
		Assert.Equal(0x11E60398u, Adler32.Update(1u, data, 0, data.Length));
	}

	[Fact]
	public void Adler32OfNullBufferIsTheStart()
	{
		Assert.Equal(1u, Adler32.Update(12345u, null, 0, 0));
	}
}
