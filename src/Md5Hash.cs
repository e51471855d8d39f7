using System;

/// <summary>
/// This class implements the MD5 message-Digest algorithm in C#. 
/// </summary>
public sealed class Md5Hash
{
    /// <summary>
    /// The constructor is private because every member is static, so the class is never
    /// instantiated.
    /// </summary>
    private Md5Hash()
    {
    }

    /// <summary>
    /// Gets the MD5 hash of a string.
    /// </summary>
    /// <param name="s">The string to get the hash of.</param>
    /// <param name="e">The encoding to use to convert the string to bytes.</param>
    /// <returns>The MD5 hash.</returns>
    public static byte[] ComputeBytes(string s, System.Text.Encoding e)
    {
        if (s == null)
        {
            throw new ArgumentNullException("s", "Invalid string specified.");
        }

        if (e == null)
        {
            throw new ArgumentNullException("e", "Invalid encoding specified.");
        }

        // Different encodings give different bytes and so different hashes for the same text.
        // Callers that compare hashes must use the same encoding.
        byte[] bytes = e.GetBytes(s);
        return ComputeHash(bytes);
    } // End of method: ComputeBytes

    /// <summary>
    /// Gets the MD5 hash of a UTF-8 encoded string.
    /// </summary>
    /// <param name="s">The string to get the hash of.</param>
    /// <returns>The MD5 hash.</returns>
    public static byte[] ComputeBytes(string s)
    {
        // UTF-8 is the default encoding, so a non-ASCII string hashes the same way as on any
        // platform that uses UTF-8.
        return ComputeBytes(s, new System.Text.UTF8Encoding());
    } // End of method: ComputeBytes

    /// <summary>
    /// Gets the hash as a hexadecimal string.
    /// </summary>
    /// <param name="b">The array of bytes to get the hash of.</param>
    /// <returns>The MD5 hash as a hexadecimal string.</returns>
    public static string ToHexString(byte[] b)
    {
        if (b == null)
        {
            throw new ArgumentNullException("b", "Invalid array of bytes specified.");
        }

        // This hashes the bytes it is given. The result is the digest of b, not b written as hex.
        string hash = BitConverter.ToString(ComputeHash(b));
        // BitConverter separates bytes with dashes, and removing them leaves 32 uppercase hex
        // characters for the 16-byte digest.
        hash = hash.Replace("-", string.Empty);
        return hash;
    } // End of method: ToHexString

    /// <summary>
    /// Gets the hash as a hexadecimal string.
    /// </summary>
    /// <param name="s">The string to get the hash of.</param>
    /// <param name="e">The encoding to use to convert the string to bytes.</param>
    /// <returns>The MD5 hash as a hexadecimal string.</returns>
    public static string ComputeHexString(string s, System.Text.Encoding e)
    {
        if (s == null)
        {
            throw new ArgumentNullException("s", "Invalid string specified.");
        }

        if (e == null)
        {
            throw new ArgumentNullException("e", "Encoding specified was null.");
        }

        byte[] bytes = e.GetBytes(s);
        return ToHexString(bytes);
    } // End of method: ComputeHexString

    /// <summary>
    /// Gets the hash as a hexadecimal string.
    /// </summary>
    /// <param name="s">The string to get the hash of.</param>
    /// <returns>The MD5 hash as a hexadecimal string.</returns>
    public static string ComputeHexString(string s)
    {
        // UTF-8 is the default encoding here as well, so this matches ComputeBytes(string) on the
        // same input.
        return ComputeHexString(s, new System.Text.UTF8Encoding());
    } // End of method: ComputeHexString

    /// <summary>
    /// Performs padding and calls the various MD5 conversion methods.
    /// </summary>
    /// <param name="input">The data that we want to convert.</param>
    /// <returns>The 16 byte MD5 hash.</returns>
    public static byte[] ComputeHash(byte[] input)
    {
        if (input == null)
        {
            throw new ArgumentNullException("input", "Invalid input specified.");
        }

        // Initialize the values.
        RandomState ctx;
        ctx = new RandomState();
        // These are the standard MD5 starting values for the four state words. Any other value
        // gives a different, non-MD5 digest.
        ctx.StateA = 0x67452301;
        ctx.StateB = 0xefcdab89;
        ctx.StateC = 0x98badcfe;
        ctx.StateD = 0x10325476;

        // The loop covers whole 64-byte blocks only. For example, a 130-byte input processes
        // blocks at 0 and 64, leaving i = 128 and 2 tail bytes.
        int i = 0;
        for (; i <= input.Length - 64; i += 64)
        {
            ProcessBlock(input, ref ctx, i);
        }

        // The length is passed in bits as a long, so inputs larger than 256 MB do not overflow an
        // int. An empty input gives i = 0 and a tail of 0.
        return FinalizeBlock(input, i, input.Length - i, ctx, input.Length * 8L);
    } // End of method: ComputeHash

    /// <summary>
    /// Pads the remaining data and processes the final chunks.
    /// </summary>
    /// <param name="input">The data that needs to be processed.</param>
    /// <param name="index">The index in the data to start the processing.</param>
    /// <param name="cSize">The number of bytes remaining after the last full chunk.</param>
    /// <param name="ctx">The MD5 indermediate context.</param>
    /// <param name="totalLength">The total length of the data in bits.</param>
    /// <returns>The digests for this chunk.</returns>
    internal static byte[] FinalizeBlock(byte[] input, int index, int cSize, RandomState ctx, long totalLength)
    {

        // Contains the final padding.
        byte[] finalChunk = new byte[64];

        // Convert the total length into a byte array.
        byte[] bitLength = BitConverter.GetBytes(totalLength);

        // Copy the remaining data into the byte array.
        Array.Copy(input, index, finalChunk, 0, cSize);

        // Add the start padding.
        finalChunk[cSize] = 0x80;

        // Check if the remaining bytes actually fit in this chunk.
        if (cSize < 56)
        {
            // They fit, so simply copy in the length.
            Array.Copy(bitLength, 0, finalChunk, 56, 8);
            // With fewer than 56 tail bytes, the 0x80 marker and the 8-byte length fit in one
            // block. For example, a 2-byte tail puts 0x80 at 2 and the length at 56.
            ProcessBlock(finalChunk, ref ctx, 0);
        }
        else
        {
            // They don't fit, so process this chunk and make a new one which contains the bit length.
            ProcessBlock(finalChunk, ref ctx, 0);
            // With 56 to 63 tail bytes, the length no longer fits. One extra block of zeros
            // carrying only the length is processed.
            finalChunk = new byte[64];
            Array.Copy(bitLength, 0, finalChunk, 56, 8);
            ProcessBlock(finalChunk, ref ctx, 0);
        }

        // Get the finished digests.
        byte[] result = new byte[16];
        // BitConverter follows machine byte order, and MD5 output is little-endian. The digest is
        // only correct on little-endian hardware.
        Array.Copy(BitConverter.GetBytes(ctx.StateA), 0, result, 0, 4);
        Array.Copy(BitConverter.GetBytes(ctx.StateB), 0, result, 4, 4);
        Array.Copy(BitConverter.GetBytes(ctx.StateC), 0, result, 8, 4);
        Array.Copy(BitConverter.GetBytes(ctx.StateD), 0, result, 12, 4);

        return result;
    } // End of method: FinalizeBlock

    /// <summary>
    /// Processes the 64 bytes chunks of data passed in.
    /// </summary>
    /// <param name="data">The data that needs to be processed.</param>
    /// <param name="ctx">The MD5 indermediate context.</param>
    /// <param name="cStart">The index in the data to start the processing.</param>
    internal static void ProcessBlock(byte[] data, ref RandomState ctx, int cStart)
    {
        // Get the source bytes.
        uint[] x = _MD5ConvertDataToDWord(data, cStart);

        // Set the temp values.
        uint a = ctx.StateA;
        // The working copies start from the running state. They are added back at the end of the
        // block, so each block chains onto the previous one.
        uint b = ctx.StateB;
        uint c = ctx.StateC;
        uint d = ctx.StateD;

        // 64 Round-Robin Cycles

        // Round 1: 16 cycles.

        // First block of Round 1.
        a = _MD5Step(a, b, c, d, x[0], 7, 0xd76aa478); //  1 
        // In each step the words rotate (a, d, c, b), and the shift amounts repeat per round. The
        // order of the 64 steps and their constants must stay exactly as written.
        d = _MD5Step(d, a, b, c, x[1], 12, 0xe8c7b756); //  2 
        c = _MD5Step(c, d, a, b, x[2], 17, 0x242070db); //  3 
        b = _MD5Step(b, c, d, a, x[3], 22, 0xc1bdceee); //  4 

        // Second block of Round 1.
        a = _MD5Step(a, b, c, d, x[4], 7, 0xf57c0faf); //  5 
        d = _MD5Step(d, a, b, c, x[5], 12, 0x4787c62a); //  6 
        c = _MD5Step(c, d, a, b, x[6], 17, 0xa8304613); //  7 
        b = _MD5Step(b, c, d, a, x[7], 22, 0xfd469501); //  8 

        // Third block of Round 1.
        a = _MD5Step(a, b, c, d, x[8], 7, 0x698098d8); //  9 
        d = _MD5Step(d, a, b, c, x[9], 12, 0x8b44f7af); //  10
        c = _MD5Step(c, d, a, b, x[10], 17, 0xffff5bb1); //  11
        b = _MD5Step(b, c, d, a, x[11], 22, 0x895cd7be); //  12

        // Fourth block of Round 1.
        a = _MD5Step(a, b, c, d, x[12], 7, 0x6b901122); //  13
        d = _MD5Step(d, a, b, c, x[13], 12, 0xfd987193); //  14
        c = _MD5Step(c, d, a, b, x[14], 17, 0xa679438e); //  15
        b = _MD5Step(b, c, d, a, x[15], 22, 0x49b40821); //  16

        // Round 2: Next 16 cycles.

        // First block of Round 2.
        a = _MD5StepOne(a, b, c, d, x[1], 5, 0xf61e2562); //  17
        d = _MD5StepOne(d, a, b, c, x[6], 9, 0xc040b340); //  18
        c = _MD5StepOne(c, d, a, b, x[11], 14, 0x265e5a51); //  19
        b = _MD5StepOne(b, c, d, a, x[0], 20, 0xe9b6c7aa); //  20

        // Second block of Round 2.
        a = _MD5StepOne(a, b, c, d, x[5], 5, 0xd62f105d); //  21
        d = _MD5StepOne(d, a, b, c, x[10], 9, 0x2441453); //  22
        c = _MD5StepOne(c, d, a, b, x[15], 14, 0xd8a1e681); //  23
        b = _MD5StepOne(b, c, d, a, x[4], 20, 0xe7d3fbc8); //  24

        // Third block of Round 2.
        a = _MD5StepOne(a, b, c, d, x[9], 5, 0x21e1cde6); //  25
        d = _MD5StepOne(d, a, b, c, x[14], 9, 0xc33707d6); //  26
        c = _MD5StepOne(c, d, a, b, x[3], 14, 0xf4d50d87); //  27
        b = _MD5StepOne(b, c, d, a, x[8], 20, 0x455a14ed); //  28

        // Fourth block of round 2.
        a = _MD5StepOne(a, b, c, d, x[13], 5, 0xa9e3e905); //  29
        d = _MD5StepOne(d, a, b, c, x[2], 9, 0xfcefa3f8); //  30
        c = _MD5StepOne(c, d, a, b, x[7], 14, 0x676f02d9); //  31
        b = _MD5StepOne(b, c, d, a, x[12], 20, 0x8d2a4c8a); //  32

        // Round 3: Next 16 cycles.

        // First block of Round 3.
        a = _MD5StepTwo(a, b, c, d, x[5], 4, 0xfffa3942); //  33
        d = _MD5StepTwo(d, a, b, c, x[8], 11, 0x8771f681); //  34
        c = _MD5StepTwo(c, d, a, b, x[11], 16, 0x6d9d6122); //  35
        b = _MD5StepTwo(b, c, d, a, x[14], 23, 0xfde5380c); //  36

        // Second block of Round 3.
        a = _MD5StepTwo(a, b, c, d, x[1], 4, 0xa4beea44); //  37
        d = _MD5StepTwo(d, a, b, c, x[4], 11, 0x4bdecfa9); //  38
        c = _MD5StepTwo(c, d, a, b, x[7], 16, 0xf6bb4b60); //  39
        b = _MD5StepTwo(b, c, d, a, x[10], 23, 0xbebfbc70); //  40

        // Third block of round 3.
        a = _MD5StepTwo(a, b, c, d, x[13], 4, 0x289b7ec6); //  41
        d = _MD5StepTwo(d, a, b, c, x[0], 11, 0xeaa127fa); //  42
        c = _MD5StepTwo(c, d, a, b, x[3], 16, 0xd4ef3085); //  43
        b = _MD5StepTwo(b, c, d, a, x[6], 23, 0x4881d05); //  44

        // Fourth block of round 3.
        a = _MD5StepTwo(a, b, c, d, x[9], 4, 0xd9d4d039); //  45
        d = _MD5StepTwo(d, a, b, c, x[12], 11, 0xe6db99e5); //  46
        c = _MD5StepTwo(c, d, a, b, x[15], 16, 0x1fa27cf8); //  47
        b = _MD5StepTwo(b, c, d, a, x[2], 23, 0xc4ac5665); //  48

        // Round 4: Final 16 cycles.

        // First block of Round 4.
        a = _MD5StepThree(a, b, c, d, x[0], 6, 0xf4292244); //  49
        d = _MD5StepThree(d, a, b, c, x[7], 10, 0x432aff97); //  50
        c = _MD5StepThree(c, d, a, b, x[14], 15, 0xab9423a7); //  51
        b = _MD5StepThree(b, c, d, a, x[5], 21, 0xfc93a039); //  52

        // Second block of Round 4.
        a = _MD5StepThree(a, b, c, d, x[12], 6, 0x655b59c3); //  53
        d = _MD5StepThree(d, a, b, c, x[3], 10, 0x8f0ccc92); //  54
        c = _MD5StepThree(c, d, a, b, x[10], 15, 0xffeff47d); //  55
        b = _MD5StepThree(b, c, d, a, x[1], 21, 0x85845dd1); //  56

        // Third block of Round 4.
        a = _MD5StepThree(a, b, c, d, x[8], 6, 0x6fa87e4f); //  57
        d = _MD5StepThree(d, a, b, c, x[15], 10, 0xfe2ce6e0); //  58
        c = _MD5StepThree(c, d, a, b, x[6], 15, 0xa3014314); //  59
        b = _MD5StepThree(b, c, d, a, x[13], 21, 0x4e0811a1); //  60

        // Fourth blockof Round 4.
        a = _MD5StepThree(a, b, c, d, x[4], 6, 0xf7537e82); //  61
        d = _MD5StepThree(d, a, b, c, x[11], 10, 0xbd3af235); //  62
        c = _MD5StepThree(c, d, a, b, x[2], 15, 0x2ad7d2bb); //  63
        b = _MD5StepThree(b, c, d, a, x[9], 21, 0xeb86d391); //  64

        // Add to the digest values.
        ctx.StateA = a + ctx.StateA;
        ctx.StateB = b + ctx.StateB;
        ctx.StateC = c + ctx.StateC;
        ctx.StateD = d + ctx.StateD;
    } // End of method: ProcessBlock

    /// <summary>
    /// First Round Operation.
    /// </summary>
    /// <param name="a">parameter a</param>
    /// <param name="b">parameter b</param>
    /// <param name="c">parameter c</param>
    /// <param name="d">parameter d</param>
    /// <param name="x">parameter x</param>
    /// <param name="s">parameter s</param>
    /// <param name="ac">parameter ac</param>
    /// <returns>the step</returns>
    private static uint _MD5Step(uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        // This is F = (b AND c) OR (NOT b AND d): b picks c's bit where set, d's bit otherwise.
        return b + _MD5CycleLeft(a + (b & c | ~b & d) + x + ac, s);
    } // End of method: _MD5Step

    /// <summary>
    /// Second Round Operation.
    /// </summary>
    /// <param name="a">parameter a</param>
    /// <param name="b">parameter b</param>
    /// <param name="c">parameter c</param>
    /// <param name="d">parameter d</param>
    /// <param name="x">parameter x</param>
    /// <param name="s">parameter s</param>
    /// <param name="ac">parameter ac</param>
    /// <returns>the step</returns>
    private static uint _MD5StepOne(uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        // This is G = (b AND d) OR (c AND NOT d): d picks between b and c.
        return b + _MD5CycleLeft(a + (b & d | c & ~d) + x + ac, s);
    } // End of method: _MD5StepOne

    /// <summary>
    /// Third Round Operation.
    /// </summary>
    /// <param name="a">parameter a</param>
    /// <param name="b">parameter b</param>
    /// <param name="c">parameter c</param>
    /// <param name="d">parameter d</param>
    /// <param name="x">parameter x</param>
    /// <param name="s">parameter s</param>
    /// <param name="ac">parameter ac</param>
    /// <returns>the step</returns>
    private static uint _MD5StepTwo(uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        // This is H, the XOR of all three words.
        return b + _MD5CycleLeft(a + (b ^ c ^ d) + x + ac, s);
    } // End of method: _MD5StepTwo

    /// <summary>
    /// Fourth Round Operation.
    /// </summary>
    /// <param name="a">parameter a</param>
    /// <param name="b">parameter b</param>
    /// <param name="c">parameter c</param>
    /// <param name="d">parameter d</param>
    /// <param name="x">parameter x</param>
    /// <param name="s">parameter s</param>
    /// <param name="ac">parameter ac</param>
    /// <returns>the step</returns>
    private static uint _MD5StepThree(uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        // This is I = c XOR (b OR NOT d).
        return b + _MD5CycleLeft(a + (c ^ (b | ~d)) + x + ac, s);
    } // End of method: _MD5StepThree

    /// <summary>
    /// Rotates a 32 bit word left by n bits.
    /// </summary>
    /// <param name="x">The integer that needs to be changed.</param>
    /// <param name="n">The number of bits to move.</param>
    /// <returns>The resulting integer.</returns>
    private static uint _MD5CycleLeft(uint x, int n)
    {
        // This is only valid for n between 1 and 31. C# masks uint shift counts to 5 bits, so n =
        // 0 would give x | x, not a rotate.
        return (((x) << (n)) | ((x) >> (32 - (n))));
    } // End of method: _MD5CycleLeft

    /// <summary>
    /// Converts a 64 byte array to an array of 16 unsigned integers.
    /// </summary>
    /// <param name="data">The array of bytes to convert.</param>
    /// <param name="sIndex">The index to start the conversion at.</param>
    /// <returns>The resulting array of uints.</returns>
    private static uint[] _MD5ConvertDataToDWord(byte[] data, int sIndex)
    {
        // Check for bad data.
        if (data == null)
        {
            throw new ArgumentNullException("data", "Invalid data specified to convert.");
        }

        // Create the integer array that we will fill in.
        uint[] x = new uint[16];

        // Go through and convert each integer.
        for (int i = 0; i < 16; i++)
        {
            // Bytes are read little-endian. For example, bytes 01 02 03 04 become 0x04030201.
            // sIndex + 63 must be inside data.
            x[i] = data[sIndex + i * 4];
            x[i] += (uint)data[sIndex + i * 4 + 1] << 8;
            x[i] += (uint)data[sIndex + i * 4 + 2] << 16;
            x[i] += (uint)data[sIndex + i * 4 + 3] << 24;
        }

        // Return the result.
        return x;
    } // End of method: _MD5ConvertDataToDWord
} // End of class: Md5Hash
