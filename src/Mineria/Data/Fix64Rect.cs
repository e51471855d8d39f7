/*
 * Axis-aligned rectangle stored as a center plus width and height, with edges derived on each read
 * and Y growing upward. Contains tests points with edges included, and GetIntersectPoints finds
 * where a segment crosses the four edge lines. GetIntersectSegment combines those crossings with
 * endpoint containment to clip the segment to the rectangle.
 */
using System.Linq;
using System.Collections.Generic;

namespace Mineria.Data
{
	public struct Fix64Rect
    {
        public Fix64Rect(Fix64Point pt, Fix64 w, Fix64 h)
        {
            Center = pt;
            Width = w;
            Height = h;
        }

        public Fix64 Left
        {
            get
            {
                // Edges are recomputed from Center and half the size on every read. With center
                // (0,0), width 4 and height 2, Left is -2, Right 2, Top 1 and Bottom -1.
                return Center.X - Width / (Fix64)2;
            }
        }

        public Fix64 Right
        {
            get
            {
                return Center.X + Width / (Fix64)2;
            }
        }

        /// <summary>
        /// 在这个游戏中，Y轴为坐标增长方向，所以上方刚好是坐标轴正轴
        /// </summary>
        public Fix64 Top
        {
            get
            {
                return Center.Y + Height / (Fix64)2;
            }
        }

        /// <summary>
        /// 在这个游戏中，Y轴为坐标增长方向，所以下方刚好是坐标轴负轴
        /// </summary>
        public Fix64 Bottom
        {
            get
            {
                return Center.Y - Height / (Fix64)2;
            }
        }

        /// <summary>
        /// xMin, yMin, xMax and yMax are aliases for Left, Bottom, Right and Top.
        /// </summary>
        public Fix64 xMin
        {
            get
            {
                return this.Left;
            }
        }

        public Fix64 yMin
        {
            get
            {
                return this.Bottom;
            }
        }

        public Fix64 xMax
        {
            get
            {
                return this.Right;
            }
        }

        public Fix64 yMax
        {
            get
            {
                return this.Top;
            }
        }

        public bool Contains(Fix64Point pt)
        {
            // Inclusive on all four sides, so points on an edge count as inside.
            return this.Left <= pt.X && pt.X <= this.Right && this.Bottom <= pt.Y && pt.Y <= this.Top;
        }

        /// <summary>
        /// Results come in left, right, bottom, top order, and a crossing counts only if its other
        /// coordinate falls within that edge's span. A segment passing exactly through a corner is
        /// reported once for each of the two edges meeting there. A vertical or horizontal segment
        /// gets no hit from the edges parallel to it.
        /// </summary>
        public Fix64Point[] GetIntersectPoints(Fix64Segment s)
        {
            List<Fix64Point> pts = new List<Fix64Point>();
            // 左边
            Fix64Point? pt = s.IntersectX(xMin);
            if (pt.HasValue)
            {
                if (Fix64.InRange(pt.Value.Y, yMin, yMax))
                {
                    pts.Add(pt.Value);
                }
            }
            // 右边
            pt = s.IntersectX(xMax);
            if (pt.HasValue)
            {
                if (Fix64.InRange(pt.Value.Y, yMin, yMax))
                {
                    pts.Add(pt.Value);
                }
            }
            // 下边
            pt = s.IntersectY(yMin);
            if (pt.HasValue)
            {
                if (Fix64.InRange(pt.Value.X, xMin, xMax))
                {
                    pts.Add(pt.Value);
                }
            }
            // 上边
            pt = s.IntersectY(yMax);
            if (pt.HasValue)
            {
                if (Fix64.InRange(pt.Value.X, xMin, xMax))
                {
                    pts.Add(pt.Value);
                }
            }
            return pts.ToArray();
        }

        /// <summary>
        /// Clips the segment to the rectangle. Both endpoints inside keeps it whole, and one inside
        /// joins that endpoint to the first crossing found. Neither inside needs at least two
        /// crossings and joins the first two; otherwise the result is null.
        /// </summary>
        public Fix64Segment? GetIntersectSegment(Fix64Segment s)
        {
            Fix64Segment? segInters = null;
            if (Contains(s.P1))
            {
                if (Contains(s.P2))
                {
                    segInters = new Fix64Segment(s.P1, s.P2);
                }
                else
                {
                    var pts = GetIntersectPoints(s);
                    if (pts != null && pts.Length > 0)
                    {
                        segInters = new Fix64Segment(s.P1, pts[0]);
                    }
                }
            }
            else
            {
                if (Contains(s.P2))
                {
                    var pts = GetIntersectPoints(s);
                    if (pts != null && pts.Length > 0)
                    {
                        segInters = new Fix64Segment(pts[0], s.P2);
                    }
                }
                else
                {
                    var pts = GetIntersectPoints(s);
                    if (pts != null && pts.Length > 1)
                    {
                        segInters = new Fix64Segment(pts[0], pts[1]);
                    }
                }
            }
            return segInters;
        }

        public bool IsIntersectWith(Fix64Segment s)
        {
            // Builds the full clipped segment only to test whether one exists.
            return GetIntersectSegment(s).HasValue;
        }

		public Fix64Point Center;
		public Fix64 Width;
		public Fix64 Height;
	}
}
