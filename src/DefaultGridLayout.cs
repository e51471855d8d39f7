/*
 * Replaces the Base64 alphabet's last two bytes and the padding byte, then rebuilds decoding.
 */
using Mineria.Network;

public sealed class DefaultGridLayout : Base64Codec2 
{

	public DefaultGridLayout ()
	{
		Base64Alphabet[Base64Alphabet.Length - 2] = 45;
		Base64Alphabet[Base64Alphabet.Length - 1] = 95;
		PaddingByte = 46;

		BuildDecodeTable ();
	}

}
