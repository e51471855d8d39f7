/*
 * Handles zero padding for payload buffers. The two-argument Serialize zero-fills from offset to
 * the end and returns how many bytes it wrote. For example, length 16 with offset 10 gives 6. The
 * one-argument form counts trailing zero bytes, so [1,2,0,0] gives 2 and an all-zero buffer gives
 * its full length.
 */
using Mineria.Utils;

public sealed class PaddedBuffer : IPayloadSerializer
{
	public PaddedBuffer(): base()
	{
		return;
	}

	public int Serialize(byte[] buffer, int offset)
	{
		int padding = buffer.Length - offset;
		while (offset < buffer.Length)
		{
			buffer[offset] = 0;
			offset = offset + 1;
		}
		return padding;
	}

	public int Serialize(byte[] buffer)
	{
		int length = buffer.Length;
		while (length > 0)
		{
			if (buffer[length - 1] != 0)
			{
				break;
			}
			length--;
		}
		return buffer.Length - length;
	}

	public string Serialize()
	{
		return StringTable.igx(-474616757);
	}

	public void Serialize(ReseedingRandom random)
	{
		return;
	}
}
