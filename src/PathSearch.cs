/*
 * Finds a grid path to a target rectangle with an A* search that skips along straight and diagonal
 * runs in the manner of jump point search, doing one node per Step call. BeginMarch builds a fresh
 * CachedGridProvider and open heap and seeds the start node. Each Step pops the best node and
 * closes it, then either finishes, if the node lies in the target, or expands it through
 * FindNeighbours and Jump. Jump stops at forced neighbours, at changes in cell cost and at the
 * target. When the search ends, the wait handle is set, and GetPath returns the start-to-end
 * points, or null if the open list ran dry.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Mineria.Data;

using UnityEngine;

/// <summary>
/// Implements IAsyncResult so a caller can drive Step in a loop and poll IsCompleted or wait on
/// AsyncWaitHandle. BeginMarch must run before Step because it creates every piece of search state.
/// </summary>
public sealed class PathSearch : DisposableObject, IMarchRequest, IAsyncResult
{
    #region Members
    private object asyncState;
    private bool completed;
    private ManualResetEvent waitHandle;

    private CachedGridProvider grid;
    private BinaryHeap<IRankedItem> openList;

    private Rectangle target;
    /// <summary>
    /// Eight reusable points that FindNeighbours overwrites for each expansion; only the first
    /// neighbourCount entries are valid.
    /// </summary>
    private Point[] neighbours;
    private int neighbourCount;

    /// <summary>
    /// Null until Step reaches the target; it stays null when the search fails.
    /// </summary>
    private List<Point> path;
    #endregion

    #region IAsyncResult Implementation
    public object AsyncState
    {
        get
        {
            return this.asyncState;
        }
    }

    public WaitHandle AsyncWaitHandle
    {
        get
        {
            return this.waitHandle;
        }
    }

    public bool CompletedSynchronously
    {
        // Always false, because the work happens across separate Step calls rather than inside
        // BeginMarch.
        get
        {
            return false;
        }
    }

    public bool IsCompleted
    {
        get
        {
            return this.completed;
        }
    }
    #endregion

    public PathSearch()
    {

    }

    /// <summary>
    /// Replaces the grid, heap, target and handle on every call, so one instance can be reused for
    /// a new search. The start node enters the open list with zero accumulated amount.
    /// </summary>
    public void BeginMarch(int startX, int startY, int targetX, int targetY, int targetWidth, int targetHeight, IPathRoute route, object state)
    {
        completed = false;
        asyncState = state;

        grid = new CachedGridProvider(route);
        waitHandle = new ManualResetEvent(false);

        openList = new BinaryHeap<IRankedItem>();

        target = new Rectangle() { X = targetX, Y = targetY, Width = targetWidth, Height = targetHeight };

        // Eight slots cover the largest set FindNeighbours can produce, the parentless case that
        // checks all eight surrounding cells.
        neighbours = new Point[8];
        for(int i = 0; i < neighbours.Length; ++i)
        {
            neighbours[i] = new Point();
        }
        path = null;

        var start = grid.GetNode(startX, startY);
        start.AddAmount(0);
        start.SetPriority(Heuristic(start));
        start.Combine(Duration.Open);
        openList.Insert(start);
    }

    /// <summary>
    /// Does at most one pop and expansion per call. After completion, further calls do nothing
    /// except set the handle again.
    /// </summary>
    public void Step()
    {
        if(!completed)
        {
            if(openList.Count > 0)
            {
                var node = openList.Delete();
                node.Combine(Duration.Closed);

                // Throughout this class a node's GetPriority value is read as its y coordinate,
                // alongside GetX for x.
                var position = new Point() { X = node.GetX(), Y = node.GetPriority() };
                if(target.Contains(position))
                {
                    completed = true;
                    path = BuildPath(node);
                }
                else
                {
                    Expand(node);
                }
            }
            else
            {
                // An empty open list means the target could not be reached; path stays null, yet
                // the search still counts as completed.
                completed = true;
            }
        }
        if(completed)
        {
            waitHandle.Set();
        }
    }

    /// <summary>
    /// Signals the handle without setting completed, so waiters are released when a search is
    /// abandoned while IsCompleted can still read false.
    /// </summary>
    public void EndMarch()
    {
        waitHandle.Set();
    }

    public List<Point> GetPath()
    {
        return this.path;
    }

    private void Expand(IRankedItem node)
    {
        this.FindNeighbours(node);
        for(int i = 0; i < neighbourCount; ++i)
        {
            // num starts at zero for every neighbour and collects the step and cell costs Jump
            // walks through to reach the jump point.
            int num = 0;
            Point jumpPoint = this.Jump((int)this.neighbours[i].X, (int)this.neighbours[i].Y, node.GetX(), node.GetPriority(), ref num);
            if(jumpPoint != null)
            {
                IRankedItem next = this.grid.GetNode((int)jumpPoint.X, (int)jumpPoint.Y);
                if(next.GetState() != Duration.Closed)
                {
                    // A node is updated when it has never been opened, or when reaching it through
                    // this node costs less than its current weight. Closed nodes are never
                    // revisited.
                    if(next.GetState() == Duration.None || node.GetWeight() + num < next.GetWeight())
                    {
                        next.AddAmount(node.GetWeight() + num);
                        next.SetPriority(this.Heuristic(next));
                        next.Combine(node);
                        // The switch reads the state before any change, so a fresh node is marked
                        // Open and inserted, while an already open one only has its heap position
                        // refreshed.
                        switch(next.GetState())
                        {
                            case Duration.None:
                                next.Combine(Duration.Open);
                                this.openList.Insert(next);
                                break;
                            case Duration.Open:
                                this.openList.Update(next);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once all eight slots are used, any further neighbour is dropped without notice.
    /// </summary>
    private void AddNeighbour(int x, int y)
    {
        if(neighbourCount < neighbours.Length)
        {
            neighbours[neighbourCount].X = x;
            neighbours[neighbourCount].Y = y;
            neighbourCount++;
        }
    }

    /// <summary>
    /// Prunes candidates by the direction of travel from the parent. A node with a parent only gets
    /// the cells ahead plus the forced neighbours; the start node gets every walkable surrounding
    /// cell.
    /// </summary>
    private void FindNeighbours(IRankedItem node)
    {
        neighbourCount = 0;
        int x = node.GetX();
        int y = node.GetPriority();
        if(node.GetParent() != null)
        {
            // Dividing by the absolute difference, floored at 1, reduces the offset to -1, 0 or 1:
            // an offset of 5 gives 5/5 = 1, and 0 gives 0/1 = 0.
            int dx = (x - node.GetParent().GetX()) / Math.Max(Math.Abs(x - node.GetParent().GetX()), 1);
            int dy = (y - node.GetParent().GetPriority()) / Math.Max(Math.Abs(y - node.GetParent().GetPriority()), 1);
            // Diagonal travel: the two straight components come first, then the diagonal itself.
            if(dx != 0 && dy != 0)
            {
                bool flag = this.grid.IsWalkable(x, y + dy);
                if(flag)
                {
                    this.AddNeighbour(x, y + dy);
                    // A side cell that costs more than the current one makes the cell diagonally
                    // beyond it a forced neighbour, the cost-based counterpart of an obstacle
                    // check.
                    if(this.grid.IsWalkable(x - dx, y + dy) && this.grid.GetCost(x - dx, y) > this.grid.GetCost(x, y))
                    {
                        this.AddNeighbour(x - dx, y + dy);
                    }
                }
                bool flag2 = this.grid.IsWalkable(x + dx, y);
                if(flag2)
                {
                    this.AddNeighbour(x + dx, y);
                    if(this.grid.IsWalkable(x + dx, y - dy) && this.grid.GetCost(x, y - dy) > this.grid.GetCost(x, y))
                    {
                        this.AddNeighbour(x + dx, y - dy);
                    }
                }
                bool flag3 = this.grid.IsWalkable(x + dx, y + dy);
                if(flag3)
                {
                    // The diagonal is added only if at least one of the two orthogonal cells is
                    // walkable, so the path never squeezes between two blocked corners.
                    if(this.grid.IsWalkable(x, y + dy) || this.grid.IsWalkable(x + dx, y))
                    {
                        this.AddNeighbour(x + dx, y + dy);
                    }
                }
            }
            else
            {
                if(dx == 0)
                {
                    bool flag4 = this.grid.IsWalkable(x, y + dy);
                    if(flag4)
                    {
                        this.AddNeighbour(x, y + dy);
                        // The side cells ahead are added without a walkability check; Jump returns
                        // null at once for any cell that cannot be walked.
                        if(this.grid.GetCost(x + 1, y) > this.grid.GetCost(x, y))
                        {
                            this.AddNeighbour(x + 1, y + dy);
                        }
                        if(this.grid.GetCost(x - 1, y) > this.grid.GetCost(x, y))
                        {
                            this.AddNeighbour(x - 1, y + dy);
                        }
                    }
                }
                else
                {
                    bool flag5 = this.grid.IsWalkable(x + dx, y);
                    if(flag5)
                    {
                        this.AddNeighbour(x + dx, y);
                        if(this.grid.GetCost(x, y + 1) > this.grid.GetCost(x, y))
                        {
                            this.AddNeighbour(x + dx, y + 1);
                        }
                        if(this.grid.GetCost(x, y - 1) > this.grid.GetCost(x, y))
                        {
                            this.AddNeighbour(x + dx, y - 1);
                        }
                    }
                }
            }
        }
        else
        {
            // No parent means this is the start node, so all eight directions are tried.
            if(this.grid.IsWalkable(x + 1, y))
            {
                this.AddNeighbour(x + 1, y);
            }
            if(this.grid.IsWalkable(x - 1, y))
            {
                this.AddNeighbour(x - 1, y);
            }
            if(this.grid.IsWalkable(x, y + 1))
            {
                this.AddNeighbour(x, y + 1);
            }
            if(this.grid.IsWalkable(x, y - 1))
            {
                this.AddNeighbour(x, y - 1);
            }
            if(this.grid.IsWalkable(x + 1, y - 1))
            {
                this.AddNeighbour(x + 1, y - 1);
            }
            if(this.grid.IsWalkable(x - 1, y - 1))
            {
                this.AddNeighbour(x - 1, y - 1);
            }
            if(this.grid.IsWalkable(x + 1, y + 1))
            {
                this.AddNeighbour(x + 1, y + 1);
            }
            if(this.grid.IsWalkable(x - 1, y + 1))
            {
                this.AddNeighbour(x - 1, y + 1);
            }
        }
    }

    /// <summary>
    /// Walks from (x, y) away from (parentX, parentY) and returns the first cell worth queuing, or
    /// null when the run hits an unwalkable cell. cost collects the step and cell costs of every
    /// cell passed.
    /// </summary>
    private Point Jump(int x, int y, int parentX, int parentY, ref int cost)
    {
        Point result = null;
        int dx = x - parentX;
        int dy = y - parentY;
        if(this.grid.IsWalkable(x, y))
        {
            var point = new Mineria.Data.Point() { X = x, Y = y };
            // The step counts as 1 for straight and diagonal moves alike. Example: moving from
            // (3,3) to (4,4) into a cell of cost 2 adds 1 + 2 = 3.
            cost += Math.Max(Math.Abs(dx), Math.Abs(dy)) + this.grid.GetCost(x, y);
            if(this.target.Contains(point))
            {
                result = point;
            }
            else
            {
                // A cell is a jump point if a side cell is costlier than it and the cell ahead of
                // that side is walkable, mirroring the forced-neighbour rules in FindNeighbours.
                if(dx != 0 && dy != 0)
                {
                    bool flag = this.grid.IsWalkable(x - dx, y + dy) && this.grid.GetCost(x - dx, y) > this.grid.GetCost(x, y);
                    if(flag || (this.grid.IsWalkable(x + dx, y - dy) && this.grid.GetCost(x, y - dy) > this.grid.GetCost(x, y)))
                    {
                        result = point;
                    }
                }
                else
                {
                    if(dx != 0)
                    {
                        bool flag2 = this.grid.IsWalkable(x + dx, y + 1) && this.grid.GetCost(x, y + 1) > this.grid.GetCost(x, y);
                        if(flag2 || (this.grid.IsWalkable(x + dx, y - 1) && this.grid.GetCost(x, y - 1) > this.grid.GetCost(x, y)))
                        {
                            result = point;
                        }
                    }
                    else
                    {
                        bool flag3 = this.grid.IsWalkable(x + 1, y + dy) && this.grid.GetCost(x + 1, y) > this.grid.GetCost(x, y);
                        if(flag3 || (this.grid.IsWalkable(x - 1, y + dy) && this.grid.GetCost(x - 1, y) > this.grid.GetCost(x, y)))
                        {
                            result = point;
                        }
                    }
                }
                if(result == null)
                {
                    // On a diagonal, the cell also counts as a jump point if a straight run along
                    // either axis finds one. Those probes use the throwaway num3, so their cost is
                    // not charged to this path.
                    if(dx != 0 && dy != 0)
                    {
                        int num3 = 0;
                        if(this.Jump(x + dx, y, x, y, ref num3) != null || this.Jump(x, y + dy, x, y, ref num3) != null)
                        {
                            result = point;
                        }
                    }
                    if(result == null)
                    {
                        // The run stops wherever the next diagonal cell has a different cost, so
                        // each stretch a path skips over has a uniform cost.
                        bool flag4 = this.grid.GetCost(x, y) != this.grid.GetCost(x + dx, y + dy);
                        if(flag4)
                        {
                            result = point;
                        }
                        else
                        {
                            bool flag5 = this.grid.IsWalkable(x + dx, y + dy);
                            if(flag5)
                            {
                                // The search continues only past an open corner, and cost is
                                // passed by ref so the total keeps growing across the recursive
                                // steps.
                                bool flag6 = this.grid.IsWalkable(x + dx, y) || this.grid.IsWalkable(x, y + dy);
                                if(flag6)
                                {
                                    result = this.Jump(x + dx, y + dy, x, y, ref cost);
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the larger of the x and y gaps to the target rectangle, 0 when inside it. Example:
    /// target x 10–12 and y 5–6 with the node at (4, 9) gives max(6, 3) = 6.
    /// </summary>
    private int Heuristic(IRankedItem node)
    {
        int val = 0;
        if(node.GetX() < this.target.xMin)
        {
            val = (int)(this.target.xMin - node.GetX());
        }
        else
        {
            if(node.GetX() > this.target.xMax)
            {
                val = (int)(node.GetX() - this.target.xMax);
            }
        }
        int val2 = 0;
        if(node.GetPriority() < this.target.yMin)
        {
            val2 = (int)(this.target.yMin - node.GetPriority());
        }
        else
        {
            if(node.GetPriority() > this.target.yMax)
            {
                val2 = (int)(node.GetPriority() - this.target.yMax);
            }
        }
        return Math.Max(val, val2);
    }

    /// <summary>
    /// Follows GetParent links back from the reached node and inserts each point at the front, so
    /// the list runs from start to target.
    /// </summary>
    private List<Point> BuildPath(IRankedItem node)
    {
        List<Point> list = new List<Point>();
        while(node != null)
        {
            list.Insert(0, new Mineria.Data.Point() { X = node.GetX(), Y = node.GetPriority() });
            node = node.GetParent();
        }
        return list;
    }

    /// <summary>
    /// Closes the wait handle and releases the heap and grid, so the instance needs a new
    /// BeginMarch before it can be used again.
    /// </summary>
    protected override void _DisposeInternal()
    {
        asyncState = null;
        if(waitHandle != null)
        {
            this.waitHandle.Close();
            waitHandle = null;
        }
        ResourceHelper.DestroyAndClear(ref this.openList);
        ResourceHelper.DestroyAndClear(ref this.grid);
    }
}
