/// <summary>
/// Computes Adler-32 checksums.
/// </summary>
public sealed class Adler32
{
    /// <summary>
    /// Both sums are kept modulo 65521, so each fits in one 16-bit half of the result.
    /// </summary>
    private static readonly uint Modulus = 65521u;
    private static readonly int MaxBlock = 5552;

    public static uint Update(uint checksum, byte[] buffer, int offset, int count)
    {
        // A null buffer returns 1, the Adler-32 value of no data, whatever checksum was passed in.
        if (buffer == null)
        {
            return 1u;
        }

        // The low half is the byte sum and the high half is the sum of those sums; pass 1 to start
        // fresh.
        uint sum1 = checksum & 0xFFFFu;
        uint sum2 = (checksum >> 16) & 0xFFFFu;

        while (count > 0)
        {
            // Reduce only after as many bytes as cannot overflow the sums.
            int block = count < MaxBlock ? count : MaxBlock;
            count -= block;

            while (block > 0)
            {
                sum1 += buffer[offset++];
                sum2 += sum1;
                block--;
            }

            sum1 %= Modulus;
            sum2 %= Modulus;
        }

        return (sum2 << 16) | sum1;
    }
}
