/// <summary>
/// Subclasses Sha512Algorithm with its own algorithm name and its own initial hash words, set in
/// Reset, while keeping the 64-byte digest size. Push finishes the hash and writes the eight 64-bit
/// state words in big-endian order, 64 bytes starting at startOffset. It then resets, so the same
/// instance can hash new input at once. The copy constructor passes the other instance to the base
/// constructor.
/// </summary>
public sealed class RandomStateBlock : Sha512Algorithm
{
    public RandomStateBlock()
    {
    }

    public RandomStateBlock(RandomStateBlock copy) : base(copy)
    {
    }

    public override string GetAlgorithmName()
    {
        return "SHPlayerCenter";
    }

    public override int GetDigestSize()
    {
        return 0x40;
    }

    public override int Push(byte[] buffer, int startOffset)
    {
        this.Finish();
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord0, buffer, startOffset);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord1, buffer, startOffset + 8);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord2, buffer, startOffset + 16);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord3, buffer, startOffset + 24);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord4, buffer, startOffset + 32);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord5, buffer, startOffset + 40);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord6, buffer, startOffset + 48);
        EndianBitConverter.WriteUInt64BigEndian(this.HashWord7, buffer, startOffset + 56);
        this.Reset();
        return 0x40;
    }

    public override void Reset()
    {
        base.Reset();
        this.HashWord0 = 7640891576956012808ul;
        this.HashWord1 = 13503953896175478587ul;
        this.HashWord2 = 4354685564936845355ul;
        this.HashWord3 = 11912009170739345137ul;
        this.HashWord4 = 5840696475078001361ul;
        this.HashWord5 = 11170449401992604703ul;
        this.HashWord6 = 2270897969802886507ul;
        this.HashWord7 = 6620516959819538809ul;
    }
}
