/*
 * Stateless static helpers for numbers, geometry and small conversions. They cover rounding,
 * piecewise-linear curve lookup, range checks, clamped interpolation, distances, hashing and
 * joining object arrays, comparing two movements, an even-odd point-in-polygon test, an angle
 * measured from a fixed axis, and parsing "(x,y,z)" text. No method depends on another except
 * LerpPoint on Lerp, HashAll on CombineHash and InterpolateCurve on itself.
 */
using System;
using System.Globalization;
using System.Text;
using Mineria.Data;
using UnityEngine;

public static class GeometryUtil {
    public static int MakeEven(int value) {
        // Odd positive values round up, so 5 gives 6. For negative odd values the C# remainder is
        // -1, so -5 gives -6.
        return value + value % 2;
    }

    public static float CeilToMultiple(this float value, int step) {
        // The division is done in float before rounding up, so 7.2 with step 5 gives ceil(1.44) =
        // 2, then 10. step must be non-zero.
        return (float)(System.Math.Ceiling((double)(value / step)) * step);
    }

    // 用線性插值法計算數值
    public static double InterpolateCurve(long[][] curve, long x) {
        // Expects [x, y] rows in ascending x. Between two rows the result is interpolated, and
        // before the first row it is that row's y. Past the last row, that row's y is added to a
        // recursive lookup of the remainder. With rows {0,0},{10,100} and x 15, the first part
        // gives 100 with 5 left over, which interpolates to 50, for 150 in all. An x of 0 or less
        // returns 0.
        double result = 0;

        long sum = 0;
        for (int i = 0; i < curve.Length && sum < x; ++i) {
            if (x < curve[i][0]) {
                if(i > 0) {
                    result = curve[i - 1][1] + (double)(curve[i][1] - curve[i - 1][1]) * (x - curve[i - 1][0]) / (curve[i][0] - curve[i - 1][0]);
                }
                else {
                    result = curve[i][1];
                }
                sum = x;
            } else {
                result = curve[i][1];
                sum = curve[i][0];
            }
        }
        if(sum < x) {
            result += InterpolateCurve(curve, x - sum);
        }
        return result;
    }
    public static bool IsInBounds(int x, int y, int width, int height) {
        return 0 <= x && x < width && 0 <= y && y < height;
    }
    public static bool IsBetween(float value, float first, float second) {
        // Inclusive at both ends, and the bounds may be given in either order.
        return Math.Min(first, second) <= value && value <= Math.Max(first, second);
    }
    public static float Lerp(float from, float to, float t) {
        // t is clamped to [0, 1], so nothing is extrapolated: Lerp(2, 4, 1.5) gives 4.
        return from + (to - from) * Math.Max(0, Math.Min(1, t));
    }
    public static PointF LerpPoint(PointF from, PointF to, float t) {
        return new PointF {
            X = Lerp(from.X, to.X, t),
            Y = Lerp(from.Y, to.Y, t)
        };
    }
    public static double PointDistance(PointF first, PointF second) {
        return Math.Sqrt(Math.Pow(first.X - second.X, 2) + Math.Pow(first.Y - second.Y, 2));
    }
    public static double PointDistance(Vector2 first, Vector2 second) {
        return Math.Sqrt(Math.Pow(first.x - second.x, 2) + Math.Pow(first.y - second.y, 2));
    }

    public static int CombineHash(int hash, object value) {
        // Overflow wraps unless checked arithmetic is on. A null value is not allowed.
        return hash * 23 + value.GetHashCode();
    }

    public static int HashAll(object[] values) {
        // Starts from 17 and folds each element in with factor 23, so element order changes the
        // hash.
        int hash = 17;
        foreach(object o in values) {
            hash = CombineHash(hash, o);
        }
        return hash;
    }

    public static string ConcatFormatted(object[] values) {
        StringBuilder sb = new StringBuilder();
        foreach (object o in values) {
            // Elements are joined with no separator, and none may be null.
            sb.AppendFormat("{0}", o.ToString());
        }
        return sb.ToString();
    }

    public static float DirectionSimilarity(Vector3 fromA, Vector3 fromB, Vector3 toA, Vector3 toB) {
        var da = toA - fromA;
        var db = toB - fromB;
        // The dot product of the unit directions is the cosine of the angle between the two
        // movements, from 1 for the same direction to -1 for opposite ones. Unity normalizes a
        // zero vector to zero, so a zero movement gives 0 here.
        var result = Vector3.Dot(da.normalized, db.normalized);
        // The result is forced to -1 when one movement is zero and the other is longer than 10, or
        // when the shorter one is under 10 and the longer is more than ten times it. Lengths 50
        // and 4 give a ratio of 12.5, so -1. Lengths 30 and 4 keep the cosine.
        if (da.magnitude == 0) {
            if (db.magnitude > 10) {
                result = -1;
            }
        } else if (db.magnitude == 0) {
            if (da.magnitude > 10) {
                result = -1;
            }
        } else if (da.magnitude > db.magnitude && db.magnitude < 10) {
            if (da.magnitude / db.magnitude > 10) {
                result = -1;
            }
        } else if (da.magnitude < 10 && db.magnitude / da.magnitude > 10) {
            result = -1;
        }
        return result;
    }

    public static bool IsPointInPolygon(Vector2[] polygon, Vector2 point) {
        // j trails i, so each pass tests the edge from vertex j to vertex i. The first pass tests
        // the closing edge from the last vertex to the first. An empty polygon returns false.
        int j = polygon.Length - 1;
        bool oddNodes = false;

        for (int i = 0; i < polygon.Length; ++i) {
            // The half-open y range counts a shared vertex once and skips horizontal edges, so the
            // division below never has a zero divisor.
            if (polygon[i].y <= point.y && point.y < polygon[j].y || polygon[j].y <= point.y && point.y < polygon[i].y) {
                // Toggles when the edge crosses the horizontal ray running right from point. An
                // odd crossing count means inside.
                if (point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x) {
                    oddNodes = !oddNodes;
                }
            }

            j = i;
        }

        return oddNodes;
    }

    public static float SignedAngle(Vector2 direction) {
        // The angle is measured from (-1,-1), not from the x axis.
        var v = new Vector2(-1, -1);
        float rotationAngle = Vector2.Angle(v, direction);
        // Vector2.Angle returns 0 to 180 degrees. A positive cross z means direction lies
        // counter-clockwise of the reference, and that side is made negative: (1,-1) gives -90.
        if (Vector3.Cross(v, direction).z > 0) {
            rotationAngle *= -1;
        }
        return rotationAngle;
    }

    /// <summary>
    /// Expects the form "(x,y,z)"; any other shape returns Vector3.zero, but a bad number inside
    /// throws from float.Parse, which reads numbers in the invariant culture.
    /// </summary>
    public static Vector3 ParseVector3(string aOrigin) {
        var result = Vector3.zero;
        if (!string.IsNullOrEmpty(aOrigin) && aOrigin.StartsWith("(") && aOrigin.EndsWith(")")) {
            string[] originArray = aOrigin.Substring(1, aOrigin.Length - 2).Split(',');
            if (null != originArray && originArray.Length == 3) {
                result.x = float.Parse(originArray[0], CultureInfo.InvariantCulture);
                result.y = float.Parse(originArray[1], CultureInfo.InvariantCulture);
                result.z = float.Parse(originArray[2], CultureInfo.InvariantCulture);
            }
        }
        return result;
    }

    public static float ChebyshevDistance(Vector2 first, Vector2 second) {
        // This is the larger of the two axis gaps, so (0,0) and (3,5) give 5.
        return Math.Max(Math.Abs(first.x - second.x), Math.Abs(first.y - second.y));
    }
}
