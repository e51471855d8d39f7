/*
 * Converts bytes to lowercase hexadecimal text in ProcessBlock and turns hex text back into bytes
 * in ProcessFinalBlock. Encoding writes two ASCII characters per byte, high nibble first, and
 * decoding reads the characters in pairs.
 */
using Mineria.Data;
using SH.Model;

public sealed class HexCodec2 : IBufferTransform
{
#region Private properties
	/// <summary>
	/// Indexed by a nibble value from 0 to 15, giving its ASCII digit.
	/// </summary>
	private static readonly byte[] _HexValMap = new byte[] {
		(byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e', (byte)'f'
	};
#endregion

	public int ProcessBlock () {
		return 2;
	}
	
	/// <summary>
	/// The caller must make room for 2 * srcLength bytes from dstOffset. For example, byte 0x3C
	/// becomes '3' followed by 'c'.
	/// </summary>
	public int ProcessBlock (byte[] src, int srcOffset, int srcLength, byte[] dest, int dstOffset) {
		var currentDstOffset = 0;
		for (int i = 0; i < srcLength; i++) {
			dest[dstOffset + currentDstOffset] = _HexValMap[(src[srcOffset] >> 4) & 0xF];
			dest[dstOffset + currentDstOffset + 1] = _HexValMap[src[srcOffset] & 0xF];
			srcOffset++;
			currentDstOffset += 2;
		}
		// the srcLen * 2 chars is written to the dest
		return 2 * srcLength;
	}

	public int ProcessFinalBlock () {
		return 1;
	}

	/// <summary>
	/// An odd srcLength drops the last character, because integer division halves the count.
	/// Characters below 'a' are read as decimal digits and the rest as a to f, so "3c" gives (3
	/// &lt;&lt; 4) + 12 = 60.
	/// </summary>
	public int ProcessFinalBlock (byte[] src, int srcOffset, int srcLength, byte[] dest, int dstOffset) {
		int dstLength = (srcLength / 2);
		for (int i = 0; i < dstLength; i++) {
			var val1 = src[srcOffset + i * 2];
			var val2 = src[srcOffset + i * 2 + 1];
			if (val1 < (byte)'a') {
				dest[dstOffset] = (byte)((val1 - (byte)'0') << 4);
			} else {
				dest[dstOffset] = (byte)((val1 - (byte)'a' + 10) << 4);
			}
			if (val2 < (byte)'a') {
				dest[dstOffset] += (byte)(val2 - (byte)'0');
			} else {
				dest[dstOffset] += (byte)(val2 - (byte)'a' + 10);
			}
			dstOffset++;
		}
		return dstLength;
	}
}
