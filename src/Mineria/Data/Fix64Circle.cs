/*
 * Tests whether a fixed-point circle touches an axis-aligned rectangle. It picks the inside,
 * edge-facing or corner-facing case from where the center lies relative to the rectangle.
 */
using System;

namespace Mineria.Data
{
	public struct Fix64Circle
	{
	    public Fix64Point Center;
	    public Fix64 Radius;

        public bool IntersectWith(Fix64Rect rect)
        {
            bool bIntersected = false;
            // A center inside the rectangle, edges included, counts as intersecting whatever the
            // radius.
            if (rect.Contains(this.Center))
            {
                bIntersected = true;
            }
            else if (rect.Left <= this.Center.X && this.Center.X <= rect.Right)
            {
                // The center is above or below the rectangle within its horizontal span, so the
                // gap to the nearer horizontal edge decides. With Top 1, center Y 3 and radius 2,
                // the gap is 2, so the circle touches and counts.
                if (this.Center.Y > rect.Top)
                {
                    bIntersected = (this.Center.Y - rect.Top) <= this.Radius;
                }
                else if (this.Center.Y < rect.Bottom)
                {
                    bIntersected = (rect.Bottom - this.Center.Y) <= this.Radius;
                }
            }
            else if (rect.Bottom <= this.Center.Y && this.Center.Y <= rect.Top)
            {
                if (this.Center.X > rect.Right)
                {
                    bIntersected = (this.Center.X - rect.Right) <= this.Radius;
                }
                else if (this.Center.X < rect.Left)
                {
                    bIntersected = (rect.Left - this.Center.X) <= this.Radius;
                }
            }
            else
            {
                // The center lies off a corner, so the circle intersects only if some corner is
                // within the radius.
                bIntersected = Fix64Point.Distance(this.Center, new Fix64Point(rect.Left, rect.Top)) <= this.Radius ||
                    Fix64Point.Distance(this.Center, new Fix64Point(rect.Left, rect.Bottom)) <= this.Radius ||
                    Fix64Point.Distance(this.Center, new Fix64Point(rect.Right, rect.Top)) <= this.Radius ||
                    Fix64Point.Distance(this.Center, new Fix64Point(rect.Right, rect.Bottom)) <= this.Radius;
            }
            return bIntersected;
        }
	}
}
