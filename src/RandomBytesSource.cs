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

		/// <summary>
		/// A pool thread counts as fast as it can while this thread samples the count after short
		/// sleeps; scheduling jitter makes the samples unpredictable. With flag set each sample
		/// gives a whole byte, otherwise only its lowest bit.
		/// </summary>
		public byte[] Generate(Int32 length, Boolean flag)
		{
			m_Length = 0;
			m_Flag = false;
			byte[] result = new byte[length];
			System.Threading.ThreadPool.QueueUserWorkItem(Count);
			int last = 0;
			int samples = flag ? length : length * 8;
			for (int i = 0; i < samples; i++)
			{
				while (m_Length == last)
					System.Threading.Thread.Sleep(1);
				last = m_Length;
				if (flag)
					result[i] = (byte)last;
				else
					result[i / 8] = (byte)((result[i / 8] << 1) | (last & 1));
			}
			m_Flag = true;
			return result;
		}

		private void Count(object state)
		{
			while (!m_Flag)
				m_Length++;
		}
	}
}
