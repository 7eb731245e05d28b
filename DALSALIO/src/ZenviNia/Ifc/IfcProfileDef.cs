using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;
using Rhino.Geometry;

namespace ZenviNia.Ifc
{
   public abstract class IfcProfileDef : BaseClassIfc, IfcResourceObjectSelect
   {
      internal string mProfileName = "";
      public string Name { get { return mProfileName; } }
      public class CurveArrayOptions
      {
         public Autodesk.Revit.DB.ReferencePlane ReferencePlane { get; set; }
      }
      /// <summary>
      /// The profile's closed loops as Revit curves, placed by tr; null for a profile that cannot
      /// give them.
      /// </summary>
      internal virtual Autodesk.Revit.DB.CurveArrArray getCrvArray(Autodesk.Revit.ApplicationServices.Application app, Transform tr, CurveArrayOptions options) { return null; }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // The first attribute is read only to move pos past it, so the name is read from the
         // second.
         ParserSTEP.StripEnum(str, ref pos, len);
         mProfileName = ParserSTEP.StripString(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj) { mProfileName = jString(obj, "ProfileName", mProfileName); }
      /// <summary>
      /// All curves go into one CurveArray, a single loop, so the caller must give them end to
      /// start in order.
      /// </summary>
      protected static Autodesk.Revit.DB.CurveArrArray loop(params Autodesk.Revit.DB.Curve[] curves)
      {
         Autodesk.Revit.DB.CurveArray curveArray = new Autodesk.Revit.DB.CurveArray();
         foreach (Autodesk.Revit.DB.Curve curve in curves)
            curveArray.Append(curve);
         Autodesk.Revit.DB.CurveArrArray result = new Autodesk.Revit.DB.CurveArrArray();
         result.Append(curveArray);
         return result;
      }
   }
   /// <summary>
   /// A profile given by dimensions about its 2D Position (the origin when unset).
   /// </summary>
   public abstract class IfcParameterizedProfileDef : IfcProfileDef
   {
      internal int mPosition;
      public IfcAxis2Placement2D Position { get { return mDatabase[mPosition] as IfcAxis2Placement2D; } }
      /// <summary>
      /// A point given in profile coordinates, placed by Position then tr.
      /// </summary>
      protected Point3d place(double x, double y, Transform tr)
      {
         Point3d point = new Point3d(x, y, 0);
         // Position is applied before tr, so tr places the already positioned profile; with no
         // Position the point stays in profile coordinates.
         if (Position != null)
            point.Transform(Position.Transform);
         point.Transform(tr);
         return point;
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // STEP order is the base attributes, then Position, then the subclass's dimensions, so
         // the base must read first.
         base.parse(str, ref pos, release, len);
         mPosition = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mPosition = jLink(obj, "Position", mPosition);
      }
   }
   public class IfcRectangleProfileDef : IfcParameterizedProfileDef
   {
      internal double mXDim, mYDim;
      internal IfcConstraint mConstraintXDim = null, mConstraintYDim = null;
      internal string mXDimEFcode = "", mYDimEFcode = "";
      public double XDim { get { return mXDim; } }
      public double YDim { get { return mYDim; } }
      /// <summary>
      /// The bottom left corner and the full bottom and left edges.
      /// </summary>
      internal class Setout
      {
         internal Point3d mBotLeft;
         internal Vector3d mXAxis, mYAxis;
      }
      internal Setout ExtractSetOut(Transform tr)
      {
         // The rectangle is centred on the Position origin: XDim 400 and YDim 200 put the bottom
         // left at (-200, -100) before placement.
         Point3d botLeft = place(-mXDim / 2, -mYDim / 2, tr);
         // The axes are differences of placed points, so they carry Position's rotation and tr's
         // scale and span the full edges, 400 and 200 long in that example, not unit vectors.
         return new Setout() { mBotLeft = botLeft, mXAxis = place(mXDim / 2, -mYDim / 2, tr) - botLeft, mYAxis = place(-mXDim / 2, mYDim / 2, tr) - botLeft };
      }
      internal override Autodesk.Revit.DB.CurveArrArray getCrvArray(Autodesk.Revit.ApplicationServices.Application app, Transform tr, CurveArrayOptions options)
      {
         // Corners run counterclockwise in profile coordinates, starting bottom left.
         Point3d[] corners = new Point3d[] { place(-mXDim / 2, -mYDim / 2, tr), place(mXDim / 2, -mYDim / 2, tr), place(mXDim / 2, mYDim / 2, tr), place(-mXDim / 2, mYDim / 2, tr) };
         // The (i + 1) % 4 index sends the last edge back to the first corner, closing the loop.
         Autodesk.Revit.DB.Curve[] lines = Enumerable.Range(0, 4).Select(i => DALSALIO.draviRix.CreateLine(app, corners[i], corners[(i + 1) % 4])).ToArray();
         // One edge that CreateLine could not make voids the whole profile rather than leaving an
         // open loop.
         return lines.Contains(null) ? null : loop(lines);
      }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterX(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "XDim", mXDimEFcode, mConstraintXDim, linkedParameters); }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterY(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "YDim", mYDimEFcode, mConstraintYDim, linkedParameters); }
      internal override bool setConstraintReference(IfcReference r, IfcConstraint constraint)
      {
         // Names match ignoring case; any other attribute goes to the base, whose answer is
         // returned.
         if (string.Compare(r.mAttributeIdentifier, "XDim", true) == 0)
            mConstraintXDim = constraint;
         else if (string.Compare(r.mAttributeIdentifier, "YDim", true) == 0)
            mConstraintYDim = constraint;
         else
            return base.setConstraintReference(r, constraint);
         return true;
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mXDim = ParserSTEP.StripDouble(str, ref pos, len);
         mYDim = ParserSTEP.StripDouble(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mXDim = jDouble(obj, "XDim", mXDim);
         mYDim = jDouble(obj, "YDim", mYDim);
      }
      internal override void parseEFCode(JObject obj)
      {
         mXDimEFcode = processEFCode(extractString(obj["XDimEFcode"]));
         mYDimEFcode = processEFCode(extractString(obj["YDimEFcode"]));
      }
   }
   public class IfcCircleProfileDef : IfcParameterizedProfileDef
   {
      internal double mRadius;
      internal IfcConstraint mConstraintRadius = null;
      internal string mRadiusEFcode = "", mDiameterEFcode = "";
      public double Radius { get { return mRadius; } }
      /// <summary>
      /// Two half circles, as a Revit extrusion profile cannot be one closed arc.
      /// </summary>
      internal override Autodesk.Revit.DB.CurveArrArray getCrvArray(Autodesk.Revit.ApplicationServices.Application app, Transform tr, CurveArrayOptions options)
      {
         // Both arcs share the points at +R and -R on x; the first passes through (0, R), the
         // second through (0, -R) back to start. Radius 50 gives (50, 0), (0, 50), (-50, 0), (0,
         // -50).
         Point3d start = place(mRadius, 0, tr), end = place(-mRadius, 0, tr);
         return loop(DALSALIO.draviRix.CreateArc(app, start, place(0, mRadius, tr), end), DALSALIO.draviRix.CreateArc(app, end, place(0, -mRadius, tr), start));
      }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterRadius(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "Radius", mRadiusEFcode, mConstraintRadius, linkedParameters); }
      /// <summary>
      /// Diameter has no constraint of its own, so null is passed.
      /// </summary>
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterDiameter(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "Diameter", mDiameterEFcode, null, linkedParameters); }
      internal override bool setConstraintReference(IfcReference r, IfcConstraint constraint)
      {
         // Only Radius is constrained here; every other attribute is left to the base.
         if (string.Compare(r.mAttributeIdentifier, "Radius", true) != 0)
            return base.setConstraintReference(r, constraint);
         mConstraintRadius = constraint;
         return true;
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mRadius = ParserSTEP.StripDouble(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRadius = jDouble(obj, "Radius", mRadius);
      }
      internal override void parseEFCode(JObject obj)
      {
         mRadiusEFcode = processEFCode(extractString(obj["RadiusEFcode"]));
         mDiameterEFcode = processEFCode(extractString(obj["DiameterEFcode"]));
      }
   }

   /// <summary>
   /// A placement: a located, oriented frame, and the transform from it to its parent's
   /// coordinates.
   /// </summary>
   public abstract class IfcPlacement : BaseClassIfc
   {
      internal int mLocation, mRefDirection;
      public IfcCartesianPoint Location { get { return mDatabase[mLocation] as IfcCartesianPoint; } }
      public IfcDirection RefDirection { get { return mDatabase[mRefDirection] as IfcDirection; } }
      internal abstract Plane Plane { get; }
      internal Transform Transform { get { return Transform.ChangeBasis(Plane, Plane.WorldXY); } }
      /// <summary>
      /// True when the frame's axes are the world's (whatever its location).
      /// </summary>
      public bool IsXYPlane { get { Plane plane = Plane; return plane.XAxis.IsParallelTo(Vector3d.XAxis, 1e-6) == 1 && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, 1e-6) == 1; } }
      /// <summary>
      /// A missing Location places the frame at the world origin.
      /// </summary>
      protected Point3d origin { get { IfcCartesianPoint location = Location; return location == null ? Point3d.Origin : location.Point3d; } }
   }
   public class IfcAxis2Placement2D : IfcPlacement
   {
      internal override Plane Plane
      {
         get
         {
            Vector3d x = RefDirection == null ? Vector3d.XAxis : RefDirection.Vector3d;
            // Y is Z cross X, X turned 90° counterclockwise: X (0, 1, 0) gives Y (-1, 0, 0).
            return new Plane(origin, x, Vector3d.CrossProduct(Vector3d.ZAxis, x));
         }
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         mLocation = ParserSTEP.StripLink(str, ref pos, len);
         mRefDirection = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mLocation = jLink(obj, "Location", mLocation);
         mRefDirection = jLink(obj, "RefDirection", mRefDirection);
      }
   }
   public class IfcAxis2Placement3D : IfcPlacement
   {
      internal int mAxis;
      public IfcDirection Axis { get { return mDatabase[mAxis] as IfcDirection; } }
      /// <summary>
      /// Z is Axis (world Z when unset); X is RefDirection made square to it (world X when unset).
      /// </summary>
      internal override Plane Plane
      {
         get
         {
            Vector3d z = Axis == null ? Vector3d.ZAxis : Axis.Vector3d;
            // With no RefDirection, X is world X unless Axis lies along it either way (nonzero
            // result), when world Z is used, so the cross products never vanish. Axis (1, 0, 0)
            // gives X (0, 0, 1) and Y (0, -1, 0).
            Vector3d x = RefDirection == null ? (z.IsParallelTo(Vector3d.XAxis) == 0 ? Vector3d.XAxis : Vector3d.ZAxis) : RefDirection.Vector3d;
            Vector3d y = Vector3d.CrossProduct(z, x);
            // X is rebuilt as Y cross Z so it is square to Z even when RefDirection is not: Z (0,
            // 0, 1) and RefDirection (1, 0, 1) give Y (0, 1, 0) and X (1, 0, 0).
            return new Plane(origin, Vector3d.CrossProduct(y, z), y);
         }
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // In 3D the STEP order is Location, Axis, RefDirection, unlike the 2D placement.
         mLocation = ParserSTEP.StripLink(str, ref pos, len);
         mAxis = ParserSTEP.StripLink(str, ref pos, len);
         mRefDirection = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mLocation = jLink(obj, "Location", mLocation);
         mAxis = jLink(obj, "Axis", mAxis);
         mRefDirection = jLink(obj, "RefDirection", mRefDirection);
      }
   }
   public class IfcCartesianPoint : BaseClassIfc
   {
      internal double[] mCoordinates = new double[3];
      internal IfcConstraint mConstraintCoordinateX = null, mConstraintCoordinateY = null, mConstraintCoordinateZ = null;
      internal string mCoordinateXEFcode = "", mCoordinateYEFcode = "", mCoordinateZEFcode = "";
      public IEnumerable<double> Coordinates { get { return mCoordinates; } }
      public Point3d Point3d { get { return new Point3d(mCoordinates[0], mCoordinates[1], mCoordinates[2]); } }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterX(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "CoordinateX", mCoordinateXEFcode, mConstraintCoordinateX, linkedParameters); }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterY(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "CoordinateY", mCoordinateYEFcode, mConstraintCoordinateY, linkedParameters); }
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterZ(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters) { return familyParameter(famDoc, od, "CoordinateZ", mCoordinateZEFcode, mConstraintCoordinateZ, linkedParameters); }
      /// <summary>
      /// A reference to "Coordinates" at list position 1, 2 or 3 constrains X, Y or Z.
      /// </summary>
      internal override bool setConstraintReference(IfcReference r, IfcConstraint constraint)
      {
         // Only a reference with exactly one list position is handled here; a position outside 1
         // to 3 returns false instead of going to the base.
         if (string.Compare(r.mAttributeIdentifier, "Coordinates", true) != 0 || r.mListPositions.Count != 1)
            return base.setConstraintReference(r, constraint);
         int position = r.mListPositions[0];
         if (position == 1)
            mConstraintCoordinateX = constraint;
         else if (position == 2)
            mConstraintCoordinateY = constraint;
         else if (position == 3)
            mConstraintCoordinateZ = constraint;
         else
            return false;
         return true;
      }
      private void setCoordinates(IEnumerable<double> coordinates)
      {
         // A fresh array means missing coordinates are zero: a 2D point (3, 4) becomes (3, 4, 0);
         // any beyond three are ignored.
         mCoordinates = new double[3];
         int i = 0;
         foreach (double coordinate in coordinates.Take(3))
            mCoordinates[i++] = coordinate;
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len) { setCoordinates(ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, len)).Select(ParserSTEP.ParseDouble)); }
      internal override void parseJObject(JObject obj)
      {
         JArray coordinates = jValue(obj, "Coordinates") as JArray;
         // Without a Coordinates array the current values stay.
         if (coordinates != null)
            setCoordinates(coordinates.Select(x => x.Value<double>()));
      }
      internal override void parseEFCode(JObject obj)
      {
         mCoordinateXEFcode = processEFCode(extractString(obj["CoordinateXEFcode"]));
         mCoordinateYEFcode = processEFCode(extractString(obj["CoordinateYEFcode"]));
         mCoordinateZEFcode = processEFCode(extractString(obj["CoordinateZEFcode"]));
      }
   }
   public class IfcDirection : BaseClassIfc
   {
      /// <summary>
      /// Until parsed or given, the direction is world X.
      /// </summary>
      internal double[] mDirectionRatios = new double[] { 1, 0, 0 };
      /// <summary>
      /// A two-ratio direction gets z of 0.
      /// </summary>
      public Vector3d Vector3d { get { return new Vector3d(mDirectionRatios[0], mDirectionRatios[1], mDirectionRatios.Length > 2 ? mDirectionRatios[2] : 0); } }
      internal IfcDirection() : base() { }
      internal IfcDirection(DatabaseIfc db, double x, double y, double z) : base(db) { mDirectionRatios = new double[] { x, y, z }; }
      /// <summary>
      /// The ratios are copied so the two directions never share one array.
      /// </summary>
      internal IfcDirection(DatabaseIfc db, IfcDirection d) : base(db, d) { mDirectionRatios = d.mDirectionRatios.ToArray(); }
      internal override bool isDuplicate(BaseClassIfc e)
      {
         IfcDirection d = e as IfcDirection;
         // Directions count as duplicates when they point the same way, whatever their length: (2,
         // 0, 0) matches (1, 0, 0), but (-1, 0, 0) does not.
         return d != null && Vector3d.IsParallelTo(d.Vector3d, 1e-6) == 1;
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len) { mDirectionRatios = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, len)).Select(ParserSTEP.ParseDouble).ToArray(); }
      internal override void parseJObject(JObject obj)
      {
         JArray ratios = jValue(obj, "DirectionRatios") as JArray;
         if (ratios != null)
            mDirectionRatios = ratios.Select(x => x.Value<double>()).ToArray();
      }
   }
}
