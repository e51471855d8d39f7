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

	[Fact]
	public void UrlSafeBase64CodecRoundTripsForEveryPaddingLength()
	{
		for (int size = 1; size < 6; size++)
		{
			var data = new byte[size];
			for (int i = 0; i < size; i++)
				data[i] = (byte)(250 - i * 40);
			byte[] encoded = ByteCompression.Compress(data);
			string standard = System.Convert.ToBase64String(data);
			Assert.Equal(standard.Replace('+', '-').Replace('/', '_').Replace('=', '.'), Encoding.ASCII.GetString(encoded));
			Assert.Equal(data, ByteCompression.Decompress(encoded));
			Assert.Equal(data, Base64Codec.DecodeTransformedBytes(Base64Codec.EncodeBytes(data)));
		}
	}

	[Fact]
	public void HexBlockCodecAndByteEncoderRoundTrip()
	{
		byte[] data = { 0x00, 0x3C, 0xA5, 0xFF };
		var codec = new HexCodec2();
		var hex = new byte[data.Length * codec.ProcessBlock()];
		Assert.Equal(8, codec.ProcessBlock(data, 0, data.Length, hex, 0));
		Assert.Equal("003ca5ff", Encoding.ASCII.GetString(hex));
		var back = new byte[data.Length];
		Assert.Equal(4, codec.ProcessFinalBlock(hex, 0, hex.Length, back, 0));
		Assert.Equal(data, back);
		Assert.Equal("003ca5ff", ByteEncoder.BytesToHex(data));
		Assert.Equal(data, ByteEncoder.HexStringToBytes("003CA5ff"));
	}

	[Fact]
	public void StringConversionsKeepEveryByteOrCharacter()
	{
		var all = new byte[256];
		for (int i = 0; i < all.Length; i++)
			all[i] = (byte)i;
		Assert.Equal(all, ByteStringConverter.StringToBytes(ByteStringConverter.BytesToString(all)));
		Assert.Equal("grüße €", ByteStringConverter.BytesToUtf8(ByteStringConverter.StringToUtf8("grüße €")));
		Assert.Equal("a?", ByteStringConverter.BytesToAscii(new byte[] { 0x61, 0xE9 }));
	}
}
