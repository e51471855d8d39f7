/// <summary>
/// Declares an encoder and decoder that is configured through Encode(bool, BinaryBase). Its
/// overloads encode a single byte, a whole array or an array range, either into a new array or into
/// a caller's buffer at an offset. Encode(int) and Decode(int) take a length and return an int.
/// </summary>
public interface IByteCodec {
    void Encode(bool forEncoding, BinaryBase parameters);
    int Encode(int length);
    int Decode(int length);
    byte[] Encode(byte value);
    int Encode(byte value, byte[] output, int outputOffset);
    byte[] Encode(byte[] input);
    byte[] Encode(byte[] input, int offset, int length);
    int Encode(byte[] input, byte[] output, int outputOffset);
    int Encode(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
    byte[] Decode(byte[] input);
    byte[] Decode(byte[] input, int offset, int length);
    int Encode(byte[] output, int outputOffset);
    int Decode(byte[] input, byte[] output, int outputOffset);
    int Decode(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
}
