/// <summary>
/// Declares block and final-block processing, each with a parameterless form and a buffer-range
/// form returning an int.
/// </summary>
public interface IBufferTransform {
    int ProcessBlock();
    int ProcessBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
    int ProcessFinalBlock();
    int ProcessFinalBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
}
