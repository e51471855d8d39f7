/*
 * Collects bytes into a fixed-size buffer and passes them to an IBufferTransform one full buffer
 * at a time, writing results into the caller's output array. TransformByte and TransformBytes
 * share the buffer and its fill count, so bytes left over from one call are placed ahead of the
 * next call's input; each call returns only what the transform reports writing during that call.
 */
using System;

public sealed class BlockTransformBuffer {
	internal byte[] buffer;

	internal Int32 bufferCount;

	internal IBufferTransform blockTransform;

	public  BlockTransformBuffer(
		IBufferTransform transform,
		Int32            size
	) {
		this.blockTransform = transform;
		// The size must be an exact multiple of the transform's ProcessBlock value; with a value
		// of 16, a size of 64 is accepted and 60 throws.
		if( size % transform.ProcessBlock() != 0 ) {
			throw new System.ArgumentException( (String)"buffer size must be multiple of block size" );
		}
		this.buffer = new byte[size];
	}

	public  Int32 TransformByte(
		byte   input,
		byte[] output,
		Int32  outputOffset
	) {
		Int32 written = 0;
		this.buffer[this.bufferCount++] = input;
		// Only the byte that fills the buffer triggers a transform and resets the count, so most
		// calls return 0.
		if( this.bufferCount == this.buffer.Length ) {
			written += this.blockTransform.ProcessFinalBlock( this.buffer, 0, this.buffer.Length, output, outputOffset );
			this.bufferCount = 0;
		}
		return written;
	}

	public  Int32 TransformBytes(
		byte[] input,
		Int32  inputOffset,
		Int32  length,
		byte[] output,
		Int32  outputOffset
	) {
		if( length < 0 ) {
			throw new System.ArgumentException( (String)"Can't have a negative input length!" );
		}
		Int32 written;
		written = 0;
		Int32 space;
		space = this.buffer.Length - this.bufferCount;
		// Example with a 16-byte buffer holding 10 bytes and 30 new bytes: 6 bytes complete the
		// buffer, which is flushed; 16 more go straight from input; the last 8 are kept with
		// bufferCount 8.
		if( length > space ) {
			System.Array.Copy( (System.Array)input, inputOffset, (System.Array)this.buffer, this.bufferCount, space );
			written += this.blockTransform.ProcessFinalBlock( this.buffer, 0, this.buffer.Length, output, outputOffset );
			this.bufferCount = 0;
			length -= space;
			inputOffset += space;
			outputOffset += written;
			Int32 blocks;
			// Rounds down to a whole number of buffer lengths, so this middle part can be passed
			// straight from input; it may be 0.
			blocks = length - length % this.buffer.Length;
			written += this.blockTransform.ProcessFinalBlock( input, inputOffset, blocks, output, outputOffset );
			length -= blocks;
			inputOffset += blocks;
		}
		// A tail shorter than the buffer waits for a later call and adds nothing to the returned
		// count.
		if( length != 0 ) {
			System.Array.Copy( (System.Array)input, inputOffset, (System.Array)this.buffer, this.bufferCount, length );
			this.bufferCount += length;
		}
		return written;
	}

}
