using System;
using System.IO;

/// <summary>
/// Wraps another <see cref="Stream"/> and runs every byte that is read or written
/// through a checksum calculator, which also counts the bytes.
/// </summary>
public sealed class CountingStream : Stream, IDisposable
{
	/// <summary>
	/// The <see cref="Stream"/> that we are wrapping around.
	/// </summary>
	internal Stream BaseStream;
	
	/// <summary>
	/// Calculates the CRC checksum and counts the bytes that passed through the stream.
	/// </summary>
	private Crc32Calculator crc;
	
	/// <summary>
	/// The size of the stream, if known. If unknown then the field contains <value>CountingStream.UNKNOWN_SIZE</value>
	/// </summary>
	private long size = CountingStream.UNKNOWN_SIZE;
	
	/// <summary>
	/// Indicates if the wrapped stream should be left open when we dispose this object.
	/// </summary>
	private bool leaveOpen = false;
	
	/// <summary>
	/// Identifies an unknown stream size.
	/// </summary>
	private static readonly long UNKNOWN_SIZE = -99;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CountingStream"/> class.
	/// </summary>
	/// <param name="s">The stream to wrap around.</param>
	public CountingStream(Stream s) : this(true, CountingStream.UNKNOWN_SIZE, s, (Crc32Calculator)null)
	{
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CountingStream"/> class.
	/// </summary>
	/// <param name="s">The stream to wrap around.</param>
	/// <param name="leaveOpen">A value indicating if the wrapped stream should be left open.</param>
	public CountingStream(Stream s, bool leaveOpen) : this(leaveOpen, CountingStream.UNKNOWN_SIZE, s, (Crc32Calculator)null)
	{
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CountingStream"/> class.
	/// </summary>
	/// <param name="s">Wrapped stream.</param>
	/// <param name="size">The size of the wrapped stream.</param>
	public CountingStream(Stream s, long size) : this(true, size, s, (Crc32Calculator)null)
	{
		// A caller-given size must be non-negative; this check runs after the private constructor
		// has already stored it.
		if(size < 0) {
			throw new ArgumentException("size");
		}
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CountingStream"/> class.
	/// </summary>
	/// <param name="s">Wrapped stream.</param>
	/// <param name="size">The size of the wrapped stream.</param>
	/// <param name="leaveOpen">A value indicating if the wrapped stream should be left open.</param>
	public CountingStream(Stream s, long size, bool leaveOpen) : this(leaveOpen, size, s, (Crc32Calculator)null)
	{
		// Negative sizes are rejected, which also keeps the UNKNOWN_SIZE marker for the overloads
		// without a size.
		if(size < 0) {
			throw new ArgumentException("size");
		}
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CountingStream"/> class.
	/// </summary>
	/// <param name="s">Wrapped stream.</param>
	/// <param name="size">The size of the wrapped stream.</param>
	/// <param name="leaveOpen">A value indicating if the wrapped stream should be left open.</param>
	/// <param name="h">The calculator to use when computing the checksum.</param>
	public CountingStream(Stream s, long size, bool leaveOpen, Crc32Calculator h) : this(leaveOpen, size, s, h)
	{
		// Negative sizes are rejected, so only the internal path can set the unknown marker.
		if(size < 0) {
			throw new ArgumentException("size");
		}
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="leaveOpen">A value indicating if the wrapped stream should be left open.</param>
	/// <param name="size">The size of the wrapped stream.</param>
	/// <param name="s">The stream to wrap around.</param>
	/// <param name="h">The calculator to use when computing the checksum or null to create a default one.</param>
	private CountingStream(bool leaveOpen, long size, Stream s, Crc32Calculator h)
	{
		this.BaseStream = s;
		// A null calculator means a fresh default one, so the byte count starts at zero.
		this.crc = h != null ? h : new Crc32Calculator();
		this.size = size;
		this.leaveOpen = leaveOpen;
	}
	
	/// <summary>
	/// Gets the number of bytes that have passed through the stream.
	/// </summary>
	/// <output>Number of bytes processed.</output>
	public long GetTotalBytes()
	{
		// The calculator's byte count is the stream's only position record; it is also what
		// Position returns.
		return crc.GetBytesProcessed();
	}
	
	/// <summary>
	/// Gets the checksum of the bytes that have passed through the stream.
	/// </summary>
	/// <output>The checksum value.</output>
	public int GetTotalBytesAsInt()
	{
		// Despite the name, this returns the checksum, not a byte count.
		return crc.GetHashValue();
	}
	
	/// <summary>
	/// Gets a value indicating if the wrapped stream should be left open.
	/// </summary>
	/// <output>A value indicating if the wrapped stream should be left open.</output>
	public bool GetLeaveOpen()
	{
		return this.leaveOpen;
	}
	
	/// <summary>
	/// Sets a value indicating if the wrapped stream should be left open.
	/// </summary>
	/// <param name="target">A new value indicating if the wrapped stream should be left open.</param>
	public void SetLeaveOpen(bool target)
	{
		this.leaveOpen = target;
	}
	
	/// <summary>
	/// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
	/// </summary>
	/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
	/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
	/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
	/// <output>Number of bytes read from current stream and placed into <paramref cref="buffer"/></output>
	public override int Read(byte[] buffer, int offset, int count)
	{
		int length = count;
		// With a known size the read is clipped to what is left; e.g. size 100, 90 processed,
		// count 50 reads at most 10.
		if(this.size != CountingStream.UNKNOWN_SIZE) {
			// Don't read past the known end of the stream.
			if(this.crc.GetBytesProcessed() >= this.size) {
				// Reports end of stream once the known size is reached, even if the wrapped stream
				// has more.
				return 0;
			}
			long remaining = this.size - this.crc.GetBytesProcessed();
			if(remaining < count) {
				length = (int)remaining;
			}
		}
		int result = this.BaseStream.Read(buffer, offset, length);
		// Only bytes actually read go into the checksum, so zero-byte reads and end of stream
		// change nothing.
		if(result > 0) {
			crc.AppendBuffer(buffer, offset, result);
		}
		return result;
	}
	
	/// <summary>
	/// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
	/// </summary>
	/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
	/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
	/// <param name="count">The number of bytes to be written to the current stream.</param>
	public override void Write(byte[] buffer, int offset, int count)
	{
		if(count > 0) {
			// Bytes are counted before the write is passed on, so they are counted even if the
			// wrapped write throws.
			crc.AppendBuffer(buffer, offset, count);
		}
		this.BaseStream.Write(buffer, offset, count);
	}
	
	public override bool CanRead {
		get {
			return this.BaseStream.CanRead;
		}
	}
	
	public override bool CanSeek {
		get {
			// Seeking would desynchronise the running checksum and count, so it is never offered.
			return false;
		}
	}
	
	public override bool CanWrite {
		get {
			return this.BaseStream.CanWrite;
		}
	}
	
	public override void Flush()
	{
		this.BaseStream.Flush();
	}
	
	public override long Length {
		get {
			// Without a known size the wrapped stream's length is used, which may throw if it
			// cannot report one.
			if(this.size == CountingStream.UNKNOWN_SIZE) {
				return this.BaseStream.Length;
			}
			return this.size;
		}
	}
	
	public override long Position {
		get {
			return this.crc.GetBytesProcessed();
		}
		set {
			throw new NotSupportedException();
		}
	}
	
	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}
	
	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}
	
	/// <summary>
	/// Explicit Dispose goes through Close so the leave-open rule always applies.
	/// </summary>
	void IDisposable.Dispose()
	{
		this.Close();
	}
	
	public override void Close()
	{
		base.Close();
		// The wrapped stream is closed only when leaveOpen is false; the public constructors
		// without that flag leave it open.
		if(!this.leaveOpen) {
			this.BaseStream.Close();
		}
	}
}
