/// <summary>
/// Packs and unpacks 32-bit and 64-bit unsigned integers into byte arrays in big-endian or
/// little-endian order, whatever the byte order of the machine. Each 64-bit method splits the value
/// into two 32-bit halves and calls the 32-bit method of the same order, with the high half first
/// for big-endian and the low half first for little-endian. Overloads without an offset work from
/// index 0. No method checks bounds, so the buffer must hold at least offset plus 4 or 8 bytes, or
/// the array indexer throws.
/// </summary>
internal sealed class EndianBitConverter
{
	/// <summary>
	/// The private constructor keeps the class from being instantiated; every member is static.
	/// </summary>
	EndianBitConverter()
	{
	}

	internal static void WriteUInt32BigEndian( uint value, byte[] buffer )
	{
		// Example: 0x12345678 is written as 12 34 56 78, with the most significant byte at index
		// 0; each cast to byte keeps only the low 8 bits of the shifted value.
		buffer[ 0 ] = (byte)(value >> 24);
		buffer[ 1 ] = (byte)(value >> 16);
		buffer[ 2 ] = (byte)(value >> 8);
		buffer[ 3 ] = (byte)value;
	}

	internal static void WriteUInt32BigEndian( uint value, byte[] buffer, int offset )
	{
		buffer[ offset ] = (byte)(value >> 24);
		// Pre-increment advances offset before each write, so the bytes land at offset through
		// offset+3; offset is a value parameter, so the caller's variable is unchanged.
		buffer[ ++offset ] = (byte)(value >> 16);
		buffer[ ++offset ] = (byte)(value >> 8);
		buffer[ ++offset ] = (byte)value;
	}

	internal static uint ReadUInt32BigEndian( byte[] buffer )
	{
		// Each byte is widened to uint before it is shifted, so bit 31 can be set without passing
		// through a signed int.
		uint result = (uint)buffer[ 0 ] << 24;
		result |= (uint)buffer[ 1 ] << 16;
		result |= (uint)buffer[ 2 ] << 8;
		result |= buffer[ 3 ];
		return result;
	}

	internal static uint ReadUInt32BigEndian( byte[] buffer, int offset )
	{
		uint result = (uint)buffer[ offset ] << 24;
		result |= (uint)buffer[ ++offset ] << 16;
		result |= (uint)buffer[ ++offset ] << 8;
		result |= buffer[ ++offset ];
		return result;
	}

	internal static ulong ReadUInt64BigEndian( byte[] buffer )
	{
		uint high = ReadUInt32BigEndian( buffer );
		uint low = ReadUInt32BigEndian( buffer, 4 );
		// The high word is cast to ulong before the shift, because shifting a uint by 32 masks the
		// count to 0 and would leave the value unshifted.
		return (ulong)high << 32 | low;
	}

	internal static ulong ReadUInt64BigEndian( byte[] buffer, int offset )
	{
		uint high = ReadUInt32BigEndian( buffer, offset );
		uint low = ReadUInt32BigEndian( buffer, offset + 4 );
		return (ulong)high << 32 | low;
	}

	internal static void WriteUInt64BigEndian( ulong value, byte[] buffer )
	{
		WriteUInt32BigEndian( (uint)(value >> 32), buffer );
		WriteUInt32BigEndian( (uint)value, buffer, 4 );
	}

	internal static void WriteUInt64BigEndian( ulong value, byte[] buffer, int offset )
	{
		WriteUInt32BigEndian( (uint)(value >> 32), buffer, offset );
		WriteUInt32BigEndian( (uint)value, buffer, offset + 4 );
	}

	internal static void WriteUInt32LittleEndian( uint value, byte[] buffer )
	{
		// Little-endian puts the least significant byte first, so 0x12345678 becomes 78 56 34 12.
		buffer[ 0 ] = (byte)value;
		buffer[ 1 ] = (byte)(value >> 8);
		buffer[ 2 ] = (byte)(value >> 16);
		buffer[ 3 ] = (byte)(value >> 24);
	}

	internal static void WriteUInt32LittleEndian( uint value, byte[] buffer, int offset )
	{
		buffer[ offset ] = (byte)value;
		buffer[ ++offset ] = (byte)(value >> 8);
		buffer[ ++offset ] = (byte)(value >> 16);
		buffer[ ++offset ] = (byte)(value >> 24);
	}

	internal static uint ReadUInt32LittleEndian( byte[] buffer )
	{
		uint result = buffer[ 0 ];
		result |= (uint)buffer[ 1 ] << 8;
		result |= (uint)buffer[ 2 ] << 16;
		result |= (uint)buffer[ 3 ] << 24;
		return result;
	}

	internal static uint ReadUInt32LittleEndian( byte[] buffer, int offset )
	{
		uint result = buffer[ offset ];
		result |= (uint)buffer[ ++offset ] << 8;
		result |= (uint)buffer[ ++offset ] << 16;
		result |= (uint)buffer[ ++offset ] << 24;
		return result;
	}

	internal static ulong ReadUInt64LittleEndian( byte[] buffer )
	{
		uint low = ReadUInt32LittleEndian( buffer );
		// Bytes 4 to 7 hold the high word here, the reverse of the big-endian reader, which reads
		// the high word from bytes 0 to 3.
		uint high = ReadUInt32LittleEndian( buffer, 4 );
		return (ulong)high << 32 | low;
	}

	internal static ulong ReadUInt64LittleEndian( byte[] buffer, int offset )
	{
		uint low = ReadUInt32LittleEndian( buffer, offset );
		uint high = ReadUInt32LittleEndian( buffer, offset + 4 );
		return (ulong)high << 32 | low;
	}

	internal static void WriteUInt64LittleEndian( ulong value, byte[] buffer )
	{
		WriteUInt32LittleEndian( (uint)value, buffer );
		WriteUInt32LittleEndian( (uint)(value >> 32), buffer, 4 );
	}

	internal static void WriteUInt64LittleEndian( ulong value, byte[] buffer, int offset )
	{
		WriteUInt32LittleEndian( (uint)value, buffer, offset );
		WriteUInt32LittleEndian( (uint)(value >> 32), buffer, offset + 4 );
	}
}
