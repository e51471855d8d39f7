/*
 * Wraps another IPathRoute and forwards passability, cost and index queries to it unchanged, while
 * keeping one pooled node per position so repeated GetNode calls for the same cell return the same
 * object. Nodes are taken from PooledHeapNode's pool on first request and handed back to that pool
 * when the provider is disposed.
 */
using Mineria.Data;
using SH.Model;
using System.Collections.Generic;

public sealed class CachedGridProvider : Mineria.Data.DisposableObject, IPathRoute
{
	private IPathRoute _dataScreenProvider;
	private Dictionary<int, PooledHeapNode> _tileDictionary;

	public CachedGridProvider(IPathRoute dataScreenProvider)
	{
		_dataScreenProvider = dataScreenProvider;
		_tileDictionary = new Dictionary<int, PooledHeapNode>();
	}

	public bool IsPassable(int xPosition, int yPosition)
	{
		return _dataScreenProvider.IsPassable(xPosition, yPosition);
	}

	public bool IsWalkable(int xPosition, int yPosition)
	{
		return IsPassable(xPosition, yPosition);
	}

	public int GetCost(int xPosition, int yPosition)
	{
		return _dataScreenProvider.GetCost(xPosition, yPosition);
	}

	// Get node at specific position given absolute coordinates
	public IRankedItem GetNode(int absoluteXPosition, int absoluteYPosition)
	{
		// Stays null when the position fails the bounds check, so callers get null for cells
		// outside the range.
		PooledHeapNode retval = null;

		// The cache key is y times GetStartIndex() plus x; with a start index of 10, position (3,
		// 2) uses key 23. TryGetValue only runs for in-bounds positions, and when it finds an
		// entry it fills retval, so the branch is skipped.
		if((GeometryUtil.IsInBounds(absoluteXPosition, absoluteYPosition, _dataScreenProvider.GetStartIndex(), _dataScreenProvider.GetEndIndex()))
		   && !_tileDictionary.TryGetValue(absoluteYPosition * _dataScreenProvider.GetStartIndex() + absoluteXPosition, out retval))
		{
			retval = PooledHeapNode.GetPool().Get(absoluteXPosition, absoluteYPosition);

			// Cache the value
			_tileDictionary.Add(absoluteYPosition * _dataScreenProvider.GetStartIndex() + absoluteXPosition, retval);
		}

		return retval;
	}

	public int GetStartIndex()
	{
		return _dataScreenProvider.GetStartIndex();
	}

	public int GetEndIndex()
	{
		return _dataScreenProvider.GetEndIndex();
	}

	/// <summary>
	/// Returns every cached node to the shared pool. Setting the dictionary to null makes a second
	/// dispose skip the loop, so no node is recycled twice.
	/// </summary>
	protected override void _DisposeInternal()
	{
		if (_tileDictionary != null)
		{
			foreach (var item in _tileDictionary.Values)
			{
				if (item != null)
				{
					PooledHeapNode.GetPool().Recycle(item);
				}
			}
			_tileDictionary.Clear();
			_tileDictionary = null;
		}
	}
}
