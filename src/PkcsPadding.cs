/// <summary>
/// Block padding where each padding byte holds the padding count.
/// </summary>
public sealed class PkcsPadding : IPayloadSerializer
{
    public void Serialize(ReseedingRandom random)
    {
    }

    public string Serialize()
    {
        return StringTable.igx(-474616943);
    }

    /// <summary>
    /// Fills the block from the start index with the padding count.
    /// </summary>
    /// <returns>The padding count.</returns>
    /// <param name="block">Block.</param>
    /// <param name="startIndex">Start index.</param>
    public int Serialize(byte[] block, int startIndex) {
        // The count is the number of bytes from startIndex to the end, cast to a byte; for
        // example, a 16-byte block with startIndex 13 gets 3, 3, 3. A gap over 255 wraps around.
        var paddingCount = (byte)(block.Length - startIndex);

        for (; startIndex < block.Length; ++startIndex) {
            block[startIndex] = paddingCount;
        }

        return paddingCount;
    }

    /// <summary>
    /// Gets the padding count.
    /// </summary>
    /// <returns>The padding count.</returns>
    /// <param name="block">Block.</param>
    /// <exception cref="ClientFailureException">If no valid padding.</exception>
    public int Serialize(byte[] block) {
        // The last byte gives the count, which must be from 1 to the block length, and every
        // trailing byte must equal it; for example, ...03 03 03 gives 3. An empty block throws
        // IndexOutOfRangeException.
        var paddingCount = (int)block[block.Length - 1];

        if (paddingCount < 1 || paddingCount > block.Length) {
            throw new ClientFailureException(StringTable.igx(-474616723));
        }

        for (var i = 1; i <= paddingCount; ++i) {
            if (block[block.Length - i] != paddingCount) {
                throw new ClientFailureException(StringTable.igx(-474616723));
            }
        }

        return paddingCount;
    }
}
