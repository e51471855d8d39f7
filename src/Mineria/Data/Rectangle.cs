/*
 * Models an axis-aligned rectangle in long coordinates, with X and Y as the near corner and
 * Right/Bottom at X + Width and Y + Height. The point tests treat the rectangle as half-open: the
 * left and top edges are inside, the right and bottom edges are outside. Segment clipping has two
 * paths. GetIntersectPoints finds where a SegmentF crosses each edge, and GetIntersectSegment uses
 * those crossings to build the inside part. IntersectsLine gives a yes/no answer by repeatedly
 * moving one endpoint onto the edge its outcode names. Equality and hashing compare the four
 * fields by value, and Distance measures how far a Unity Vector2 lies from the rectangle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Mineria.Data
{
    //
    // Represents the width, height, and location of a rectangle.
    //
    public class Rectangle
    {
        public Rectangle()
        {
        }

        /// <summary>
        /// Copies all four fields from rc; a null rc throws NullReferenceException when its fields
        /// are read.
        /// </summary>
        public Rectangle(Rectangle rc)
        {
            X = rc.X;
            Y = rc.Y;
            Width = rc.Width;
            Height = rc.Height;
        }

        public Rectangle(long x, long y, long w, long h)
        {
            X = x;
            Y = y;
            Width = w;
            Height = h;
        }

        [StringKey("X")]
        public long X;                 // The left edge of the Rectangle

        [StringKey("Y")]
        public long Y;                 // The top edge of the Rectangle

        /// <summary>
        /// No constructor or method checks the sign of Width or Height. Right and Bottom are plain
        /// sums, while outcode treats a zero or negative size as outside on both sides.
        /// </summary>
        [StringKey("W")]
        public long Width;             // The width of the Rectangle (default()?  zero)

        [StringKey("H")]
        public long Height;           // The height of the Rectangle (default()?  zero)

        public long Left
        {
            get { return X; }
        }

        /// <summary>
        /// This edge is exclusive for Contains: with X = 10 and Width = 5, Right is 15 and
        /// Contains(15, y) is false.
        /// </summary>
        public long Right
        {
            get { return X + Width; }
        }

        public long Top
        {
            get { return Y; }
        }

        public long Bottom
        {
            get { return Y + Height; }
        }

        public long xMin
        {
            get { return X; }
        }

        public long yMin
        {
            get { return Y; }
        }

        public long xMax
        {
            get { return X + Width; }
        }

        public long yMax
        {
            get { return Y + Height; }
        }

        /// <summary>
        /// Uses integer division, so the center rounds toward zero: X = 0, Width = 5 gives 2,
        /// whereas CenterF gives 2.5.
        /// </summary>
        public Point Center
        {
            get { return new Point(X + Width / 2, Y + Height / 2); }
        }

        public PointF CenterF
        {
            get { return new PointF(X + Width / 2f, Y + Height / 2f); }
        }

        // opcode kInSide = 0;  no clipping necessary
        const int OUT_LEFT = 1;
        /// <summary>
        /// These are outcode bits, one per side, and outcode ORs them together. A point left of and
        /// above the rectangle gets OUT_LEFT | OUT_TOP = 3, and 0 means the point is inside or on
        /// an edge.
        /// </summary>
        const int OUT_TOP = 2;
        const int OUT_RIGHT = 4;
        const int OUT_BOTTOM = 8;

        /// <summary>
        /// Mutates this instance and returns it for chaining; no new rectangle is made. For
        /// example, (1, 2, 3, 4) scaled by (2, 3) becomes (2, 6, 6, 12).
        /// </summary>
        public Rectangle Scale(int scaleX, int scaleY)
        {
            X *= scaleX;
            Y *= scaleY;
            Width *= scaleX;
            Height *= scaleY;

            return this;
        }

        // Return true if the rc's are intersect
        public bool IsOverlapped(Rectangle other)
        {
            // Edges that only touch do not count as overlap, because the tests use <= and >=. For
            // example, [0,10) and [10,20) give Right 10 <= other.Left 10, so the result is false.
            return !(Right <= other.Left ||
                     Left >= other.Right ||
                     Bottom <= other.Top ||
                     Top >= other.Bottom);
        }

        // Return true if the rc contains the point
        public bool Contains(Point pt)
        {
            // Half-open test: a point on the left or top edge is inside, but one on the right or
            // bottom edge is not.
            return (Left <= pt.X && pt.X < Right &&
                    Top <= pt.Y && pt.Y < Bottom);
        }

        // Return true if the rc contains the point
        public bool Contains(PointF pt)
        {
            // The long edges are implicitly converted to float for these comparisons.
            return (Left <= pt.X && pt.X < Right &&
                    Top <= pt.Y && pt.Y < Bottom);
        }

        /// <summary>
        /// Same half-open rule as the Point overload, applied to raw coordinates.
        /// </summary>
        public bool Contains(long x, long y)
        {
            return (Left <= x && x < Right &&
                    Top <= y && y < Bottom);
        }

        // Return true if the rc contains the rc
        public bool Contains(Rectangle rc)
        {
            // The near corner must be inside; the far edges (xMax, yMax) may lie on this
            // rectangle's right and bottom edges, so a rectangle contains itself.
            return Contains(new Point { X = rc.xMin, Y = rc.yMin }) &&
                    rc.xMax <= xMax &&
                        rc.yMax <= yMax;
        }

        // Return the intersected point between rc and s
        public PointF[] GetIntersectPoints(SegmentF s)
        {
            // Crossings are collected in the fixed order left, right, top, bottom, not in order
            // along the segment. GetIntersectSegment takes the first one or two entries from this
            // list.
            List<PointF> lstPointF = new List<PointF>();

            PointF pt = s.IntersectX(xMin);
            // IntersectX returns null when the segment is vertical or does not span xMin, so the
            // null check must come before reading pt.Y.
            if (pt != null && GeometryUtil.IsBetween(pt.Y, yMin, yMax))
            {
                lstPointF.Add(pt);
            }

            pt = s.IntersectX(xMax);
            if (pt != null && GeometryUtil.IsBetween(pt.Y, yMin, yMax))
            {
                lstPointF.Add(pt);
            }

            pt = s.IntersectY(yMin);
            if (pt != null && GeometryUtil.IsBetween(pt.X, xMin, xMax))
            {
                lstPointF.Add(pt);
            }

            pt = s.IntersectY(yMax);
            if (pt != null && GeometryUtil.IsBetween(pt.X, xMin, xMax))
            {
                lstPointF.Add(pt);
            }

            return lstPointF.ToArray();
        }

        // Return the intersected segment between rc and s
        public SegmentF GetIntersectSegment(SegmentF s)
        {
            // Stays null when no part of the segment can be built inside the rectangle.
            SegmentF segment = null;

            // There are three cases. If both endpoints are inside, the whole segment is copied. If
            // one is inside, the result runs from that endpoint to the first crossing found. If
            // neither is inside, the result runs between the first two crossings.
            if (Contains(s.P1))
            {
                if (Contains(s.P2))
                {
                    segment = new SegmentF(s.P1, s.P2);
                }
                else
                {
                    PointF[] pts = GetIntersectPoints(s);
                    if (pts != null && pts.Length > 0)
                    {
                        segment = new SegmentF(s.P1, pts[0]);
                    }
                }
            }
            else
            {
                if (Contains(s.P2))
                {
                    PointF[] pts = GetIntersectPoints(s);
                    if (pts != null && pts.Length > 0)
                    {
                        segment = new SegmentF(pts[0], s.P2);
                    }
                }
                else
                {
                    PointF[] pts = GetIntersectPoints(s);
                    // With both endpoints outside, at least two crossings are needed to form a
                    // segment; a single touching crossing yields null.
                    if (pts != null && pts.Length > 1)
                    {
                        segment = new SegmentF(pts[0], pts[1]);
                    }
                }
            }

            return segment;
        }

        // Compute the outcode for a specific point using this rectangle as the
        public int outcode(double x, double y)
        {
            // Unlike Contains, the comparisons here are strict, so a point exactly on the right or
            // bottom edge gets no bit. With X = 0 and Width = 10, x = 10 returns 0.
            int opcode = 0;

            // A zero or negative width sets both horizontal bits for every point. In
            // IntersectsLine, (out1 & out2) is then nonzero, so the method returns false.
            if (Width <= 0)
            {
                opcode |= OUT_LEFT | OUT_RIGHT;
            }
            else if (x < X)
            {
                opcode |= OUT_LEFT;
            }
            else if (x > X + Width)
            {
                opcode |= OUT_RIGHT;
            }

            if (Height <= 0)
            {
                opcode |= OUT_TOP | OUT_BOTTOM;
            }
            else if (y < Y)
            {
                opcode |= OUT_TOP;
            }
            else if (y > Y + Height)
            {
                opcode |= OUT_BOTTOM;
            }

            return opcode;
        }

        //
        // Determines if the specified line segment intersects the
        // inside area of this <code>Rectangle</code>.
        // 
        public bool IntersectsLine(double x1, double y1, double x2, double y2)
        {
            int out1, out2;
            // An end point inside the rectangle settles the answer at once; only (x1, y1) is moved
            // by the loop.
            if ((out2 = outcode(x2, y2)) == 0)
            {
                return true;
            }
            // Each pass moves (x1, y1) along the line onto the edge its outcode names, then
            // recomputes the outcode. The loop ends inside (true) or when both points lie beyond
            // the same side (false).
            while ((out1 = outcode(x1, y1)) != 0)
            {
                if ((out1 & out2) != 0)
                {
                    return false;
                }
                if ((out1 & (OUT_LEFT | OUT_RIGHT)) != 0)
                {
                    double x = X;
                    if ((out1 & OUT_RIGHT) != 0)
                    {
                        x += Width;
                    }
                    // Slides the point along the line to the vertical edge x. From (-5, 0) toward
                    // (5, 10) with X = 0, y1 becomes 0 + 5 * 10 / 10 = 5, so the point moves to
                    // (0, 5).
                    y1 += (x - x1) * (y2 - y1) / (x2 - x1);
                    x1 = x;
                }
                else
                {
                    double y = Y;
                    if ((out1 & OUT_BOTTOM) != 0)
                    {
                        y += Height;
                    }
                    // Same step for a horizontal edge, solving for x at height y.
                    x1 += (y - y1) * (x2 - x1) / (y2 - y1);
                    y1 = y;
                }
            }
            return true;
        }

        // Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        public override bool Equals(object obj)
        {
            // The as cast yields null for null or for any other type, so both cases return false.
            var other = obj as Rectangle;
            if (other != null)
            {
                return (X == other.X && Y == other.Y && Width == other.Width && Height == other.Height);
            }

            return false;
        }

        // Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so rectangles that are equal get
            // equal hashes.
            return GeometryUtil.HashAll(new object[] { X, Y, Width, Height });
        }

        // Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        public override string ToString()
        {
            // Formats as (X, Y, Width, Height), for example "(1, 2, 3, 4)".
            return string.Format("({0}, {1}, {2}, {3})", X, Y, Width, Height);
        }

        // Return true if the rc contains the point
        public bool Contains(Vector2 pt)
        {
            // Same half-open rule as the other Contains overloads, compared in float.
            return (Left <= pt.x && pt.x < Right &&
                Top <= pt.y && pt.y < Bottom);
        }

        /// <summary>
        /// Returns 0 inside the rectangle. Outside, it returns the Euclidean distance to the
        /// nearest corner when the point is beyond both ranges, otherwise the gap along one axis.
        /// For rectangle (0, 0, 10, 10), point (13, 14) gives distance to (10, 10) = 5, and (-3, 5)
        /// gives 3.
        /// </summary>
        public float Distance(Vector2 pt)
        {
            float flag = 0f;
            if (!Contains(pt))
            {
                // -, -
                if (pt.x < xMin)
                {
                    if (pt.y < yMin)
                    {
                        flag = Vector2.Distance(pt, new Vector2((float)xMin, (float)yMin));
                    }
                    else if (pt.y < yMax)
                    {
                        flag = xMin - pt.x;
                    }
                    else
                    {
                        flag = Vector2.Distance(pt, new Vector2((float)xMin, (float)yMax));
                    }
                }
                else if (pt.x < xMax)
                {
                    if (pt.y < yMin)
                    {
                        flag = yMin - pt.y;
                    }
                    else if (pt.y < yMax)
                    {
                        flag = 0f;
                    }
                    else
                    {
                        flag = pt.y - yMax;
                    }
                }
                else
                {
                    if (pt.y < yMin)
                    {
                        flag = Vector2.Distance(pt, new Vector2((float)xMax, (float)yMin));
                    }
                    else if (pt.y < yMax)
                    {
                        flag = pt.x - xMax;
                    }
                    else
                    {
                        flag = Vector2.Distance(pt, new Vector2((float)xMax, (float)yMax));
                    }
                }
            }

            return Mathf.Abs(flag);
        }

        /// <summary>
        /// Floors each field on its own, so the far edges can move. Rect (1.7, -0.5, 3.9, 2.2)
        /// becomes (1, -1, 3, 2), and its right edge drops from 5.6 to 4.
        /// </summary>
        public static Rectangle From(Rect rc)
        {
            return new Rectangle
            {
                X = Mathf.FloorToInt(rc.x),
                Y = Mathf.FloorToInt(rc.y),
                Width = Mathf.FloorToInt(rc.width),
                Height = Mathf.FloorToInt(rc.height)
            };
        }
    }
}
