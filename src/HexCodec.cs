/*
 * Converts bytes to and from two-digit text using the HexDigits table and its inverse, HexValues.
 * Write(byte[]...) emits two digit bytes per input byte, high nibble first; Read and Write(string)
 * go the other way, skipping whitespace between digits and trimming it at the end, and write one
 * byte per digit pair.
 */
using System.IO;

public sealed class HexCodec : IStreamCodec {

	private static readonly byte[] HexDigits;
	internal static readonly byte[] HexValues;


	static HexCodec() {
		HexDigits = new byte[] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 97, 98, 99, 100, 101, 102 };
		// The 128 entries cover only 7-bit characters; the six letters from 'A' get the same
		// values as their lowercase forms, so either case decodes alike.
		HexValues = new byte[128];
		for (int i = 0; i < HexDigits.Length; i++) {
			HexValues[HexDigits[i]] = (byte)i;
		}
		for (int i = 0; i < 6; i++) {
			HexValues['A' + i] = HexValues['a' + i];
		}
	}


	public int Write(byte[] buffer, int offset, int count, Stream stream) {
		for (int i = offset; i < offset + count; i++) {
			int value = buffer[i];
			stream.WriteByte(HexDigits[value >> 4]);
			stream.WriteByte(HexDigits[value & 15]);
		}
		// Counts output bytes, e.g. count 3 writes 6.
		return count * 2;
	}


	private bool IsWhitespace(char c) {
		return c == '\n' || c == '\r' || c == '\t' || c == ' ';
	}


	public int Read(byte[] buffer, int offset, int count, Stream stream) {
		int written = 0;
		int end = offset + count;
		while (end > offset && IsWhitespace((char)buffer[end - 1]))
			end--;

		int pos = offset;
		while (pos < end) {
			while (pos < end && IsWhitespace((char)buffer[pos]))
				pos++;
			byte high = HexValues[buffer[pos++]];
			while (pos < end && IsWhitespace((char)buffer[pos]))
				pos++;
			byte low = HexValues[buffer[pos++]];
			stream.WriteByte((byte)(high << 4 | low));
			written++;
		}
		return written;
	}


	public int Write(string text, Stream stream) {
		int written = 0;
		int end = text.Length;
		while (end > 0 && IsWhitespace(text[end - 1]))
			end--;

		int pos = 0;
		while (pos < end) {
			while (pos < end && IsWhitespace(text[pos]))
				pos++;
			byte high = HexValues[text[pos++]];
			while (pos < end && IsWhitespace(text[pos]))
				pos++;
			byte low = HexValues[text[pos++]];
			stream.WriteByte((byte)(high << 4 | low));
			written++;
		}
		return written;
	}
}
