// Stand-in for the Revit API (RevitAPI.dll), geometry part: points, vectors, curves, loops, transforms,
// boxes and planes with real arithmetic (lengths in feet, angles in radians). Revit can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
        public static XYZ operator *(double s, XYZ a) => a * s;
        public static XYZ operator /(XYZ a, double s) => new XYZ(a.X / s, a.Y / s, a.Z / s);

        public XYZ Negate() => -this;
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { var l = GetLength(); return l < 1e-12 ? Zero : this / l; }
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;


        /// <summary>The angle from this vector to the other one, counter-clockwise about the normal, 0 to 2π.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            var n = normal.Normalize();
            var a = this - n * DotProduct(n);
            var b = right - n * right.DotProduct(n);
            double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public override string ToString() => $"({X:0.########}, {Y:0.########}, {Z:0.########})";
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public static class MathComparisonUtils
    {
        public static bool IsAlmostEqual(double a, double b) => Math.Abs(a - b) < 1e-9;
        public static bool IsAlmostZero(double a) => Math.Abs(a) < 1e-9;
    }

    public enum SetComparisonResult { Disjoint = 4, Overlap = 8, Subset = 16, Superset = 32, Equal = 64 }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public double Parameter { get; internal set; }
        public double Distance { get; internal set; }
    }

    public class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        internal readonly List<IntersectionResult> Items = new List<IntersectionResult>();
        public bool IsEmpty => Items.Count == 0;
        public IntersectionResult this[int index] => Items[index];
        public IEnumerator<IntersectionResult> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;
        public void SetGraphicsStyleId(ElementId id) => GraphicsStyleId = id;

        /// <summary>A copy moved by the transform.</summary>
        internal abstract GeometryObject Transformed(Transform transform);
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int end);
        public abstract double Length { get; }
        public bool IsBound { get; protected set; } = true;

        /// <summary>The point at a parameter; normalized from 0 (start) to 1 (end).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        public abstract IList<XYZ> Tessellate();
        public abstract Curve CreateTransformed(Transform transform);
        public abstract Curve CreateReversed();
        public Curve Clone() => CreateTransformed(Transform.Identity);
        internal override GeometryObject Transformed(Transform transform) => CreateTransformed(transform);

        public virtual double GetEndParameter(int end) => end == 0 ? 0 : Length;
        public double ComputeNormalizedParameter(double rawParameter) =>
            (rawParameter - GetEndParameter(0)) / (GetEndParameter(1) - GetEndParameter(0));

        /// <summary>The point and, in BasisX, the tangent at a parameter.</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            double n = normalized ? parameter : ComputeNormalizedParameter(parameter);
            const double h = 1e-6;
            var before = Evaluate(Math.Max(0, n - h), true);
            var after = Evaluate(Math.Min(1, n + h), true);
            var t = Transform.Identity;
            t.Origin = Evaluate(n, true);
            t.BasisX = (after - before) / (Math.Min(1, n + h) - Math.Max(0, n - h));
            return t;
        }

        /// <summary>
        /// The nearest points of the two curves, compared piece by piece through their tessellations;
        /// an unbound line is taken as infinite. Parameters are distances along each curve from its start.
        /// </summary>
        public void ComputeClosestPoints(Curve otherCurve, bool thisCurveIsBound, bool otherCurveIsBound, bool returnAllSolutions, out IList<ClosestPointsPairBetweenTwoCurves> resultList)
        {
            var a = Tessellate();
            var b = otherCurve.Tessellate();
            ClosestPointsPairBetweenTwoCurves best = null;
            double walkedA = 0;
            for (int i = 0; i + 1 < a.Count; i++)
            {
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    var pair = ClosestPointsPairBetweenTwoCurves.OfPieces(a[i], a[i + 1], thisCurveIsBound || a.Count > 2, b[j], b[j + 1], otherCurveIsBound || b.Count > 2, walkedA);
                    if (best == null || pair.Distance < best.Distance) best = pair;
                }
                walkedA += a[i].DistanceTo(a[i + 1]);
            }
            resultList = new List<ClosestPointsPairBetweenTwoCurves> { best };
        }

        public IntersectionResult Project(XYZ point)
        {
            var points = Tessellate();
            IntersectionResult best = null;
            double walked = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var a = points[i];
                var d = points[i + 1] - a;
                double len = d.GetLength();
                double t = len < 1e-12 ? 0 : (point - a).DotProduct(d) / (len * len);
                if (IsBound) t = Math.Max(0, Math.Min(1, t));
                var p = a + d * t;
                double dist = p.DistanceTo(point);
                if (best == null || dist < best.Distance)
                    best = new IntersectionResult { XYZPoint = p, Distance = dist, Parameter = walked + t * len };
                walked += len;
            }
            return best;
        }

        public SetComparisonResult Intersect(Curve other) => Intersect(other, out _);

        /// <summary>Crossing points of the two curves, compared through their tessellations.</summary>
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            var a = Tessellate();
            var b = other.Tessellate();
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    var hit = Line.SegmentIntersection(a[i], a[i + 1], b[j], b[j + 1], out bool overlap);
                    if (overlap)
                        return SetComparisonResult.Equal;
                    if (hit != null && results.Items.All(r => !r.XYZPoint.IsAlmostEqualTo(hit, 1e-9)))
                        results.Items.Add(new IntersectionResult { XYZPoint = hit });
                }
            return results.IsEmpty ? SetComparisonResult.Disjoint : SetComparisonResult.Overlap;
        }
    }

    public class ClosestPointsPairBetweenTwoCurves
    {
        public double ParameterOnFirstCurve { get; private set; }
        public double Distance { get; private set; }

        /// <summary>Nearest points of segment (or line, when not bound) p0p1 and q0q1.</summary>
        internal static ClosestPointsPairBetweenTwoCurves OfPieces(XYZ p0, XYZ p1, bool pBound, XYZ q0, XYZ q1, bool qBound, double pOffset)
        {
            var d1 = p1 - p0; var d2 = q1 - q0; var r = p0 - q0;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r), c = d1.DotProduct(r), bb = d1.DotProduct(d2);
            double denom = a * e - bb * bb;
            double s = denom > 1e-12 ? (bb * f - c * e) / denom : 0;
            if (pBound) s = Math.Max(0, Math.Min(1, s));
            double t = (bb * s + f) / e;
            if (qBound && (t < 0 || t > 1))
            {
                t = Math.Max(0, Math.Min(1, t));
                s = (bb * t - c) / a;
                if (pBound) s = Math.Max(0, Math.Min(1, s));
            }
            var pp = p0 + d1 * s; var qq = q0 + d2 * t;
            return new ClosestPointsPairBetweenTwoCurves
            {
                Distance = pp.DistanceTo(qq),
                ParameterOnFirstCurve = pOffset + s * Math.Sqrt(a),
            };
        }
    }

    public class Line : Curve
    {
        private XYZ _start, _end;

        private Line(XYZ start, XYZ end, bool bound) { _start = start; _end = end; IsBound = bound; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // Unlike Revit, which rejects a line shorter than Application.ShortCurveTolerance,
            // this stub accepts far shorter lines because its length limit here is much smaller.
            if (start.DistanceTo(end) < 1.0 / 256 / 12 / 4)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            return new Line(start, end, true);
        }

        /// <summary>
        /// Unlike Revit, where GetEndPoint throws on an unbound line, this stub gives the unbound
        /// line end points one unit apart, and Length, Tessellate and the tessellation-based
        /// methods treat them as its ends.
        /// </summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin + direction.Normalize(), false);

        /// <summary>Moves the ends to the given distances along the line from its start.</summary>
        public void MakeBound(double endParam0, double endParam1)
        {
            var origin = _start; var direction = Direction;
            _start = origin + direction * endParam0;
            _end = origin + direction * endParam1;
            IsBound = true;
        }

        public XYZ Origin => _start;
        public XYZ Direction => (_end - _start).Normalize();
        public override double Length => _start.DistanceTo(_end);
        public override XYZ GetEndPoint(int end) => end == 0 ? _start : _end;
        public override XYZ Evaluate(double parameter, bool normalized) =>
            _start + (_end - _start) * (normalized ? parameter : parameter / Length);
        public override IList<XYZ> Tessellate() => new List<XYZ> { _start, _end };
        public override Curve CreateTransformed(Transform transform) =>
            new Line(transform.OfPoint(_start), transform.OfPoint(_end), IsBound);
        public override Curve CreateReversed() => new Line(_end, _start, IsBound);

        /// <summary>Where segment ab meets segment cd, or null; overlap tells that they lie on each other.</summary>
        internal static XYZ SegmentIntersection(XYZ a, XYZ b, XYZ c, XYZ d, out bool overlap)
        {
            overlap = false;
            var r = b - a;
            var s = d - c;
            var n = r.CrossProduct(s);
            double nn = n.DotProduct(n);
            const double eps = 1e-9;
            if (nn < eps * eps)
            {
                // parallel: overlapping when collinear and sharing more than a point
                if ((c - a).CrossProduct(r).GetLength() > eps * Math.Max(1, r.GetLength())) return null;
                double rr = r.DotProduct(r);
                double t0 = (c - a).DotProduct(r) / rr, t1 = (d - a).DotProduct(r) / rr;
                double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
                if (hi - lo > eps) { overlap = true; return null; }
                return Math.Abs(hi - lo) <= eps ? a + r * lo : null;
            }
            var ca = c - a;
            if (Math.Abs(ca.DotProduct(n)) > eps * Math.Sqrt(nn) * Math.Max(1, ca.GetLength())) return null; // skew
            double t = ca.CrossProduct(s).DotProduct(n) / nn;
            double u = ca.CrossProduct(r).DotProduct(n) / nn;
            if (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps) return null;
            return a + r * t;
        }
    }

    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
        {
            Center = center; Radius = radius; _start = start; _end = end;
            XDirection = xAxis.Normalize(); YDirection = yAxis.Normalize();
        }

        private readonly double _start, _end;

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        /// <summary>
        /// Revit rejects axes that are not orthogonal; this stub only normalizes xAxis and yAxis
        /// and accepts any pair.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);

        /// <summary>The arc from end0 to end1 through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var a = end0; var b = pointOnArc; var c = end1;
            var ab = b - a; var ac = c - a;
            var n = ab.CrossProduct(ac);
            if (n.GetLength() < 1e-12)
                throw new Exceptions.ArgumentException("The points are collinear.");
            var center = a + (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) / (2 * n.DotProduct(n));
            var x = (a - center).Normalize();
            var y = n.Normalize().CrossProduct(x);
            double radius = center.DistanceTo(a);
            double AngleOf(XYZ p) { double t = Math.Atan2((p - center).DotProduct(y), (p - center).DotProduct(x)); return t < 0 ? t + 2 * Math.PI : t; }
            return new Arc(center, radius, 0, AngleOf(c), x, y);
        }

        public override double Length => Radius * Math.Abs(_end - _start);
        private XYZ At(double angle) => Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
        public override XYZ GetEndPoint(int end) => At(end == 0 ? _start : _end);
        public override XYZ Evaluate(double parameter, bool normalized) =>
            At(normalized ? _start + (_end - _start) * parameter : _start + parameter / Radius);

        public override IList<XYZ> Tessellate()
        {
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(_end - _start) / (Math.PI / 24)));
            return Enumerable.Range(0, n + 1).Select(i => At(_start + (_end - _start) * i / n)).ToList();
        }

        public override Curve CreateTransformed(Transform t) =>
            new Arc(t.OfPoint(Center), Radius * t.Scale, _start, _end, t.OfVector(XDirection), t.OfVector(YDirection));

        public override Curve CreateReversed() => new Arc(Center, Radius, -_end, -_start, XDirection, -YDirection);
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();
        public void Append(Curve curve) => _curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public CurveLoop() { }

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves) loop.Append(c);
            return loop;
        }

        /// <summary>
        /// The new loop holds the same curve objects as the original, so a Line.MakeBound call on
        /// one of them shows through both loops. Revit copies the curves instead.
        /// </summary>
        public static CurveLoop CreateViaCopy(CurveLoop original) => Create(original._curves.ToList());

        public static CurveLoop CreateViaTransform(CurveLoop original, Transform transform) =>
            Create(original._curves.Select(c => c.CreateTransformed(transform)).ToList());

        public void Append(Curve curve)
        {
            if (_curves.Count > 0 && !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
                throw new Exceptions.ArgumentException("The curve is not contiguous with the curves of the loop.");
            _curves.Add(curve);
        }

        public bool IsOpen() => _curves.Count == 0 || !_curves[0].GetEndPoint(0).IsAlmostEqualTo(_curves[_curves.Count - 1].GetEndPoint(1), 1e-6);


        /// <summary>The loop's plane from its points (Newell's normal), or null where it has none.</summary>
        public Plane GetPlane()
        {
            var pts = _curves.SelectMany(c => c.Tessellate()).ToList();
            var n = XYZ.Zero;
            for (int i = 0; i < pts.Count; i++)
            {
                var a = pts[i]; var b = pts[(i + 1) % pts.Count];
                n = n + new XYZ((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (n.GetLength() < 1e-12) return null;
            return Plane.CreateByNormalAndOrigin(n.Normalize(), pts[0]);
        }

        public bool IsCounterclockwise(XYZ normal) => GetPlane() is Plane p && p.Normal.DotProduct(normal) > 0;

        /// <summary>Reverses the loop: the curves in reverse order, each reversed.</summary>
        public void Flip()
        {
            var reversed = Enumerable.Reverse(_curves).Select(c => c.CreateReversed()).ToList();
            _curves.Clear();
            _curves.AddRange(reversed);
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ x, XYZ y) { Origin = origin; XVec = x.Normalize(); YVec = y.Normalize(); }

        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal => XVec.CrossProduct(YVec).Normalize();

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var x = Math.Abs(n.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n);
            x = (x - n * x.DotProduct(n)).Normalize();
            return new Plane(origin, x, n.CrossProduct(x));
        }



        internal override GeometryObject Transformed(Transform t) => new Plane(t.OfPoint(Origin), t.OfVector(XVec), t.OfVector(YVec));
    }

    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform() { }

        public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };

        public static Transform CreateTranslation(XYZ vector)
        {
            var t = Identity; t.Origin = vector; return t;
        }

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            XYZ Rotate(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rotate(XYZ.BasisX), BasisY = Rotate(XYZ.BasisY), BasisZ = Rotate(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public double Scale => BasisX.GetLength();

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ),
        };

    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;

        internal static BoundingBoxXYZ Of(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)),
            };
        }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }


        public bool Intersects(Outline other, double tolerance) =>
            MinimumPoint.X <= other.MaximumPoint.X + tolerance && other.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= other.MaximumPoint.Y + tolerance && other.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= other.MaximumPoint.Z + tolerance && other.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
    }

    /// <summary>A chain of points (a DWG polyline, say).</summary>
    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> _points;
        private PolyLine(IEnumerable<XYZ> points) { _points = points.ToList(); }
        public static PolyLine Create(IList<XYZ> points) => new PolyLine(points);
        public IList<XYZ> GetCoordinates() => _points.ToList();
        public PolyLine GetTransformed(Transform t) => new PolyLine(_points.Select(t.OfPoint));
        internal override GeometryObject Transformed(Transform t) => GetTransformed(t);
    }

    /// <summary>
    /// Revit's Options has settings such as detail level, view and whether to compute references;
    /// this stub has none, so nothing can change what geometry is produced.
    /// </summary>
    public class Options
    {
    }

    /// <summary>The geometry of an element: curves, solids, meshes and instances.</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal readonly List<GeometryObject> Objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { Objects = objects.ToList(); }

        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(Objects.Select(o =>
        {
            var moved = o.Transformed(transform);
            moved.GraphicsStyleId = o.GraphicsStyleId;
            return moved;
        }));
        internal override GeometryObject Transformed(Transform t) => GetTransformed(t);

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Of(Points(this));

        internal static IEnumerable<XYZ> Points(GeometryObject o)
        {
            switch (o)
            {
                case Curve c: return c.Tessellate();
                case PolyLine p: return p.GetCoordinates();
                case Mesh m: return m.Vertices;
                case Solid s: return s.Faces.Cast<Face>().SelectMany(f => f.Triangulate().Vertices);
                case GeometryInstance i: return i.GetInstanceGeometry().SelectMany(Points);
                case GeometryElement e: return e.Objects.SelectMany(Points);
                default: return Enumerable.Empty<XYZ>();
            }
        }

        public IEnumerator<GeometryObject> GetEnumerator() => Objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A placed block or family symbol: its own geometry and where it stands.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _symbolGeometry;

        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform, Element symbol)
        {
            _symbolGeometry = symbolGeometry; Transform = transform; Symbol = symbol;
        }

        public Transform Transform { get; }
        public Element Symbol { get; }
        public SymbolGeometryId GetSymbolGeometryId() => new SymbolGeometryId(Symbol?.Id ?? ElementId.InvalidElementId);
        public Document GetDocument() => Symbol?.Document;
        public GeometryElement GetSymbolGeometry() => _symbolGeometry;
        public GeometryElement GetSymbolGeometry(Transform transform) => _symbolGeometry.GetTransformed(transform);
        public GeometryElement GetInstanceGeometry() => _symbolGeometry.GetTransformed(Transform);

        internal override GeometryObject Transformed(Transform t) => new GeometryInstance(_symbolGeometry, t.Multiply(Transform), Symbol) { GraphicsStyleId = GraphicsStyleId };
    }

    public class SymbolGeometryId
    {
        internal SymbolGeometryId(ElementId symbolId) { SymbolId = symbolId; }
        public ElementId SymbolId { get; }
    }

    /// <summary>Triangles over shared vertices.</summary>
    public class Mesh : GeometryObject
    {
        internal readonly List<XYZ> Points;
        internal readonly List<int[]> Triangles;

        internal Mesh(IEnumerable<XYZ> points, IEnumerable<int[]> triangles) { Points = points.ToList(); Triangles = triangles.ToList(); }

        public IList<XYZ> Vertices => Points.ToList();
        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
        internal override GeometryObject Transformed(Transform t) => new Mesh(Points.Select(t.OfPoint), Triangles) { MaterialElementId = MaterialElementId };
    }

    /// <summary>A closed or open body made of planar faces.</summary>
    public class Solid : GeometryObject
    {
        internal readonly List<PlanarFace> FaceList;

        internal Solid(IEnumerable<PlanarFace> faces) { FaceList = faces.ToList(); }

        public FaceArray Faces => new FaceArray(FaceList);

        internal override GeometryObject Transformed(Transform t) => new Solid(FaceList.Select(f => (PlanarFace)f.Transformed(t))) { GraphicsStyleId = GraphicsStyleId };

        /// <summary>A prism: the outer loop and its holes swept along the direction.</summary>
        internal static Solid Extrude(IList<CurveLoop> loops, XYZ direction, double distance)
        {
            var offset = direction.Normalize() * distance;
            var faces = new List<PlanarFace>();
            var bottom = loops.Select(l => l.SelectMany(c => { var p = c.Tessellate(); return p.Take(p.Count - 1); }).ToList()).ToList();
            faces.Add(new PlanarFace(bottom.Select(l => Enumerable.Reverse(l).ToList()).ToList()));
            faces.Add(new PlanarFace(bottom.Select(l => l.Select(p => p + offset).ToList()).ToList()));
            foreach (var loop in bottom)
                for (int i = 0; i < loop.Count; i++)
                {
                    var a = loop[i]; var b = loop[(i + 1) % loop.Count];
                    faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, b + offset, a + offset } }));
                }
            return new Solid(faces);
        }
    }

    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> _faces;
        internal FaceArray(IEnumerable<Face> faces) { _faces = faces.ToList(); }
        public IEnumerator<Face> GetEnumerator() => _faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        public abstract Mesh Triangulate();
        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
        public abstract BoundingBoxUV GetBoundingBox();
    }

    /// <summary>A flat face: an outer loop of points and its holes.</summary>
    public class PlanarFace : Face
    {
        internal readonly List<List<XYZ>> Loops;

        internal PlanarFace(List<List<XYZ>> loops) { Loops = loops; }

        public XYZ FaceNormal
        {
            get
            {
                var pts = Loops[0];
                var n = XYZ.Zero;
                for (int i = 0; i < pts.Count; i++)
                {
                    var a = pts[i]; var b = pts[(i + 1) % pts.Count];
                    n = n + new XYZ((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
                }
                return n.Normalize();
            }
        }

        public XYZ Origin => Loops[0][0];

        /// <summary>The face's extent in its own plane, measured from its first point.</summary>
        public override BoundingBoxUV GetBoundingBox()
        {
            var plane = Plane.CreateByNormalAndOrigin(FaceNormal, Origin);
            var uvs = Loops[0].Select(p => new UV((p - Origin).DotProduct(plane.XVec), (p - Origin).DotProduct(plane.YVec))).ToList();
            return new BoundingBoxUV(new UV(uvs.Min(u => u.U), uvs.Min(u => u.V)));
        }

        /// <summary>Ear clipping of the outer loop (holes are bridged into it first).</summary>
        public override Mesh Triangulate()
        {
            var n = FaceNormal;
            var poly = Loops[0].ToList();
            foreach (var hole in Loops.Skip(1))
            {
                // bridge from the hole's first point to the nearest outer point
                int best = 0;
                for (int i = 1; i < poly.Count; i++) if (poly[i].DistanceTo(hole[0]) < poly[best].DistanceTo(hole[0])) best = i;
                var bridged = new List<XYZ>();
                bridged.AddRange(poly.Take(best + 1));
                bridged.AddRange(hole);
                bridged.Add(hole[0]);
                bridged.AddRange(poly.Skip(best));
                poly = bridged;
            }
            var points = poly;
            var idx = Enumerable.Range(0, points.Count).ToList();
            var triangles = new List<int[]>();
            int guard = 0;
            while (idx.Count > 3 && guard++ < 10000)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                    var cross = (points[b] - points[a]).CrossProduct(points[c] - points[b]);
                    if (cross.DotProduct(n) <= 1e-12) continue;
                    bool inside = idx.Where(k => k != a && k != b && k != c).Any(k => InTriangle(points[k], points[a], points[b], points[c], n));
                    if (inside) continue;
                    triangles.Add(new[] { a, b, c });
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped) break;
            }
            for (int i = 1; i + 1 < idx.Count; i++) triangles.Add(new[] { idx[0], idx[i], idx[i + 1] });
            return new Mesh(points, triangles) { MaterialElementId = MaterialElementId };
        }

        private static bool InTriangle(XYZ p, XYZ a, XYZ b, XYZ c, XYZ n) =>
            (b - a).CrossProduct(p - a).DotProduct(n) > 0 && (c - b).CrossProduct(p - b).DotProduct(n) > 0 && (a - c).CrossProduct(p - c).DotProduct(n) > 0;

        internal override GeometryObject Transformed(Transform t) =>
            new PlanarFace(Loops.Select(l => l.Select(t.OfPoint).ToList()).ToList()) { MaterialElementId = MaterialElementId };
    }

    public static class GeometryCreationUtilities
    {

        /// <summary>The profile turned about the axis from startAngle to endAngle, in 24 steps a full turn.</summary>
        public static Solid CreateRevolvedGeometry(Frame coordinateFrame, IList<CurveLoop> profileLoops, double startAngle, double endAngle)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(endAngle - startAngle) / (Math.PI / 12)));
            var profile = profileLoops[0].SelectMany(c => { var p = c.Tessellate(); return p.Take(p.Count - 1); }).ToList();
            Transform Turn(double a) => Transform.CreateRotationAtPoint(coordinateFrame.BasisZ, a, coordinateFrame.Origin);
            var faces = new List<PlanarFace>();
            for (int s = 0; s < steps; s++)
            {
                var t0 = Turn(startAngle + (endAngle - startAngle) * s / steps);
                var t1 = Turn(startAngle + (endAngle - startAngle) * (s + 1) / steps);
                for (int i = 0; i < profile.Count; i++)
                {
                    var a = profile[i]; var b = profile[(i + 1) % profile.Count];
                    faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { t0.OfPoint(a), t0.OfPoint(b), t1.OfPoint(b), t1.OfPoint(a) } }));
                }
            }
            return new Solid(faces);
        }
    }

    public class Frame
    {
        /// <summary>
        /// Unlike Revit, whose Frame keeps all three axes, this stub discards basisX and basisY and
        /// keeps only the origin and BasisZ, the rotation axis used by CreateRevolvedGeometry.
        /// </summary>
        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisZ = basisZ; }
        public XYZ Origin { get; set; }
        public XYZ BasisZ { get; set; }
    }
}

