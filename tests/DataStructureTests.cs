using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

public class DataStructureTests
{
	[Fact]
	public void QueueKeepsEveryItemUnderConcurrentWritersAndReportsEmpty()
	{
		var queue = new ThreadSafeQueue<int>(new[] { -1 });
		Parallel.For(0, 4, writer =>
		{
			for (int i = 0; i < 1000; i++)
				queue.Enqueue(writer * 1000 + i);
		});
		var seen = new HashSet<int>();
		Assert.True(queue.TryDequeue(out int first));
		Assert.Equal(-1, first);
		while (queue.TryDequeue(out int item))
			Assert.True(seen.Add(item));
		Assert.Equal(4000, seen.Count);
		Assert.False(queue.TryDequeue(out int none));
		Assert.Equal(0, none);
	}
}
