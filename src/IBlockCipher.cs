public interface IBlockCipher {
    /// <summary>
    /// Must run before ProcessBlock; forEncryption picks the direction.
    /// </summary>
    void Init(bool forEncryption, BinaryBase parameters);
    /// <summary>
    /// Processes one block and returns the number of bytes produced.
    /// </summary>
    int ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
}
