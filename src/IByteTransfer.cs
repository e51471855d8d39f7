public interface IByteTransfer {
    /// <summary>
    /// Returns int so a value outside the byte range can mark no data.
    /// </summary>
    int Peek();
    void Push(byte value);
    void Push(byte[] buffer, int offset, int length);
    int Push(byte[] buffer, int offset);
}
