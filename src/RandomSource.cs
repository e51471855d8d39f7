/// <summary>
/// Seeded xorshift generator of the battle queue: the same seed gives the same sequence.
/// </summary>
public sealed class RandomSource
{
	private RandomState state;

	public RandomSource()
	{
		SetSeed(0);
	}

	/// <summary>
	/// Restarts the sequence from the seed.
	/// </summary>
	public void SetSeed(int seed)
	{
		state.StateA = (uint)seed ^ 0x6C078965u;
		state.StateB = state.StateA * 1812433253u + 1u;
		state.StateC = state.StateB * 1812433253u + 2u;
		state.StateD = state.StateC * 1812433253u + 3u;
	}

	/// <summary>
	/// Returns the next value, never negative.
	/// </summary>
	public int Next()
	{
		uint t = state.StateA ^ (state.StateA << 11);
		state.StateA = state.StateB;
		state.StateB = state.StateC;
		state.StateC = state.StateD;
		state.StateD = state.StateD ^ (state.StateD >> 19) ^ t ^ (t >> 8);
		return (int)(state.StateD & 0x7FFFFFFFu);
	}
}
