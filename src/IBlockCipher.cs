/// <summary>
/// Declares a block cipher: Init sets direction and parameters, ProcessBlock transforms one block
/// between buffers and returns an int, and Reset clears state. The default members forward alias
/// names to these core members, so an implementation only has to supply the core set.
/// </summary>
public interface IBlockCipher {
    void Init(bool forEncryption, BinaryBase parameters);
    int ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
    string AlgorithmName { get; }
    bool IsPartialBlockOkay { get; }
    int GetBlockSize();
    void Reset();
    // The names that other callers use for the members above.
    string ContentType => AlgorithmName;
    int HeaderLength() => GetBlockSize();
    void UseEncryptionHeader(bool forEncryption, BinaryBase parameters) => Init(forEncryption, parameters);
    int EncryptData(byte[] input, int inputOffset, byte[] output, int outputOffset) => ProcessBlock(input, inputOffset, output, outputOffset);
    void ResetEncryptionState() => Reset();
    /// <summary>
    /// The three overloads of this name forward, by parameter list, to GetBlockSize, Init and
    /// ProcessBlock.
    /// </summary>
    int __n76a0fbbec83b7917784f5aad() => GetBlockSize();
    void __n76a0fbbec83b7917784f5aad(bool forEncryption, BinaryBase parameters) => Init(forEncryption, parameters);
    int __n76a0fbbec83b7917784f5aad(byte[] input, int inputOffset, byte[] output, int outputOffset) => ProcessBlock(input, inputOffset, output, outputOffset);
}
