using System.IO;
using System.Text;
using Xunit;

public class CodecTests
{
	[Fact]
	public void HexRoundTripSkipsWhitespaceAndTakesEitherCase()
	{
		var codec = new HexCodec();
		var encoded = new MemoryStream();
		byte[] data = { 0x3C, 0x00, 0xFF, 0xA5 };
		Assert.Equal(8, codec.Write(data, 0, data.Length, encoded));
		Assert.Equal("3c00ffa5", Encoding.ASCII.GetString(encoded.ToArray()));
		var decoded = new MemoryStream();
		Assert.Equal(4, codec.Write(" 3C 00\nFf a5 \r\n", decoded));
		Assert.Equal(data, decoded.ToArray());
	}
}
