public interface IByteTransfer {
    /// <summary>
    /// Returns int so a value outside the byte range can mark no data.
    /// </summary>
    int Peek();
    // Two sets of names for the same three members, each defaulting to the other: an
    // implementation gives one set.
    string Name => GetName();
    int GetSize() => GetLength();
    void Reset() => Clear();
    string GetName() => Name;
    /// <summary>
    /// The size of the digest that Push(byte[], int) writes.
    /// </summary>
    int GetLength() => GetSize();
    void Clear() => Reset();
    int GetBlockSize() => GetSize();
    void Push(byte value);
    void Push(byte[] buffer, int offset, int length);
    int Push(byte[] buffer, int offset);
}
