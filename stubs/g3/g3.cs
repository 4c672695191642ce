// Stand-in for geometry3Sharp (g3): the vector, segment, angle and minimum-box members the add-in calls,
// computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    /// <summary>
    /// Double-precision 2D and 3D vectors with the arithmetic the callers use, a plane through
    /// three points with an unsigned distance, a segment, an oriented box, the angle between two
    /// vectors after one coordinate is zeroed, and a smallest-area rectangle. The rectangle is
    /// found by trying each convex-hull edge as a side. When the points are not marked convex, the
    /// hull comes from a monotone chain over the points sorted by x, then y.
    /// </summary>
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double Dot(Vector3d v) => x * v.x + y * v.y + z * v.z;
        public Vector3d Cross(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        public double Distance(Vector3d v) => Math.Sqrt((x - v.x) * (x - v.x) + (y - v.y) * (y - v.y) + (z - v.z) * (z - v.z));
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        public bool EpsilonEqual(Vector3d v, double epsilon) => Math.Abs(x - v.x) <= epsilon && Math.Abs(y - v.y) <= epsilon && Math.Abs(z - v.z) <= epsilon;

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);

        /// <summary>Scales this vector to unit length in place, and gives its former length.</summary>
        public double Normalize()
        {
            double length = Length;
            if (length > 1e-12) { x /= length; y /= length; z /= length; }
            return length;
        }

        /// <summary>Subtracts v from this vector in place.</summary>
        public void Subtract(Vector3d v) { x -= v.x; y -= v.y; z -= v.z; }
    }

    public struct Vector2d
    {
        public double x, y;

        public Vector2d(double x, double y) { this.x = x; this.y = y; }

        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.x * s, a.y * s);
        public double Dot(Vector2d v) => x * v.x + y * v.y;
        public double Length => Math.Sqrt(x * x + y * y);
    }

    /// <summary>The plane through three points.</summary>
    public struct Plane3d
    {
        public Vector3d Normal;
        public double Constant;

        public Plane3d(Vector3d v0, Vector3d v1, Vector3d v2)
        {
            Normal = (v1 - v0).Cross(v2 - v0);
            Normal.Normalize();
            Constant = Normal.Dot(v0);
        }

        public double DistanceTo(Vector3d p) => Math.Abs(Normal.Dot(p) - Constant);
    }

    public struct Segment3d
    {
        public Vector3d P0, P1;
        public Segment3d(Vector3d p0, Vector3d p1) { P0 = p0; P1 = p1; }
    }

    /// <summary>An oriented rectangle: its centre, two unit axes and the half-sizes along them.</summary>
    public struct Box2d
    {
        public Vector2d Center, AxisX, AxisY, Extent;
    }

    public enum QueryNumberType { QT_DOUBLE = 0 }

    public static class MathUtil
    {
        /// <summary>The angle in degrees between a and b projected onto the plane whose normal is axis nPlaneNormalIdx (0 x, 1 y, 2 z).</summary>
        public static double PlaneAngleD(Vector3d a, Vector3d b, int nPlaneNormalIdx = 1)
        {
            if (nPlaneNormalIdx == 0) { a.x = 0; b.x = 0; }
            else if (nPlaneNormalIdx == 1) { a.y = 0; b.y = 0; }
            else { a.z = 0; b.z = 0; }
            double la = a.Length, lb = b.Length;
            if (la < 1e-12 || lb < 1e-12) return 0;
            double c = Math.Max(-1, Math.Min(1, a.Dot(b) / (la * lb)));
            return Math.Acos(c) * 180 / Math.PI;
        }
    }

    /// <summary>The smallest-area rectangle holding 2D points: one side of it lies along an edge of their convex hull.</summary>
    public class ContMinBox2
    {
        public Box2d MinBox { get; }

        public ContMinBox2(IList<Vector2d> points, double epsilon, QueryNumberType queryType, bool isConvexPolygon)
        {
            var hull = isConvexPolygon ? points.ToList() : ConvexHull(points);
            if (hull.Count == 1)
            {
                MinBox = new Box2d { Center = hull[0], AxisX = new Vector2d(1, 0), AxisY = new Vector2d(0, 1) };
                return;
            }
            double bestArea = double.MaxValue;
            for (int i = 0; i < hull.Count; i++)
            {
                var edge = hull[(i + 1) % hull.Count] - hull[i];
                if (edge.Length <= epsilon) continue;
                var u = edge * (1 / edge.Length);
                var v = new Vector2d(-u.y, u.x);
                double minU = hull.Min(p => p.Dot(u)), maxU = hull.Max(p => p.Dot(u));
                double minV = hull.Min(p => p.Dot(v)), maxV = hull.Max(p => p.Dot(v));
                double area = (maxU - minU) * (maxV - minV);
                if (area < bestArea - epsilon)
                {
                    bestArea = area;
                    MinBox = new Box2d
                    {
                        Center = u * ((minU + maxU) / 2) + v * ((minV + maxV) / 2),
                        AxisX = u,
                        AxisY = v,
                        Extent = new Vector2d((maxU - minU) / 2, (maxV - minV) / 2),
                    };
                }
            }
        }

        private static List<Vector2d> ConvexHull(IList<Vector2d> points)
        {
            var sorted = points.OrderBy(p => p.x).ThenBy(p => p.y).ToList();
            if (sorted.Count < 3) return sorted;
            double Cross(Vector2d o, Vector2d a, Vector2d b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
            var hull = new List<Vector2d>();
            foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull;
        }
    }
}
