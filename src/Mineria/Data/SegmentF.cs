namespace Mineria.Data
{
    public class SegmentF
    {
        public SegmentF()
        {
        }

        public SegmentF(PointF p1, PointF p2)
        {
            P1 = p1;
            P2 = p2;
        }

        [StringKey("A")]
        public PointF P1;

        [StringKey("B")]
        public PointF P2;

        // Return the 'y' of the intersected point between the segment and the 'x'
        public PointF IntersectX(float x)
        {
            PointF pt = null;

            // Vertical segments give no hit. The P1.X != P2.X check also keeps the division below
            // from being by zero.
            if (P1.X != P2.X && GeometryUtil.IsBetween(x, P1.X, P2.X))
            {
                pt = new PointF(x, GeometryUtil.Lerp(P1.Y, P2.Y, (x - P1.X) / (P2.X - P1.X)));
            }

            return pt;
        }

        // Return the 'x' of the intersected point between the segment and the 'y'
        public PointF IntersectY(float y)
        {
            PointF pt = null;

            // Horizontal segments give no hit, which keeps P2.Y − P1.Y away from zero.
            if (P1.Y != P2.Y && GeometryUtil.IsBetween(y, P1.Y, P2.Y))
            {
                pt = new PointF(GeometryUtil.Lerp(P1.X, P2.X, (y - P1.Y) / (P2.Y - P1.Y)), y);
            }

            return pt;
        }
    }
}
