/*
 * Line segment between two fixed-point points that reports where it crosses a given vertical or
 * horizontal line, feeding the rectangle clipping code.
 */
namespace Mineria.Data
{
	public struct Fix64Segment
    {
        public Fix64Segment(Fix64Point p1, Fix64Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Fix64Point? IntersectX(Fix64 x)
        {
            Fix64Point? pt = null;
            // Vertical segments are skipped so the X span below is never zero. Otherwise t is the
            // fraction of the X span reached: P1 (0,0), P2 (4,2) and x 1 give t 0.25 and Y 0.5.
            if (this.P1.X != this.P2.X && Fix64.InRange(x, this.P1.X, this.P2.X))
            {
                pt = new Fix64Point(x, Fix64.Lerp(this.P1.Y, this.P2.Y,
                    (x - this.P1.X) / (this.P2.X - this.P1.X)));
            }
            return pt;
        }

        public Fix64Point? IntersectY(Fix64 y)
        {
            Fix64Point? pt = null;
            if (this.P1.Y != this.P2.Y && Fix64.InRange(y, this.P1.Y, this.P2.Y))
            {
                pt = new Fix64Point(Fix64.Lerp(this.P1.X, this.P2.X,
                    (y - this.P1.Y) / (this.P2.Y - this.P1.Y)), y);
            }
            return pt;
        }

		public Fix64Point P1;
		public Fix64Point P2;
	}
}
