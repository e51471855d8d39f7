/*
 * Encodes byte arrays as Base64 and decodes Base64 back to raw bytes, either returning arrays or
 * writing the result to a stream. Encoding runs Convert.ToBase64String and then
 * ByteStringConverter.StringToAscii to turn the text into bytes; decoding byte input runs
 * BytesToAscii first and then Convert.FromBase64String. The private constructor leaves only the
 * static methods in use.
 */
using UnityEngine;
using System;
using Mineria.Data;

public sealed class Base64Codec
{
	private Base64Codec()
	{
	}

	public static byte[] EncodeBytes(byte[] bytes)
	{
		string encodedString = System.Convert.ToBase64String(bytes, 0, bytes.Length);
		return ByteStringConverter.StringToAscii(encodedString);
	}

	/// <summary>
	/// Returns the length of the encoded array that was written, not the input length.
	/// </summary>
	public static int EncodeToStream(byte[] bytes, System.IO.Stream outputStream)
	{
		string encodedString = System.Convert.ToBase64String(bytes, 0, bytes.Length);
		var retval = ByteStringConverter.StringToAscii(encodedString);
		outputStream.Write(retval, 0, retval.Length);
		return retval.Length;
	}

	/// <summary>
	/// Only the slice of length bytes starting at offset is encoded, and Convert.ToBase64String
	/// throws if that slice runs past the array.
	/// </summary>
	public static int EncodeSegmentToStream(byte[] bytes, int offset, int length, System.IO.Stream outputStream)
	{
		string encodedString = System.Convert.ToBase64String(bytes, offset, length);
		var retval = ByteStringConverter.StringToAscii(encodedString);
		outputStream.Write(retval, 0, retval.Length);
		return retval.Length;
	}

	public static byte[] DecodeTransformedBytes(byte[] bytes)
	{
		string encodedString = ByteStringConverter.BytesToAscii(bytes);
		return System.Convert.FromBase64String(encodedString);
	}

	public static byte[] DecodeBase64(string encodedString)
	{
		return System.Convert.FromBase64String(encodedString);
	}

	/// <summary>
	/// Returns the decoded byte count; for example "TWFu" decodes to 3 bytes.
	/// </summary>
	public static int DecodeStringToStream(string encodedString, System.IO.Stream outputStream)
	{	
		var encodedBytes = DecodeBase64(encodedString);
		outputStream.Write(encodedBytes, 0, encodedBytes.Length);
		return encodedBytes.Length;
	}
}
