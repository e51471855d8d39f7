/// <summary>
/// Sleeps the calling thread for the time over the limit, divided by the slot value.
/// </summary>
public sealed class ThrottledDelay : ISlotIndexed
{
    /// <summary>
    /// The divisor applied to the sleep time.
    /// </summary>
    private int divisor = 1;

    /// <summary>
    /// The slot value is the divisor for the sleep time, and it starts at 1.
    /// </summary>
    public int GetSlot()
    {
        return divisor;
    }

    public void SetSlot(int value)
    {
        divisor = value;
    }

    /// <summary>
    /// Sleeps when the delta exceeds the limit.
    /// </summary>
    public void SetSlotRange(long time, int delta, int limit)
    {
        // Delay is the overshoot divided by the divisor. For example, delta 150, limit 100 and
        // divisor 2 sleeps 25 ms. A divisor of 0 throws.
        if (delta > limit) System.Threading.Thread.Sleep((delta - limit) / divisor);
    }
} // End of class: ThrottledDelay
