/// <summary>
/// Holds an input buffer, an output buffer and a ZStream wired to both. The output is sized at the
/// input size plus 10 bytes per started 32768-byte block: a size of 65536 gives 65536 + 3 × 10 =
/// 65566.
/// </summary>
internal sealed class CompressionBuffer
{
    public byte[] Input;
    public byte[] Output;
    public int Position;
    public int Level;
    public int Length;
    public int Remaining;
    public int Offset;
    public ZStream Encoder;

    public CompressionBuffer(int size, CompressionStrength strength, FlushOptions flush, int level)
    {
        Input = new byte[size];
        int outputSize = size + (size / 32768 + 1) * 5 * 2;
        Output = new byte[outputSize];
        Encoder = new ZStream();
        Encoder.StartInflate(strength, false);
        Encoder.OutputBuffer = Output;
        Encoder.InputBuffer = Input;
        Level = level;
    }
}
