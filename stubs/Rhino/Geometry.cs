// Stand-in for RhinoCommon's Rhino.Geometry, written from its callers in this repo, with only the
// members they call. The served Rhino3dm package cannot load on these machines.
using System;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        // RhinoMath's unset value; a component equal to it (or NaN, infinite) makes a vector invalid.
        internal const double UnsetValue = -1.23432101234321e+308;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(UnsetValue, UnsetValue, UnsetValue);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        // The comparison is false for NaN, infinities and the unset value itself.
        public bool IsValid => Math.Abs(X) < -UnsetValue && Math.Abs(Y) < -UnsetValue && Math.Abs(Z) < -UnsetValue;

        /// <summary>
        /// Scales the vector to length 1. A zero or invalid vector becomes Unset and false is
        /// returned.
        /// </summary>
        public bool Unitize()
        {
            double length = IsValid ? Length : 0;
            if (length == 0 || double.IsInfinity(length))
            {
                this = Unset;
                return false;
            }
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        public bool IsTiny(double tolerance)
        {
            return Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
        }

        public int IsParallelTo(Vector3d other)
        {
            return IsParallelTo(other, Math.PI / 180);
        }

        /// <summary>
        /// 1 when parallel, -1 when antiparallel (within the angle), 0 otherwise or when either
        /// vector is zero or invalid.
        /// </summary>
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double lengths = Length * other.Length;
            if (!IsValid || !other.IsValid || lengths == 0)
                return 0;
            double cos = Multiply(this, other) / lengths;
            double cosTolerance = Math.Cos(angleTolerance);
            if (cos >= cosTolerance)
                return 1;
            if (cos <= -cosTolerance)
                return -1;
            return 0;
        }

        /// <summary>
        /// Applies only the linear part of the transform; its translation is ignored.
        /// </summary>
        public void Transform(Transform xform)
        {
            double x = X, y = Y, z = Z;
            X = xform.M00 * x + xform.M01 * y + xform.M02 * z;
            Y = xform.M10 * x + xform.M11 * y + xform.M12 * z;
            Z = xform.M20 * x + xform.M21 * y + xform.M22 * z;
        }

        /// <summary>
        /// The dot product.
        /// </summary>
        public static double Multiply(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3d operator -(Vector3d v)
        {
            return new Vector3d(-v.X, -v.Y, -v.Z);
        }

        public static Vector3d operator *(Vector3d v, double t)
        {
            return new Vector3d(v.X * t, v.Y * t, v.Z * t);
        }

        public static Vector3d operator *(double t, Vector3d v)
        {
            return new Vector3d(v.X * t, v.Y * t, v.Z * t);
        }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d other)
        {
            return (this - other).Length;
        }

        /// <summary>
        /// Applies the full affine transform, translation included.
        /// </summary>
        public void Transform(Transform xform)
        {
            double x = X, y = Y, z = Z;
            X = xform.M00 * x + xform.M01 * y + xform.M02 * z + xform.M03;
            Y = xform.M10 * x + xform.M11 * y + xform.M12 * z + xform.M13;
            Z = xform.M20 * x + xform.M21 * y + xform.M22 * z + xform.M23;
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        }

        public static Point3d operator -(Point3d p, Vector3d v)
        {
            return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }

    public struct Plane
    {
        private Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
            ZAxis = zAxis;
        }

        /// <summary>
        /// X is xDirection unitized; Y is the unit part of yDirection perpendicular to X; Z is X
        /// cross Y. A zero direction or parallel directions give an invalid plane.
        /// </summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection;
            Vector3d y = yDirection;
            if (!x.Unitize() || !y.Unitize())
            {
                this = Unset;
                return;
            }
            y = y - Vector3d.Multiply(y, x) * x;
            if (y.Length <= 1e-12 || !y.Unitize())
            {
                this = Unset;
                return;
            }
            this = new Plane(origin, x, y, Vector3d.CrossProduct(x, y));
        }

        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
            : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        /// <summary>
        /// Z is the unit normal; X and Y are some perpendicular unit pair with X cross Y = Z. A
        /// zero normal gives an invalid plane.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal;
            if (!z.Unitize())
            {
                this = Unset;
                return;
            }
            bool mostlyZ = Math.Abs(z.Z) >= Math.Abs(z.X) && Math.Abs(z.Z) >= Math.Abs(z.Y);
            Vector3d x = Vector3d.CrossProduct(mostlyZ ? Vector3d.YAxis : Vector3d.ZAxis, z);
            x.Unitize();
            this = new Plane(origin, x, Vector3d.CrossProduct(z, x), z);
        }

        public Point3d Origin { get; }
        public Vector3d XAxis { get; }
        public Vector3d YAxis { get; }
        public Vector3d ZAxis { get; }
        public Vector3d Normal => ZAxis;

        public bool IsValid => new Vector3d(Origin.X, Origin.Y, Origin.Z).IsValid && XAxis.IsValid && YAxis.IsValid && ZAxis.IsValid;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        public static Plane Unset => new Plane(new Point3d(Vector3d.UnsetValue, Vector3d.UnsetValue, Vector3d.UnsetValue),
            Vector3d.Unset, Vector3d.Unset, Vector3d.Unset);

        public Point3d ClosestPoint(Point3d point)
        {
            return point - Vector3d.Multiply(point - Origin, ZAxis) * ZAxis;
        }

        /// <summary>
        /// u and v are the coordinates of the point's projection along XAxis and YAxis.
        /// </summary>
        public bool ClosestParameter(Point3d point, out double u, out double v)
        {
            Vector3d d = point - Origin;
            u = Vector3d.Multiply(d, XAxis);
            v = Vector3d.Multiply(d, YAxis);
            return IsValid;
        }
    }

    /// <summary>
    /// A 4x4 affine matrix, row-major: a point p maps to M * p. A * B applies B first, then A.
    /// </summary>
    public struct Transform
    {
        internal readonly double M00, M01, M02, M03;
        internal readonly double M10, M11, M12, M13;
        internal readonly double M20, M21, M22, M23;
        internal readonly double M30, M31, M32, M33;

        private Transform(double m00, double m01, double m02, double m03,
            double m10, double m11, double m12, double m13,
            double m20, double m21, double m22, double m23,
            double m30, double m31, double m32, double m33)
        {
            M00 = m00; M01 = m01; M02 = m02; M03 = m03;
            M10 = m10; M11 = m11; M12 = m12; M13 = m13;
            M20 = m20; M21 = m21; M22 = m22; M23 = m23;
            M30 = m30; M31 = m31; M32 = m32; M33 = m33;
        }

        // Builds an affine matrix from its linear rows and translation.
        private Transform(Vector3d row0, Vector3d row1, Vector3d row2, Vector3d translation)
            : this(row0.X, row0.Y, row0.Z, translation.X,
                row1.X, row1.Y, row1.Z, translation.Y,
                row2.X, row2.Y, row2.Z, translation.Z,
                0, 0, 0, 1)
        {
        }

        public static Transform Identity => new Transform(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, new Vector3d(0, 0, 0));

        public static Transform Translation(Vector3d motion)
        {
            return new Transform(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, motion);
        }

        /// <summary>
        /// Uniform scale about the anchor point, which stays fixed.
        /// </summary>
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            return new Transform(scaleFactor * Vector3d.XAxis, scaleFactor * Vector3d.YAxis, scaleFactor * Vector3d.ZAxis,
                (1 - scaleFactor) * (anchor - Point3d.Origin));
        }

        /// <summary>
        /// Reflection through the plane: p maps to p - 2((p - O)·n)n.
        /// </summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            Vector3d n = mirrorPlane.ZAxis;
            double d = Vector3d.Multiply(mirrorPlane.Origin - Point3d.Origin, n);
            return new Transform(Vector3d.XAxis - 2 * n.X * n, Vector3d.YAxis - 2 * n.Y * n, Vector3d.ZAxis - 2 * n.Z * n,
                2 * d * n);
        }

        /// <summary>
        /// Maps coordinates relative to plane0 to coordinates relative to plane1: the point
        /// O0 + a X0 + b Y0 + c Z0 gets its coordinates along plane1's axes from plane1's origin.
        /// </summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            Vector3d offset = plane0.Origin - plane1.Origin;
            Vector3d x = plane1.XAxis;
            Vector3d y = plane1.YAxis;
            Vector3d z = plane1.ZAxis;
            return new Transform(
                new Vector3d(Vector3d.Multiply(plane0.XAxis, x), Vector3d.Multiply(plane0.YAxis, x), Vector3d.Multiply(plane0.ZAxis, x)),
                new Vector3d(Vector3d.Multiply(plane0.XAxis, y), Vector3d.Multiply(plane0.YAxis, y), Vector3d.Multiply(plane0.ZAxis, y)),
                new Vector3d(Vector3d.Multiply(plane0.XAxis, z), Vector3d.Multiply(plane0.YAxis, z), Vector3d.Multiply(plane0.ZAxis, z)),
                new Vector3d(Vector3d.Multiply(offset, x), Vector3d.Multiply(offset, y), Vector3d.Multiply(offset, z)));
        }

        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform(
                a.M00 * b.M00 + a.M01 * b.M10 + a.M02 * b.M20 + a.M03 * b.M30,
                a.M00 * b.M01 + a.M01 * b.M11 + a.M02 * b.M21 + a.M03 * b.M31,
                a.M00 * b.M02 + a.M01 * b.M12 + a.M02 * b.M22 + a.M03 * b.M32,
                a.M00 * b.M03 + a.M01 * b.M13 + a.M02 * b.M23 + a.M03 * b.M33,
                a.M10 * b.M00 + a.M11 * b.M10 + a.M12 * b.M20 + a.M13 * b.M30,
                a.M10 * b.M01 + a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31,
                a.M10 * b.M02 + a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32,
                a.M10 * b.M03 + a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
                a.M20 * b.M00 + a.M21 * b.M10 + a.M22 * b.M20 + a.M23 * b.M30,
                a.M20 * b.M01 + a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31,
                a.M20 * b.M02 + a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32,
                a.M20 * b.M03 + a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
                a.M30 * b.M00 + a.M31 * b.M10 + a.M32 * b.M20 + a.M33 * b.M30,
                a.M30 * b.M01 + a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31,
                a.M30 * b.M02 + a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32,
                a.M30 * b.M03 + a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33);
        }
    }

    public struct Interval
    {
        private readonly double t0;
        private readonly double t1;

        public Interval(double t0, double t1)
        {
            this.t0 = t0;
            this.t1 = t1;
        }

        public double Min => Math.Min(t0, t1);
        public double Max => Math.Max(t0, t1);
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
        }
    }

    /// <summary>
    /// A circular arc centred on the plane's origin, starting on its X axis and sweeping the angle
    /// (radians) towards its Y axis.
    /// </summary>
    public struct Arc
    {
        public Arc(Plane plane, double radius, double angleRadians)
        {
            Plane = plane;
            Radius = radius;
            AngleDomain = new Interval(0, angleRadians);
        }

        public Plane Plane { get; }
        public double Radius { get; }
        public Interval AngleDomain { get; }
    }
}
