/*
 * Fixed-point 2D point and vector used by the circle, rectangle and segment geometry. It converts
 * to and from Unity's Vector2 through float and compares by exact component equality. It offers
 * in-place normalize and scale alongside static distance and interpolation helpers.
 */
namespace Mineria.Data
{
    /// <summary>
    /// 64 位定点坐标
    /// </summary>
	public struct Fix64Point
    {
        public Fix64Point(int x, int y)
        {
            X = (Fix64)x;
            Y = (Fix64)y;
        }

        public Fix64Point(long x, long y)
        {
            X = (Fix64)x;
            Y = (Fix64)y;
        }

        /// <summary>
        /// Float input goes through the Fix64 float conversion, so the stored values carry whatever
        /// rounding that conversion applies.
        /// </summary>
        public Fix64Point(float x, float y)
        {
            X = (Fix64)x;
            Y = (Fix64)y;
        }

        public Fix64Point(Fix64 x, Fix64 y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Both directions are explicit because each passes through float and can lose precision.
        /// </summary>
        public static explicit operator UnityEngine.Vector2(Fix64Point value)
        {
            return new UnityEngine.Vector2((float)value.X, (float)value.Y);
        }

        public static explicit operator Fix64Point(UnityEngine.Vector2 value)
        {
            return new Fix64Point(value.x, value.y);
        }

        public static bool operator ==(Fix64Point pt1, Fix64Point pt2)
        {
            return pt1.X == pt2.X && pt1.Y == pt2.Y;
        }

        public static bool operator !=(Fix64Point pt1, Fix64Point pt2)
        {
            return pt1.X != pt2.X || pt1.Y != pt2.Y;
        }

        public Fix64 X;

        public Fix64 Y;

        public override bool Equals(object obj)
        {
            if (obj is Fix64Point)
            {
                return this.X == ((Fix64Point)obj).X && this.Y == ((Fix64Point)obj).Y;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Combines both component hashes with the 17/23 multiply-add pattern, so points that are
        /// equal component by component hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();
            return hash;
        }

        public override string ToString() 
        {
            return string.Format("({0}, {1})", X.ToString(), Y.ToString());
        }

        /// <summary>
        /// 以原点为(0, 0)点的向量长度计算
        /// </summary>
        public Fix64 Length()
        {
            return Fix64.Sqrt(this.X * this.X + this.Y * this.Y);
        }

        /// <summary>
        /// Changes this value in place; calling it on a copy, such as a struct returned from a
        /// property, leaves the source unchanged.
        /// </summary>
        public void Normalize()
        {
            Fix64 len = this.Length();
            this.X = this.X / len;
            this.Y = this.Y / len;
        }

        public void Multiply(Fix64 length)
        {
            this.X = this.X * length;
            this.Y = this.Y * length;
        }

        /// <summary>
        /// Euclidean distance: for (0,0) and (3,4) the squared differences sum to 25 and the square
        /// root gives 5.
        /// </summary>
        public static Fix64 Distance(Fix64Point pt1, Fix64Point pt2)
        {
            Fix64 x = pt1.X - pt2.X;
            Fix64 y = pt1.Y - pt2.Y;
            return Fix64.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Interpolates X and Y separately with the same t.
        /// </summary>
        public static Fix64Point Lerp(Fix64Point from, Fix64Point to, Fix64 t)
        {
            return new Fix64Point()
            {
                X = Fix64.Lerp(from.X, to.X, t),
                Y = Fix64.Lerp(from.Y, to.Y, t)
            };
        }
	}
}
