// Stand-in for the Revit API (Autodesk.Revit.DB geometry): points, planes, curves, solids, faces and
// references. Written from its callers in this repo, not Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentsInconsistentException : System.ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
        public static XYZ operator *(XYZ a, double s) { return new XYZ(a.X * s, a.Y * s, a.Z * s); }
        public static XYZ operator /(XYZ a, double s) { return new XYZ(a.X / s, a.Y / s, a.Z / s); }

        public double GetLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }

        public XYZ Normalize()
        {
            double length = GetLength();
            return length < 1e-12 ? Zero : this / length;
        }

        public double DotProduct(XYZ source) { return X * source.X + Y * source.Y + Z * source.Z; }

        public XYZ CrossProduct(XYZ source)
        {
            return new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        }

        public double DistanceTo(XYZ source) { return (this - source).GetLength(); }
        public bool IsAlmostEqualTo(XYZ source) { return IsAlmostEqualTo(source, 1e-9); }
        public bool IsAlmostEqualTo(XYZ source, double tolerance) { return DistanceTo(source) <= tolerance; }
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }
        public double U { get; }
        public double V { get; }
    }

    public class Plane
    {
        public Plane(XYZ xVec, XYZ yVec, XYZ origin)
        {
            Origin = origin;
            XVec = xVec.Normalize();
            Normal = XVec.CrossProduct(yVec).Normalize();
            YVec = Normal.CrossProduct(XVec);
        }

        public Plane(XYZ normal, XYZ origin)
        {
            Origin = origin;
            Normal = normal.Normalize();
            XYZ helper = Math.Abs(Normal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            XVec = helper.CrossProduct(Normal).Normalize();
            YVec = Normal.CrossProduct(XVec);
        }

        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal { get; }

        internal double DistanceTo(XYZ p) { return Math.Abs((p - Origin).DotProduct(Normal)); }
        internal UV Project(XYZ p) { XYZ d = p - Origin; return new UV(d.DotProduct(XVec), d.DotProduct(YVec)); }
    }

    public class Reference
    {
        internal Reference(Element element, object target)
        {
            ElementId = element == null ? ElementId.InvalidElementId : element.Id;
            Target = target;
        }
        public ElementId ElementId { get; }
        // The element, face or curve referred to.
        internal object Target { get; }
    }

    public class ReferenceArray : IEnumerable<Reference>
    {
        readonly List<Reference> items = new List<Reference>();
        public int Size { get { return items.Count; } }
        public void Append(Reference reference) { items.Add(reference); }
        public void Insert(Reference item, int index) { items.Insert(index, item); }
        [IndexerName("ItemAt")]
        public Reference this[int index] { get { return items[index]; } }
        public IEnumerator<Reference> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Revit's Options also carries settings such as DetailLevel, View and
    /// IncludeNonVisibleObjects; this stub keeps only ComputeReferences, so callers can set nothing
    /// else.
    /// </summary>
    public class Options
    {
        public bool ComputeReferences { get; set; }
    }

    public abstract class GeometryObject
    {
        internal GeometryObject() { }
    }

    public abstract class Curve : GeometryObject
    {
        internal Reference reference;
        public Reference Reference { get { return reference; } }
        public abstract XYZ GetEndPoint(int index);
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract double Length { get; }
    }

    public class Line : Curve
    {
        readonly XYZ start, end;

        Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < 0.00256)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction { get { return (end - start).Normalize(); } }
        public override double Length { get { return start.DistanceTo(end); } }

        public override XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return index == 0 ? start : end;
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            return normalized ? start + (end - start) * parameter : start + Direction * parameter;
        }
    }

    public class Arc : Curve
    {
        double startAngle, endAngle;

        Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            XDirection = xDirection;
            YDirection = yDirection;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        // The arc from end0 through pointOnArc to end1.
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - end1, b = pointOnArc - end1;
            XYZ axb = a.CrossProduct(b);
            double d = 2 * axb.DotProduct(axb);
            if (d < 1e-18)
                throw new ArgumentException("The three points are collinear or coincident.");
            XYZ center = end1 + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / d;
            double radius = end0.DistanceTo(center);
            XYZ normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            double angle = Math.Atan2((end1 - center).DotProduct(y), (end1 - center).DotProduct(x));
            if (angle <= 1e-12)
                angle += 2 * Math.PI;
            return new Arc(center, radius, x, y, 0, angle);
        }

        // Angles are measured from the plane's XVec toward its YVec.
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            if (radius <= 0)
                throw new ArgumentException("The radius must be positive.", nameof(radius));
            if (endAngle <= startAngle)
                throw new ArgumentException("The end angle must be greater than the start angle.", nameof(endAngle));
            return new Arc(plane.Origin, radius, plane.XVec, plane.YVec, startAngle, endAngle);
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public override double Length { get { return Radius * (endAngle - startAngle); } }

        XYZ At(double angle) { return Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle)); }

        public override XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return At(index == 0 ? startAngle : endAngle);
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            return At(normalized ? startAngle + (endAngle - startAngle) * parameter : parameter);
        }
    }

    public class CurveArray
    {
        readonly List<Curve> items = new List<Curve>();
        public int Size { get { return items.Count; } }
        public bool IsEmpty { get { return items.Count == 0; } }
        public void Append(Curve curve) { items.Add(curve); }
        public Curve get_Item(int index) { return items[index]; }
        [IndexerName("ItemAt")]
        public Curve this[int index] { get { return items[index]; } }
        public IEnumerator<Curve> GetEnumerator() { return items.ToList().GetEnumerator(); }
    }

    public class CurveArrArray : IEnumerable<CurveArray>
    {
        readonly List<CurveArray> items = new List<CurveArray>();
        public bool IsEmpty { get { return items.Count == 0; } }
        public void Append(CurveArray curveArray) { items.Add(curveArray); }
        [IndexerName("ItemAt")]
        public CurveArray this[int index] { get { return items[index]; } }
        public IEnumerator<CurveArray> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves;
        CurveLoop(List<Curve> curves) { this.curves = curves; }

        public static CurveLoop Create(IList<Curve> curves)
        {
            for (int i = 0; i + 1 < curves.Count; i++)
            {
                if (curves[i].GetEndPoint(1).DistanceTo(curves[i + 1].GetEndPoint(0)) > 1e-6)
                    throw new ArgumentException("The curves are not contiguous: curve " + i + " does not end where curve " + (i + 1) + " starts.", nameof(curves));
            }
            return new CurveLoop(curves.ToList());
        }

        public IEnumerator<Curve> GetEnumerator() { return curves.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Revit's GeometryElement implements IEnumerable&lt;GeometryObject&gt;, so LINQ methods work
    /// on it; this stub only offers GetEnumerator, which is enough for foreach but not for LINQ.
    /// </summary>
    public class GeometryElement : GeometryObject
    {
        readonly List<GeometryObject> items;
        internal GeometryElement(IEnumerable<GeometryObject> items) { this.items = items.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }
        public FaceArray Faces { get; }
    }

    /// <summary>
    /// Revit's FaceArray implements IEnumerable; this stub does not declare the interface and only
    /// exposes GetEnumerator, so foreach works but the array cannot be passed where an IEnumerable
    /// is expected.
    /// </summary>
    public class FaceArray
    {
        readonly List<Face> items;
        internal FaceArray(IEnumerable<Face> faces) { items = faces.ToList(); }
        public IEnumerator<Face> GetEnumerator() { return items.GetEnumerator(); }
    }

    public abstract class Face : GeometryObject
    {
        internal Func<double, double, bool> inside;
        public Reference Reference { get; internal set; }
        /// <summary>
        /// Revit answers from the face's own boundary. This stub calls the inside delegate set when
        /// the face was built, and throws NullReferenceException if that delegate was never set.
        /// </summary>
        public bool IsInside(UV point) { return inside(point.U, point.V); }
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, XYZ normal)
        {
            Origin = origin;
            XVector = xVector;
            YVector = yVector;
            FaceNormal = normal;
        }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal { get; }
        public XYZ Normal { get { return FaceNormal; } }
    }

    public class CylindricalFace : Face
    {
        /// <summary>
        /// Revit's CylindricalFace exposes the cylinder's Axis, Origin and radius vectors; this
        /// stub has no members beyond those of Face.
        /// </summary>
        internal CylindricalFace() { }
    }
}
