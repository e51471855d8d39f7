using System;

public sealed partial class RandomBytesSource
{
	public RandomBytesSource()
	{
	}

	/// <summary>
	/// Each call uses a fresh generator state, so calls share no state.
	/// </summary>
	public byte[] CreateBytes(Int32 length, Boolean flag)
	{
		return new GeneratorState().Generate(length, flag);
	}

	private sealed partial class GeneratorState
	{
		private volatile Int32 m_Length;
		private volatile Boolean m_Flag;

		public GeneratorState()
		{
		}
	}
}
