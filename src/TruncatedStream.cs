/*
 * Wraps another IByteTransfer and shortens its output to the first _elements bytes. Input, Reset
 * and Peek pass straight through to the wrapped object.
 */
using System;
using Mineria;
using Mineria.Data;
using Mineria.Utils;
/// <summary>
/// Provides a read-only subset of a byte array.
/// </summary>
public sealed class TruncatedStream : IByteTransfer
{
    private IByteTransfer _baseArray;
    private Int32 _elements;
    public TruncatedStream(IByteTransfer baseArray, Int32 elements)
    {
        if (baseArray == null) { throw new ArgumentNullException("baseArray"); }
        // The length may not exceed the wrapped object's output size.
        if (elements > baseArray.GetSize()) { throw new ArgumentException("Invalid Array Length provided"); }
        this._baseArray = baseArray;
        this._elements = elements;
    }
    /// <summary>
    /// Reports the length in bits, e.g. 16 elements give ".Slice(128)".
    /// </summary>
    public String Name { get { return this._baseArray.Name + ".Slice(" + this._elements * 8 + ")"; } }
    public Int32 GetSize() { return this._elements; }
    public void Push(Byte binary) { this._baseArray.Push(binary); }
    public void Push(Byte[] array, Int32 offset, Int32 count) { this._baseArray.Push(array, offset, count); }
    public Int32 Push(Byte[] array, Int32 offset)
    {
        // The wrapped object writes its full output to a temporary array, and only the first
        // _elements bytes are copied out.
        Byte[] buffer = new Byte[this._baseArray.GetSize()];
        this._baseArray.Push(buffer, 0);
        Array.Copy(buffer, 0, array, offset, this._elements);
        return this._elements;
    }
    public void Reset() { this._baseArray.Reset(); }
    public Int32 Peek() { return this._baseArray.Peek(); }
}
