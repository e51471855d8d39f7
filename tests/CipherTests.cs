using System;
using Xunit;

public class CipherTests
{
	private static readonly byte[] Key = Convert.FromHexString("000102030405060708090a0b0c0d0e0f");

	/// <summary>
	/// Runs data through a padded block stream the way the game's secure storage does.
	/// </summary>
	private static byte[] Run(CipherTransform cipher, byte[] data)
	{
		var output = new byte[cipher.GetOutputSize(data.Length)];
		int length = cipher.WriteBlocks(data, 0, data.Length, output, 0);
		length += cipher.FinishWithPadding(output, length);
		return output.AsSpan(0, length).ToArray();
	}

	[Fact]
	public void EncryptThenDecryptGivesTheInputBack()
	{
		foreach (int size in new[] { 16, 37 })
		foreach (Func<IBlockCipher> make in new Func<IBlockCipher>[] { () => new XteaCipher(), () => new Rc5Cipher() })
		{
			var data = new byte[size];
			for (int i = 0; i < size; i++)
				data[i] = (byte)(i * 31 + 5);
			var encrypt = new BlockBufferStream(make());
			encrypt.FinishStream(true, new BinaryPayload(Key));
			byte[] sealedData = Run(encrypt, data);
			int block = make().GetBlockSize();
			// PKCS padding always adds 1 to block bytes, a whole block to a full one.
			Assert.Equal((size / block + 1) * block, sealedData.Length);
			Assert.NotEqual(data, sealedData.AsSpan(0, size).ToArray());
			var decrypt = new BlockBufferStream(make());
			decrypt.FinishStream(false, new BinaryPayload(Key));
			Assert.Equal(data, Run(decrypt, sealedData));
		}
	}

	[Fact]
	public void TeaMatchesItsPublishedVector()
	{
		var tea = new TeaEncryptor();
		tea.Init(true, new BinaryPayload(new byte[16]));
		var output = new byte[8];
		tea.ProcessBlock(new byte[8], 0, output, 0);
		Assert.Equal("41EA3A0A94BAA940", Convert.ToHexString(output));
	}

	[Fact]
	public void ChainingHidesRepeatedBlocksAndReverses()
	{
		byte[] iv = Convert.FromHexString("0f0e0d0c0b0a0908");
		byte[] data = new byte[24];
		var encrypt = new BlockBufferStream(new CipherFeedbackTransform(new XteaCipher()));
		encrypt.FinishStream(true, new SnapshotSource(new BinaryPayload(Key), iv));
		byte[] sealedData = Run(encrypt, data);
		Assert.NotEqual(sealedData.AsSpan(0, 8).ToArray(), sealedData.AsSpan(8, 8).ToArray());
		var decrypt = new BlockBufferStream(new CipherFeedbackTransform(new XteaCipher()));
		decrypt.FinishStream(false, new SnapshotSource(new BinaryPayload(Key), iv));
		Assert.Equal(data, Run(decrypt, sealedData));
	}

	[Fact]
	public void CiphersRefuseMissingKeysAndShortBlocks()
	{
		var tea = new TeaEncryptor();
		Assert.Contains("not initialised", Assert.Throws<InvalidOperationException>(() => tea.ProcessBlock(new byte[8], 0, new byte[8], 0)).Message);
		tea.Init(true, new BinaryPayload(Key));
		Assert.Equal("Input buffer too short", Assert.Throws<ServiceException>(() => tea.ProcessBlock(new byte[8], 4, new byte[8], 0)).Message);
		Assert.Equal("Output buffer too short", Assert.Throws<ServiceException>(() => tea.ProcessBlock(new byte[8], 0, new byte[7], 0)).Message);
		var rc5 = new Rc5Cipher();
		Assert.Contains(nameof(SnapshotSource), Assert.Throws<ArgumentException>(() => rc5.Init(true, new SnapshotSource(new BinaryPayload(Key), Key))).Message);
	}
}
