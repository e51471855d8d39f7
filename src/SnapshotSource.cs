/*
 * Wraps an inner BinaryBase together with its own copy of a byte range. The constructor copies
 * length bytes starting at offset, CopyData returns a further clone of that copy, and
 * GetInnerStream returns the wrapped source.
 */
using System;

public sealed class SnapshotSource : BinaryBase
{
	private readonly BinaryBase source;
	private readonly byte[] data;
	public SnapshotSource(BinaryBase source, byte[] data) : this(source, data, 0, data.Length)
	{}
	public SnapshotSource(BinaryBase source, byte[] data, int offset, int length)
	{
		if (source == null)
		{
			throw new ArgumentNullException(StringTable.igx(-474616823));
		}
		if (data == null)
		{
			throw new ArgumentNullException(StringTable.igx(-474616828));
		}
		this.source = source;
		this.data = new byte[length];
		Array.Copy(data, offset, this.data, 0, length);
	}
	public byte[] CopyData()
	{
		return (byte[])data.Clone();
	}
	public BinaryBase GetInnerStream()
	{
		return source;
	}
}
