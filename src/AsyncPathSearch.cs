/*
 * Runs a jump point search on a grid one expansion per call and exposes the run as an
 * IAsyncResult. BeginMarch resets all state and seeds the open heap with the start node. Each Step
 * removes the heap's top node and either finishes with a path, when the node lies inside the
 * target rectangle, or expands it through _FindNeighbours and _Jump. Nodes come from a
 * CachedGridProvider built over the given route, and throughout, a node's x is GetX() and its y is
 * GetPriority(). Completion sets the wait handle, so callers can poll IsCompleted or block on
 * AsyncWaitHandle and then read GetPath.
 */
using Mineria.Data;
using System;
using System.Collections.Generic;
using System.Threading;

public sealed class AsyncPathSearch : DisposableObject, IMarchRequest, IAsyncResult
{
	/// <summary>
	/// Handed back unchanged through AsyncState.
	/// </summary>
	private object _State;
	private bool _IsCompleted;
	/// <summary>
	/// Created unsignaled by BeginMarch; it is set when Step finishes the search or when EndMarch
	/// is called.
	/// </summary>
	private ManualResetEvent _WaitHandle;
	private CachedGridProvider _Grid;
	private BinaryHeap<IRankedItem> _OpenList;
	/// <summary>
	/// Any cell inside this rectangle counts as reaching the goal.
	/// </summary>
	private Rectangle _Target;
	/// <summary>
	/// Reusable buffer filled by _FindNeighbours; only the first _NeighbourCount entries are valid
	/// for the current node.
	/// </summary>
	private Point[] _Neighbours;
	private int _NeighbourCount;
	/// <summary>
	/// Stays null until a goal node is reached, and remains null when the open list runs empty.
	/// </summary>
	private List<Point> _Path;

	#region Search
	/// <summary>
	/// Must be called before Step. It replaces the grid, heap and path, so one object can run a
	/// fresh search. The start node gets cost 0 through AddAmount, and SetPriority receives its
	/// heuristic distance before the node is marked open and pushed.
	/// </summary>
	public void BeginMarch (int startX, int startY, int targetX, int targetY, int targetWidth, int targetHeight, IPathRoute route, object state) {
		_IsCompleted = false;
		_State = state;
		_Grid = new CachedGridProvider(route);
		_WaitHandle = new ManualResetEvent(false);
		_OpenList = new BinaryHeap<IRankedItem>();
		_Target = new Rectangle { X = targetX, Y = targetY, Width = targetWidth, Height = targetHeight };
		// Eight slots cover the most that _FindNeighbours can add, which happens for the
		// parentless start node.
		_Neighbours = new Point[8];
		for (int i = 0; i < _Neighbours.Length; i++) {
			_Neighbours[i] = new Point();
		}
		_Path = null;

		var start = _Grid.GetNode(startX, startY);
		start.AddAmount(0);
		start.SetPriority(_Heuristic(start));
		start.Combine(Duration.Open);
		_OpenList.Insert(start);
	}

	/// <summary>
	/// Does one unit of work; call it repeatedly until IsCompleted is true. An empty open list ends
	/// the search with _Path still null, meaning no route. After completion, each further call only
	/// sets the wait handle again.
	/// </summary>
	public void Step () {
		if (!_IsCompleted) {
			if (_OpenList.Count > 0) {
				var node = _OpenList.Delete();
				node.Combine(Duration.Closed);
				// A node is closed before the goal test, so it can never be expanded twice.
				if (_Target.Contains(new Point { X = node.GetX(), Y = node.GetPriority() })) {
					_IsCompleted = true;
					_Path = _BuildPath(node);
				} else {
					_Expand(node);
				}
			} else {
				_IsCompleted = true;
			}
		}
		if (_IsCompleted) {
			_WaitHandle.Set();
		}
	}

	/// <summary>
	/// Wakes waiters without marking completion or clearing state, so IsCompleted may still be
	/// false afterwards.
	/// </summary>
	public void EndMarch () {
		_WaitHandle.Set();
	}

	public List<Point> GetPath () {
		return _Path;
	}
	#endregion

	#region IAsyncResult
	public object AsyncState {
		get { return _State; }
	}

	public WaitHandle AsyncWaitHandle {
		get { return _WaitHandle; }
	}

	public bool CompletedSynchronously {
		get { return false; }
	}

	public bool IsCompleted {
		get { return _IsCompleted; }
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// For each pruned direction, jumps to the next point of interest and relaxes it as in A*.
	/// Distance is the Chebyshev distance because straight and diagonal steps both cost 1; for
	/// example, from (2,2) to a jump point at (5,3) it is max(3,1) = 3. Closed nodes are skipped,
	/// and an open node is changed only when the new cost is lower.
	/// </summary>
	private void _Expand (IRankedItem node) {
		_FindNeighbours(node);
		for (int i = 0; i < _NeighbourCount; i++) {
			var jumpPoint = _Jump((int)_Neighbours[i].X, (int)_Neighbours[i].Y, node.GetX(), node.GetPriority());
			if (jumpPoint != null) {
				var next = _Grid.GetNode((int)jumpPoint.X, (int)jumpPoint.Y);
				if (next.GetState() != Duration.Closed) {
					int distance = Math.Max(Math.Abs(next.GetX() - node.GetX()), Math.Abs(next.GetPriority() - node.GetPriority()));
					if (next.GetState() == Duration.None || node.GetWeight() + distance < next.GetWeight()) {
						next.AddAmount(node.GetWeight() + distance);
						next.SetPriority(_Heuristic(next));
						next.Combine(node);
						// The state is read after the cost update: an unseen node is opened and
						// inserted, while an open one is re-sifted in the heap with its lower
						// cost.
						switch (next.GetState()) {
						case Duration.None:
							next.Combine(Duration.Open);
							_OpenList.Insert(next);
							break;
						case Duration.Open:
							_OpenList.Update(next);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Entries beyond the eight-slot buffer are dropped without error.
	/// </summary>
	private void _AddNeighbour (int x, int y) {
		if (_NeighbourCount < _Neighbours.Length) {
			_Neighbours[_NeighbourCount].X = x;
			_Neighbours[_NeighbourCount].Y = y;
			_NeighbourCount++;
		}
	}

	/// <summary>
	/// Chooses which directions to explore from the direction of travel away from the parent.
	/// Natural neighbours continue that direction. Forced neighbours are added where a blocked cell
	/// beside the path opens a turn. The start node has no parent, so it tries all eight
	/// surrounding walkable cells.
	/// </summary>
	private void _FindNeighbours (IRankedItem node) {
		_NeighbourCount = 0;
		int x = node.GetX();
		int y = node.GetPriority();
		var parent = node.GetParent();
		if (parent != null) {
			// Dividing by max(|d|, 1) reduces the change to -1, 0 or 1 and avoids division by
			// zero. For example, parent (1,1) to node (4,1) gives dx = 1 and dy = 0.
			int dx = (x - parent.GetX()) / Math.Max(Math.Abs(x - parent.GetX()), 1);
			int dy = (y - parent.GetPriority()) / Math.Max(Math.Abs(y - parent.GetPriority()), 1);
			// Diagonal travel: both orthogonal components are natural neighbours. The diagonal
			// itself is kept only when one of them is open, so the path never squeezes between two
			// blocked corners.
			if (dx != 0 && dy != 0) {
				if (_Grid.IsWalkable(x, y + dy)) {
					_AddNeighbour(x, y + dy);
					if (_Grid.IsWalkable(x - dx, y + dy) && !_Grid.IsWalkable(x - dx, y)) {
						_AddNeighbour(x - dx, y + dy);
					}
				}
				if (_Grid.IsWalkable(x + dx, y)) {
					_AddNeighbour(x + dx, y);
					if (_Grid.IsWalkable(x + dx, y - dy) && !_Grid.IsWalkable(x, y - dy)) {
						_AddNeighbour(x + dx, y - dy);
					}
				}
				if (_Grid.IsWalkable(x + dx, y + dy)) {
					if (_Grid.IsWalkable(x, y + dy) || _Grid.IsWalkable(x + dx, y)) {
						_AddNeighbour(x + dx, y + dy);
					}
				}
			} else if (dx == 0) {
				// Vertical travel: a blocked cell to the left or right forces the diagonal past
				// it.
				if (_Grid.IsWalkable(x, y + dy)) {
					_AddNeighbour(x, y + dy);
					if (!_Grid.IsWalkable(x + 1, y)) {
						_AddNeighbour(x + 1, y + dy);
					}
					if (!_Grid.IsWalkable(x - 1, y)) {
						_AddNeighbour(x - 1, y + dy);
					}
				}
			} else if (_Grid.IsWalkable(x + dx, y)) {
				// Horizontal travel: a blocked cell above or below forces the diagonal past it.
				_AddNeighbour(x + dx, y);
				if (!_Grid.IsWalkable(x, y + 1)) {
					_AddNeighbour(x + dx, y + 1);
				}
				if (!_Grid.IsWalkable(x, y - 1)) {
					_AddNeighbour(x + dx, y - 1);
				}
			}
		} else {
			if (_Grid.IsWalkable(x + 1, y)) {
				_AddNeighbour(x + 1, y);
			}
			if (_Grid.IsWalkable(x - 1, y)) {
				_AddNeighbour(x - 1, y);
			}
			if (_Grid.IsWalkable(x, y + 1)) {
				_AddNeighbour(x, y + 1);
			}
			if (_Grid.IsWalkable(x, y - 1)) {
				_AddNeighbour(x, y - 1);
			}
			if (_Grid.IsWalkable(x + 1, y - 1)) {
				_AddNeighbour(x + 1, y - 1);
			}
			if (_Grid.IsWalkable(x - 1, y - 1)) {
				_AddNeighbour(x - 1, y - 1);
			}
			if (_Grid.IsWalkable(x + 1, y + 1)) {
				_AddNeighbour(x + 1, y + 1);
			}
			if (_Grid.IsWalkable(x - 1, y + 1)) {
				_AddNeighbour(x - 1, y + 1);
			}
		}
	}

	/// <summary>
	/// Walks from (x,y) away from its parent and returns the first cell worth opening, or null once
	/// it reaches an unwalkable cell. A cell qualifies when it is inside the target or has a forced
	/// neighbour. During diagonal travel it also qualifies when a straight jump from it finds such
	/// a cell. Each step recurses one cell further, so recursion depth grows with the length of the
	/// jump.
	/// </summary>
	private Point _Jump (int x, int y, int parentX, int parentY) {
		Point result = null;
		int dx = (x - parentX) / Math.Max(Math.Abs(x - parentX), 1);
		int dy = (y - parentY) / Math.Max(Math.Abs(y - parentY), 1);
		if (_Grid.IsWalkable(x, y)) {
			var point = new Point { X = x, Y = y };
			if (_Target.Contains(point)) {
				result = point;
			} else {
				// These checks mirror the forced-neighbour rules in _FindNeighbours, so every stop
				// made here gets the matching extra directions there.
				if (dx != 0 && dy != 0) {
					if (_Grid.IsWalkable(x - dx, y + dy) && !_Grid.IsWalkable(x - dx, y) || _Grid.IsWalkable(x + dx, y - dy) && !_Grid.IsWalkable(x, y - dy)) {
						result = point;
					}
				} else if (dx != 0) {
					if (_Grid.IsWalkable(x + dx, y + 1) && !_Grid.IsWalkable(x, y + 1) || _Grid.IsWalkable(x + dx, y - 1) && !_Grid.IsWalkable(x, y - 1)) {
						result = point;
					}
				} else if (_Grid.IsWalkable(x + 1, y + dy) && !_Grid.IsWalkable(x + 1, y) || _Grid.IsWalkable(x - 1, y + dy) && !_Grid.IsWalkable(x - 1, y)) {
					result = point;
				}
				if (result == null) {
					if (dx != 0 && dy != 0) {
						// A diagonal cell must become a stop when a straight probe along either
						// axis finds a jump point, so the turn can be taken from it.
						if (_Jump(x + dx, y, x, y) != null || _Jump(x, y + dy, x, y) != null) {
							result = point;
						}
					}
					// Continues one cell further in the same direction. For a straight move, the
					// second test is always true because (x,y) is walkable; for a diagonal move,
					// it applies the same corner rule as _FindNeighbours.
					if (result == null && _Grid.IsWalkable(x + dx, y + dy)) {
						if (_Grid.IsWalkable(x + dx, y) || _Grid.IsWalkable(x, y + dy)) {
							result = _Jump(x + dx, y + dy, x, y);
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Chebyshev distance to the nearest edge of the target rectangle, and 0 inside it. For
	/// example, node (10,3) with xMin 4, xMax 6, yMin 0 and yMax 8 gives distanceX = 4 and
	/// distanceY = 0, so the result is 4.
	/// </summary>
	private int _Heuristic (IRankedItem node) {
		int distanceX = 0;
		if (node.GetX() < _Target.xMin) {
			distanceX = (int)(_Target.xMin - node.GetX());
		} else if (node.GetX() > _Target.xMax) {
			distanceX = (int)(node.GetX() - _Target.xMax);
		}
		int distanceY = 0;
		if (node.GetPriority() < _Target.yMin) {
			distanceY = (int)(_Target.yMin - node.GetPriority());
		} else if (node.GetPriority() > _Target.yMax) {
			distanceY = (int)(node.GetPriority() - _Target.yMax);
		}
		return Math.Max(distanceX, distanceY);
	}

	/// <summary>
	/// Follows parent links back to the start and inserts at the front, so the list runs from start
	/// to goal. The points are the expanded jump points, not every cell in between.
	/// </summary>
	private List<Point> _BuildPath (IRankedItem node) {
		var path = new List<Point>();
		for (; node != null; node = node.GetParent()) {
			path.Insert(0, new Point { X = node.GetX(), Y = node.GetPriority() });
		}
		return path;
	}
	#endregion

	#region Dispose Handling
	/// <summary>
	/// Nulls the handle after closing it so a repeated dispose skips it; the heap and grid are
	/// released through ResourceHelper.
	/// </summary>
	protected override void _DisposeInternal () {
		_State = null;
		if (_WaitHandle != null) {
			_WaitHandle.Close();
			_WaitHandle = null;
		}
		ResourceHelper.DestroyAndClear(ref _OpenList);
		ResourceHelper.DestroyAndClear(ref _Grid);
	}
	#endregion
}
