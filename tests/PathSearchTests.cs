using System;
using System.Collections.Generic;
using Mineria.Data;
using Xunit;

public class PathSearchTests
{
	public static IEnumerable<object[]> Searches()
	{
		yield return new object[] { new Func<IMarchRequest>(() => new PathSearch()) };
		yield return new object[] { new Func<IMarchRequest>(() => new AsyncPathSearch()) };
	}

	/// <summary>
	/// A 10 x 10 grid with a wall at x = 5 from y = 0 to 7, open at the bottom.
	/// </summary>
	private static BitGrid Walled()
	{
		var grid = new BitGrid(10, 10);
		for (int y = 0; y < 8; y++)
			grid[5, y] = true;
		return grid;
	}

	private static List<Point> Run(IMarchRequest search, BitGrid grid, int fromX, int fromY, int toX, int toY)
	{
		search.BeginMarch(fromX, fromY, toX, toY, 1, 1, grid, null);
		dynamic stepper = search;
		for (int i = 0; i < 1000 && !search.IsCompleted; i++)
			stepper.Step();
		Assert.True(search.IsCompleted);
		Assert.True(search.AsyncWaitHandle.WaitOne(0));
		return stepper.GetPath();
	}

	/// <summary>
	/// Fewest king moves over walkable cells, by breadth-first search.
	/// </summary>
	private static int Shortest(BitGrid grid, int fromX, int fromY, int toX, int toY)
	{
		var distance = new Dictionary<(int, int), int> { [(fromX, fromY)] = 0 };
		var queue = new Queue<(int, int)>();
		queue.Enqueue((fromX, fromY));
		while (queue.Count > 0)
		{
			var (x, y) = queue.Dequeue();
			for (int dx = -1; dx <= 1; dx++)
				for (int dy = -1; dy <= 1; dy++)
					if (grid.IsWalkable(x + dx, y + dy) && !distance.ContainsKey((x + dx, y + dy)))
					{
						distance[(x + dx, y + dy)] = distance[(x, y)] + 1;
						queue.Enqueue((x + dx, y + dy));
					}
		}
		return distance[(toX, toY)];
	}

	[Theory]
	[MemberData(nameof(Searches))]
	public void FindsTheShortestWayRoundAWall(Func<IMarchRequest> make)
	{
		BitGrid grid = Walled();
		List<Point> path = Run(make(), grid, 2, 2, 8, 2);
		Assert.Equal((2, 2), ((int)path[0].X, (int)path[0].Y));
		Assert.Equal((8, 2), ((int)path[path.Count - 1].X, (int)path[path.Count - 1].Y));
		int moves = 0;
		for (int i = 1; i < path.Count; i++)
		{
			int x = (int)path[i - 1].X, y = (int)path[i - 1].Y;
			int dx = (int)path[i].X - x, dy = (int)path[i].Y - y;
			// Each leg is a straight or diagonal line over walkable cells.
			Assert.True(dx == 0 || dy == 0 || Math.Abs(dx) == Math.Abs(dy));
			int length = Math.Max(Math.Abs(dx), Math.Abs(dy));
			for (int s = 1; s <= length; s++)
				Assert.True(grid.IsWalkable(x + Math.Sign(dx) * s, y + Math.Sign(dy) * s));
			moves += length;
		}
		Assert.Equal(Shortest(grid, 2, 2, 8, 2), moves);
	}

	[Theory]
	[MemberData(nameof(Searches))]
	public void AWalledOffTargetEndsWithNoPath(Func<IMarchRequest> make)
	{
		BitGrid grid = Walled();
		grid[5, 8] = true;
		grid[5, 9] = true;
		Assert.Null(Run(make(), grid, 2, 2, 8, 2));
	}
}
