/*
 * Models a solid made by sweeping a profile along a direction for a set depth, and turns it into a
 * Revit family extrusion with reference planes, face alignments and labelled dimensions. The
 * direction is stored as an index into the owning database, while the depth is a plain number;
 * both are read and written in the same order after the base attributes across JSON, STEP and XML.
 * setFamily combines the caller's transform with the placement, builds a sketch plane and a base
 * plane, converts the profile to curves and creates the extrusion. It then adds top and base
 * planes, a depth dimension, an offset dimension for the placement location, and circle or
 * rectangle profile dimensions. Each of these dimensions gets a family parameter when one can be
 * found. The depth parameter comes first from an EF code override filled by parseEFCode, and
 * otherwise from a constraint registered through setConstraintReference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZenviNia.Ifc
{
   public class IfcExtrudedAreaSolid : IfcSweptAreaSolid
   {
      /// <summary>
      /// Database index of the direction entity. ExtrudedDirection resolves it by looking it up in
      /// mDatabase and casting, so an entry of another type gives null.
      /// </summary>
      private int mExtrudedDirection;
      /// <summary>
      /// Scales the direction vector in ExtrudeEnd and setFamily, so together they give the full
      /// extent of the sweep.
      /// </summary>
      private double mDepth;
      /// <summary>
      /// Matches the attribute name "Depth" case-insensitively, so "depth" or "DEPTH" also store
      /// the constraint here and return true. Any other name is passed to the base class, and its
      /// answer is returned.
      /// </summary>
      internal override bool setConstraintReference(IfcReference r, IfcConstraint constraint) { if (string.Compare(r.mAttributeIdentifier, "Depth", true) == 0) mConstraintDepth = constraint; else return base.setConstraintReference(r, constraint); return true; }
      /// <summary>
      /// An EF code override is tried first. Only when it yields nothing does the depth constraint
      /// create or find the parameter, and the result is null when neither source is present.
      /// </summary>
      internal Autodesk.Revit.DB.FamilyParameter FamilyParameterDepth(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, List<string> linkedParameters)
      {
         Autodesk.Revit.DB.FamilyParameter fp = null;
         OverrideParameterDepth(famDoc, od, ref fp);
         if (fp != null)
            return fp;
         return mConstraintDepth == null ? null : mConstraintDepth.createOrFindFamilyParameter(famDoc, od, IfcLogicalEnum.UNKNOWN, linkedParameters);
      }
      /// <summary>
      /// An empty EF code leaves familyParameter untouched. A code containing '*', '-' or '+' and
      /// no '/' is treated as a formula, so "a*2" builds a calculated parameter. "a/2" and "a*b/2"
      /// instead go to the property search. That search scans the single-value properties of od for
      /// an exact, case-sensitive code match and stops at the first one whose name is an existing
      /// family parameter. A match without such a parameter resets familyParameter to null.
      /// </summary>
      private void OverrideParameterDepth(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, ref Autodesk.Revit.DB.FamilyParameter familyParameter)
      {
         string ef = mDepthEFcode;
         if (string.IsNullOrEmpty(ef))
            return;
         if ((ef.Contains('*') || ef.Contains('-') || ef.Contains('+')) && !ef.Contains('/'))
            familyParameter = calculatedParameter(famDoc, od, "Depth", ef, true);
         else
         {
            foreach (IfcPropertySingleValue psv in od.Extract<IfcPropertySingleValue>())
            {
               if (string.Compare(psv.mEFcode, ef) == 0)
               {
                  familyParameter = famDoc.FamilyManager.get_Parameter(psv.Name);
                  if (familyParameter != null)
                     return;
               }
            }
         }
      }
      /// <summary>
      /// Returns null when there is no profile, when the sweep is not along global Z, or when the
      /// profile yields no curves. Otherwise the extrusion is appended to ca and returned, even if
      /// the later dimensioning fails or returns early.
      /// </summary>
      public override Autodesk.Revit.DB.CombinableElement setFamily(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, Rhino.Geometry.Transform tr, bool solid, Autodesk.Revit.DB.CombinableElementArray ca, List<string> linkedParameters)
      {
         IfcProfileDef prof = SweptArea;
         if (prof == null)
            return null;

         // The direction spans the whole sweep: a direction of (0,0,1) with depth 3 gives (0,0,3).
         Rhino.Geometry.Vector3d direction = ExtrudedDirection.Vector3d * mDepth;
         // Rhino's IsParallelTo returns 1 for parallel, -1 for opposite and 0 otherwise, within
         // the given angle in radians.
         int nZ = direction.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, 0.00017453292519943294); // 0.01 degrees
         if (nZ == 0) //only extrude via Z allowed
            return null;

         Rhino.Geometry.Transform tr3, trReversedPlacement = Rhino.Geometry.Transform.Identity;
         // For a downward sweep, the placement is shifted to the far end and Z is flipped so the
         // extrusion grows upward over the same volume. For example, (0,0,-3) translates the frame
         // by (0,0,-3) and then extrudes (0,0,3).
         bool isReversed = (nZ == -1);
         if (isReversed)
         {
            trReversedPlacement = Rhino.Geometry.Transform.Translation(direction);
            direction = new Rhino.Geometry.Vector3d(direction.X, direction.Y, -direction.Z);
         }

         // Rhino applies the rightmost factor first, so a point is shifted for reversal, then
         // placed by PositionTransform, then moved by the caller's tr.
         tr3 = tr * PositionTransform * trReversedPlacement;
         double tol = mDatabase.Tolerance;
         const double angleTol = 0.0017453292519943296; // 0.1 degrees

         Rhino.Geometry.Point3d origin = Rhino.Geometry.Point3d.Origin;
         Rhino.Geometry.Point3d pointZ = new Rhino.Geometry.Point3d(0, 0, 1);
         Rhino.Geometry.Point3d pointX = new Rhino.Geometry.Point3d(1, 0, 0);
         Rhino.Geometry.Point3d pointY = new Rhino.Geometry.Point3d(0, 1, 0);
         // Points are transformed rather than vectors so that tr3's translation reaches the
         // origin. The axes below are then differences of transformed points.
         origin.Transform(tr3);
         pointX.Transform(tr3);
         pointY.Transform(tr3);
         pointZ.Transform(tr3);
         Rhino.Geometry.Plane plane = new Rhino.Geometry.Plane(origin, pointX, pointY);
         Autodesk.Revit.DB.SketchPlane sketchPlane = DALSALIO.draviRix.CreateSketchPlane(famDoc, plane);
         // Brings the sweep vector into the same frame as the plane, so its length and its sign
         // relative to plane.ZAxis can be compared below.
         direction.Transform(tr3);
         Rhino.Geometry.Vector3d zAxis = pointZ - origin;
         Rhino.Geometry.Vector3d xAxis = pointX - origin;
         Rhino.Geometry.Vector3d yAxis = pointY - origin;
         zAxis.Unitize();
         xAxis.Unitize();
         yAxis.Unitize();
         // nZ is reused here to test whether the transformed profile normal is vertical. That
         // result decides which views host the planes and dimensions.
         nZ = zAxis.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, angleTol);

         // Views are looked up by name. "Back side" is a fallback for "Back", and the three roles
         // start as plan, back and left, being swapped below when the profile is not horizontal.
         Autodesk.Revit.DB.View viewRefLevel = DALSALIO.draviRix.findView(famDoc, "Ref. Level");
         Autodesk.Revit.DB.View viewBack = DALSALIO.draviRix.findView(famDoc, "Back");
         Autodesk.Revit.DB.View viewLeft = DALSALIO.draviRix.findView(famDoc, "Left");
         if (viewBack == null)
            viewBack = DALSALIO.draviRix.findView(famDoc, "Back side");
         Autodesk.Revit.DB.View viewLeftRight = viewRefLevel;
         Autodesk.Revit.DB.View viewFrontback = viewBack;
         Autodesk.Revit.DB.View viewCrosssection = viewLeft;

         // An existing plane at the origin facing zAxis within tolerance is reused. Otherwise one
         // is created and named after the index, so mIndex 12 gives "Ext#12_Base".
         Autodesk.Revit.DB.ReferencePlane refBase = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, origin, zAxis, tol);
         string name = "Ext#" + mIndex;
         if (refBase == null)
         {
            // The free end is the origin. The depth dimension line further down starts from
            // refBase.FreeEnd.
            refBase = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(origin.X + xAxis.X, origin.Y + xAxis.Y, origin.Z + xAxis.Z),
               new Autodesk.Revit.DB.XYZ(origin.X, origin.Y, origin.Z), new Autodesk.Revit.DB.XYZ(origin.X + yAxis.X, origin.Y + yAxis.Y, origin.Z + yAxis.Z), viewFrontback);
            refBase.Name = name + "_Base";
         }

         // Curves are produced in the same tr3 frame as the sketch plane, with the base plane
         // passed in through the options.
         Autodesk.Revit.DB.CurveArrArray profile = prof.getCrvArray(famDoc.Application, tr3, new IfcProfileDef.CurveArrayOptions() { ReferencePlane = refBase });
         if (profile == null)
            return null;
         // The signed depth is ±1 times the length: a sweep of length 3 opposite the plane normal
         // gives -3, and one not parallel to it gives 0.
         Autodesk.Revit.DB.Extrusion ext = famDoc.FamilyCreate.NewExtrusion(solid, profile, sketchPlane, plane.ZAxis.IsParallelTo(direction) * direction.Length);
         ca.Append(ext);
         IfcCircleProfileDef circle = prof as IfcCircleProfileDef;
         // When the frame's axes do not line up with the global axes, the extrusion is returned
         // without any planes or dimensions. Circle profiles never take these early returns.
         if (nZ == 0)
         {
            nZ = zAxis.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angleTol);
            if (nZ == 0)
            {
               nZ = zAxis.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angleTol);
               if (nZ == 0 && circle == null)
                  return ext;
               // With the normal along Y, the profile's local X must lie along global X or Z.
               nZ = xAxis.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angleTol);
               if (nZ == 0)
               {
                  nZ = xAxis.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, angleTol);
                  if (nZ == 0 && circle == null)
                     return ext;
               }
               // A profile normal along Y puts the profile dimensions in the back view and the
               // depth dimensions in the left view.
               viewLeftRight = viewFrontback;
               viewFrontback = viewCrosssection;
            }
            else
            {
               // A profile normal along X needs the local X along global Y, and the profile
               // dimensions go to the left view while depth stays in the back view.
               nZ = xAxis.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angleTol);
               if (nZ == 0 && circle == null)
                  return ext;
               viewLeftRight = viewCrosssection;
            }
         }
         else
         {
            // A horizontal profile needs its local X along global X or Y, and it keeps the default
            // plan and back views.
            nZ = xAxis.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angleTol);
            if (nZ == 0 && xAxis.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angleTol) == 0 && circle == null)
               return ext;
         }
         // Any failure while adding planes, alignments or labels leaves the extrusion in place,
         // and it is still returned at the end.
         try
         {
            // pointTop is the far end of the sweep. The top plane is found or created there, like
            // the base plane, and named with "_Top".
            Rhino.Geometry.Point3d pointTop = origin + direction;
            Autodesk.Revit.DB.ReferencePlane refTop = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, pointTop, zAxis, tol);
            if (refTop == null)
            {
               refTop = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(pointTop.X + xAxis.X, pointTop.Y + xAxis.Y, pointTop.Z + xAxis.Z),
                  new Autodesk.Revit.DB.XYZ(pointTop.X, pointTop.Y, pointTop.Z), new Autodesk.Revit.DB.XYZ(pointTop.X + yAxis.X, pointTop.Y + yAxis.Y, pointTop.Z + yAxis.Z), viewFrontback);
               refTop.Name = name + "_Top";
            }
            // Regenerates the document so the new extrusion has faces that findFace can search.
            famDoc.Regenerate();
            // The bottom face faces -zAxis at the origin. The top face, found below, faces +zAxis
            // at pointTop.
            Autodesk.Revit.DB.PlanarFace face = DALSALIO.draviRix.findFace(ext, new Rhino.Geometry.Plane(origin, -zAxis), tol, angleTol);
            // Index 0 is the base plane and index 1 the top plane. The alignments, the depth
            // dimension and the offset dimensions below all rely on this order.
            Autodesk.Revit.DB.ReferenceArray references = new Autodesk.Revit.DB.ReferenceArray();
            Autodesk.Revit.DB.Reference referenceBase = DALSALIO.draviRix.GetReference(refBase);
            Autodesk.Revit.DB.Reference referenceTop = DALSALIO.draviRix.GetReference(refTop);
            references.Append(referenceBase);
            references.Append(referenceTop);
            Autodesk.Revit.DB.Dimension dimension = null;
            // Each alignment has its own catch, so a failure locking the bottom face still lets
            // the top face be tried.
            try
            {
               if (face != null)
                  dimension = famDoc.FamilyCreate.NewAlignment(viewFrontback, references[0], face.Reference);
            }
            catch (System.Exception) { }
            face = DALSALIO.draviRix.findFace(ext, new Rhino.Geometry.Plane(pointTop, zAxis), tol, angleTol);
            try
            {
               if (face != null)
                  dimension = famDoc.FamilyCreate.NewAlignment(viewFrontback, references[1], face.Reference);
            }
            catch (System.Exception) { }
            famDoc.Regenerate();
            // The line starts at the base plane's free end, which is the origin, and runs along
            // the sweep, so it spans from base to top.
            Autodesk.Revit.DB.Line line = DALSALIO.draviRix.CreateLine(famDoc.Application, refBase.FreeEnd, refBase.FreeEnd + new Autodesk.Revit.DB.XYZ(direction.X, direction.Y, direction.Z));
            famDoc.Regenerate();
            // The depth dimension measures base to top and is labelled with the depth family
            // parameter when one is found.
            dimension = famDoc.FamilyCreate.NewDimension(viewFrontback, line, references);
            Autodesk.Revit.DB.FamilyParameter fp = FamilyParameterDepth(famDoc, od, linkedParameters);
            if (fp != null)
               dimension.FamilyLabel = fp;

            // Only the first global axis that the plane normal lies along is used. The location
            // coordinate parameter on that axis labels a dimension from the global reference plane
            // to the placement point.
            IfcAxis2Placement3D position = Position;
            if (position != null)
            {
               if (plane.Normal.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, angleTol) != 0)
               {
                  fp = position.Location.FamilyParameterZ(famDoc, od, linkedParameters);
                  if (fp != null)
                  {
                     // When reversed, the origin was moved to the far end, so adding |direction.Z|
                     // recovers the placement height. For example, an origin at z=2 with a
                     // reversed sweep of 3 gives 5, which is the top plane at index 1. Offsets
                     // within tolerance of zero get no dimension.
                     double offset = origin.Z + (isReversed ? Math.Abs(direction.Z) : 0);
                     if (Math.Abs(offset) > mDatabase.Tolerance)
                     {
                        famDoc.Regenerate();
                        line = DALSALIO.draviRix.CreateLine(famDoc.Application, Autodesk.Revit.DB.XYZ.Zero, new Autodesk.Revit.DB.XYZ(0, 0, offset));
                        Autodesk.Revit.DB.ReferenceArray offsetReferences = new Autodesk.Revit.DB.ReferenceArray();
                        Autodesk.Revit.DB.ReferencePlane refGlobal = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, Rhino.Geometry.Point3d.Origin, Rhino.Geometry.Vector3d.ZAxis, tol);
                        offsetReferences.Append(refGlobal.GetReference());
                        offsetReferences.Append(references[isReversed ? 1 : 0]);
                        famDoc.Regenerate();
                        dimension = famDoc.FamilyCreate.NewDimension(viewFrontback, line, offsetReferences);
                        dimension.FamilyLabel = fp;
                     }
                  }
               }
               else if (plane.Normal.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angleTol) != 0)
               {
                  // Same as the Z case along X, measured from the global plane facing X.
                  fp = position.Location.FamilyParameterX(famDoc, od, linkedParameters);
                  if (fp != null)
                  {
                     double offset = origin.X + (isReversed ? Math.Abs(direction.X) : 0);
                     if (Math.Abs(offset) > mDatabase.Tolerance)
                     {
                        famDoc.Regenerate();
                        line = DALSALIO.draviRix.CreateLine(famDoc.Application, Autodesk.Revit.DB.XYZ.Zero, new Autodesk.Revit.DB.XYZ(offset, 0, 0));
                        Autodesk.Revit.DB.ReferenceArray offsetReferences = new Autodesk.Revit.DB.ReferenceArray();
                        Autodesk.Revit.DB.ReferencePlane refGlobal = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, Rhino.Geometry.Point3d.Origin, Rhino.Geometry.Vector3d.XAxis, tol);
                        offsetReferences.Append(refGlobal.GetReference());
                        offsetReferences.Append(references[isReversed ? 1 : 0]);
                        famDoc.Regenerate();
                        dimension = famDoc.FamilyCreate.NewDimension(viewFrontback, line, offsetReferences);
                        dimension.FamilyLabel = fp;
                     }
                  }
               }
               else if (plane.Normal.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angleTol) != 0)
               {
                  // Same as the Z case along Y, measured from the global plane facing Y.
                  fp = position.Location.FamilyParameterY(famDoc, od, linkedParameters);
                  if (fp != null)
                  {
                     double offset = origin.Y + (isReversed ? Math.Abs(direction.Y) : 0);
                     if (Math.Abs(offset) > mDatabase.Tolerance)
                     {
                        famDoc.Regenerate();
                        line = DALSALIO.draviRix.CreateLine(famDoc.Application, Autodesk.Revit.DB.XYZ.Zero, new Autodesk.Revit.DB.XYZ(0, offset, 0));
                        Autodesk.Revit.DB.ReferenceArray offsetReferences = new Autodesk.Revit.DB.ReferenceArray();
                        Autodesk.Revit.DB.ReferencePlane refGlobal = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, Rhino.Geometry.Point3d.Origin, Rhino.Geometry.Vector3d.YAxis, tol);
                        offsetReferences.Append(refGlobal.GetReference());
                        offsetReferences.Append(references[isReversed ? 1 : 0]);
                        famDoc.Regenerate();
                        dimension = famDoc.FamilyCreate.NewDimension(viewFrontback, line, offsetReferences);
                        dimension.FamilyLabel = fp;
                     }
                  }
               }
            }

            // The curves are read back from the extrusion's own sketch, so the dimensions
            // reference the created arc rather than the input curves.
            Autodesk.Revit.DB.Sketch sketch = ext.Sketch;
            profile = sketch.Profile;
            Autodesk.Revit.DB.CurveArray curves = profile[0];
            // Applies only to circles with no position or one lying in the XY plane. A diameter
            // parameter takes precedence over a radius parameter. The method returns here, so a
            // circle never reaches the rectangle code.
            if (circle != null && (circle.mPosition == 0 || circle.Position.IsXYPlane))
            {
               Autodesk.Revit.DB.Arc arc = curves[0] as Autodesk.Revit.DB.Arc;
               fp = circle.FamilyParameterDiameter(famDoc, od, linkedParameters);
               if (fp != null)
               {
                  dimension = famDoc.FamilyCreate.NewDiameterDimension(viewLeftRight, arc.Reference, arc.Center);
                  dimension.FamilyLabel = fp;
               }
               else
               {
                  fp = circle.FamilyParameterRadius(famDoc, od, linkedParameters);
                  if (fp != null)
                  {
                     dimension = famDoc.FamilyCreate.NewRadialDimension(viewLeftRight, arc.Reference, arc.Center);
                     dimension.FamilyLabel = fp;
                  }
               }
               return ext;
            }

            IfcRectangleProfileDef rectangle = prof as IfcRectangleProfileDef;
            // Same position rule as circles. The profile name falls back to "RectProfile" plus the
            // index, for example "RectProfile7".
            if (rectangle != null && (rectangle.mPosition == 0 || rectangle.Position.IsXYPlane))
            {
               string profileName = prof.Name;
               if (string.IsNullOrEmpty(profileName))
                  profileName = "RectProfile" + prof.mIndex;
               // The setout gives the bottom-left corner in the tr3 frame, with mXAxis and mYAxis
               // as full-length edge vectors. mBotLeft + mXAxis is therefore the right edge.
               IfcRectangleProfileDef.Setout setout = rectangle.ExtractSetOut(tr3);
               // Width handling: planes at the left and right edges are found or created. They are
               // then aligned to the faces, dimensioned with the X parameter, and split equally
               // about a centre plane.
               fp = rectangle.FamilyParameterX(famDoc, od, linkedParameters);
               if (fp != null)
               {
                  bool createdPlanes = false;
                  Autodesk.Revit.DB.ReferencePlane refLeft = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, setout.mBotLeft, setout.mXAxis, tol);
                  if (refLeft == null)
                  {
                     // A created plane runs from 1.4 to -0.4 of the height along Y, so a unit
                     // height spans y=-0.4..1.4 and reaches past the profile on both sides. Its
                     // third point is offset along zAxis, so the plane contains the sweep
                     // direction.
                     Rhino.Geometry.Point3d p1 = setout.mBotLeft + setout.mYAxis * 1.4;
                     Rhino.Geometry.Point3d p2 = setout.mBotLeft - setout.mYAxis * 0.4;
                     refLeft = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                        new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                     refLeft.Name = profileName + "_Left";
                     createdPlanes = true;
                  }
                  Autodesk.Revit.DB.ReferencePlane refRight = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, setout.mBotLeft + setout.mXAxis, -setout.mXAxis, tol);
                  if (refRight == null)
                  {
                     Rhino.Geometry.Point3d p1 = setout.mBotLeft + setout.mXAxis + setout.mYAxis * 1.4;
                     Rhino.Geometry.Point3d p2 = setout.mBotLeft + setout.mXAxis - setout.mYAxis * 0.4;
                     refRight = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                        new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                     refRight.Name = profileName + "_Right";
                     createdPlanes = true;
                  }
                  references = new Autodesk.Revit.DB.ReferenceArray();
                  references.Append(DALSALIO.draviRix.GetReference(refLeft));
                  references.Append(DALSALIO.draviRix.GetReference(refRight));
                  famDoc.Regenerate();
                  // Regeneration comes first so the faces exist. Each face is then searched by the
                  // plane of its reference plane.
                  face = DALSALIO.draviRix.findFace(ext, DALSALIO.draviRix.convert(refLeft.GetPlane()), tol, angleTol);
                  try
                  {
                     if (face != null)
                        famDoc.FamilyCreate.NewAlignment(viewLeftRight, references[0], face.Reference);
                  }
                  catch (System.Exception) { }
                  face = DALSALIO.draviRix.findFace(ext, DALSALIO.draviRix.convert(refRight.GetPlane()), tol, angleTol);
                  try
                  {
                     if (face != null)
                        famDoc.FamilyCreate.NewAlignment(viewLeftRight, references[1], face.Reference);
                  }
                  catch (System.Exception) { }
                  // If both edge planes already existed, neither the width dimension nor the
                  // equality dimension is added.
                  if (createdPlanes)
                  {
                     // The labelled width dimension sits at -0.4 height, outside the profile at
                     // the planes' ends. The equality dimension below sits at 0.3, inside the
                     // profile.
                     line = DALSALIO.draviRix.CreateLine(famDoc.Application, setout.mBotLeft - 0.4 * setout.mYAxis, setout.mBotLeft - 0.4 * setout.mYAxis + setout.mXAxis);
                     famDoc.Regenerate();
                     dimension = famDoc.FamilyCreate.NewDimension(viewLeftRight, line, references);
                     dimension.FamilyLabel = fp;
                     Autodesk.Revit.DB.ReferencePlane refCentre = DALSALIO.draviRix.findReferencePlane(famDoc, setout.mBotLeft + 0.5 * setout.mXAxis, setout.mXAxis, tol);
                     if (refCentre == null)
                     {
                        Rhino.Geometry.Point3d p1 = setout.mBotLeft + 0.5 * setout.mXAxis + setout.mYAxis * 1.4;
                        Rhino.Geometry.Point3d p2 = setout.mBotLeft + 0.5 * setout.mXAxis - setout.mYAxis * 0.4;
                        refCentre = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                           new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                        refCentre.Name = profileName + "_XCentre";
                     }
                     // Putting the centre between left and right gives two segments that are then
                     // made equal. A width of 2 splits into 1 and 1.
                     references.Insert(DALSALIO.draviRix.GetReference(refCentre), 1);
                     line = DALSALIO.draviRix.CreateLine(famDoc.Application, setout.mBotLeft + 0.3 * setout.mYAxis, setout.mBotLeft + 0.3 * setout.mYAxis + setout.mXAxis);
                     dimension = famDoc.FamilyCreate.NewDimension(viewLeftRight, line, references);
                     dimension.AreSegmentsEqual = true;
                  }
               }
               // Height handling mirrors the width block, with one difference. The equality split
               // is skipped when an edge plane already existed. It is also skipped when the
               // placement's Y is constrained as (-1 × ref) / 2, with ref resolving to the same
               // object as the rectangle's Y-dimension constraint.
               fp = rectangle.FamilyParameterY(famDoc, od, linkedParameters);
               if (fp != null)
               {
                  bool createdPlanes = false;
                  bool skipEqual = false;
                  // This check runs only when the profile normal points straight up and the
                  // placement Y coordinate has a constraint.
                  if (position != null && zAxis.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, angleTol) == 1 && position.Location.mConstraintCoordinateY != null)
                  {
                     foreach (IfcResourceConstraintRelationship relationship in position.Location.mConstraintCoordinateY.mPropertiesForConstraint)
                     {
                        foreach (IfcResourceObjectSelect related in relationship.RelatedResourceObjects)
                        {
                           IfcAppliedValue appliedValue = related as IfcAppliedValue;
                           // The outer value must be a division of two components whose divisor is
                           // 2 within tolerance. Its first component must be a multiplication of
                           // -1 by a reference.
                           if (appliedValue == null || appliedValue.mArithmeticOperator != IfcArithmeticOperatorEnum.DIVIDE || appliedValue.mComponents.Count != 2)
                              continue;
                           List<IfcAppliedValue> components = appliedValue.Components.ToList();
                           IfcReal real = components[1].Value as IfcReal;
                           if (real == null || Math.Abs(real.Magnitude - 2) >= mDatabase.Tolerance)
                              continue;
                           appliedValue = components[0];
                           if (appliedValue.mArithmeticOperator != IfcArithmeticOperatorEnum.MULTIPLY || appliedValue.Components.Count != 2)
                              continue;
                           components = appliedValue.Components.ToList();
                           real = components[0].Value as IfcReal;
                           if (real == null || Math.Abs(real.Magnitude + 1) >= mDatabase.Tolerance)
                              continue;
                           IfcReference reference = components[1].AppliedValue as IfcReference;
                           if (reference != null && rectangle.mConstraintYDim != null)
                           {
                              // The reference is resolved against od, and identity with the
                              // Y-dimension constraint's first related object is what sets
                              // skipEqual.
                              List<IBaseClassIfc> referenced = od.retrieveReference(reference);
                              foreach (IBaseClassIfc item in referenced)
                              {
                                 if (ReferenceEquals(item, rectangle.mConstraintYDim.mPropertiesForConstraint[0].RelatedResourceObjects[0]))
                                    skipEqual = true;
                              }
                           }
                        }
                     }
                  }
                  Autodesk.Revit.DB.ReferencePlane refBottom = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, setout.mBotLeft, setout.mYAxis, tol);
                  if (refBottom == null)
                  {
                     Rhino.Geometry.Point3d p1 = setout.mBotLeft + setout.mXAxis * 1.4;
                     Rhino.Geometry.Point3d p2 = setout.mBotLeft - setout.mXAxis * 0.4;
                     refBottom = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                        new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                     refBottom.Name = profileName + "_Bottom";
                     createdPlanes = true;
                  }
                  else
                     skipEqual = true;
                  Autodesk.Revit.DB.ReferencePlane refProfileTop = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, setout.mBotLeft + setout.mYAxis, -setout.mYAxis, tol);
                  if (refProfileTop == null)
                  {
                     Rhino.Geometry.Point3d p1 = setout.mBotLeft + setout.mYAxis + setout.mXAxis * 1.4;
                     Rhino.Geometry.Point3d p2 = setout.mBotLeft + setout.mYAxis - setout.mXAxis * 0.4;
                     refProfileTop = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                        new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                     createdPlanes = true;
                  }
                  else
                     skipEqual = true;
                  references = new Autodesk.Revit.DB.ReferenceArray();
                  references.Append(DALSALIO.draviRix.GetReference(refBottom));
                  references.Append(DALSALIO.draviRix.GetReference(refProfileTop));
                  face = DALSALIO.draviRix.findFace(ext, DALSALIO.draviRix.convert(refBottom.GetPlane()), tol, angleTol);
                  famDoc.Regenerate();
                  try
                  {
                     if (face != null)
                        famDoc.FamilyCreate.NewAlignment(viewLeftRight, references[0], face.Reference);
                  }
                  catch (System.Exception) { }
                  face = DALSALIO.draviRix.findFace(ext, DALSALIO.draviRix.convert(refProfileTop.GetPlane()), tol, angleTol);
                  try
                  {
                     if (face != null)
                        famDoc.FamilyCreate.NewAlignment(viewLeftRight, references[1], face.Reference);
                  }
                  catch (System.Exception) { }
                  // Placement mirrors the width case. The labelled dimension sits 0.4 of the width
                  // outside the left edge, and the equality line sits 0.3 inside.
                  if (createdPlanes)
                  {
                     line = DALSALIO.draviRix.CreateLine(famDoc.Application, setout.mBotLeft - 0.4 * setout.mXAxis, setout.mBotLeft - 0.4 * setout.mXAxis + setout.mYAxis);
                     famDoc.Regenerate();
                     dimension = famDoc.FamilyCreate.NewDimension(viewLeftRight, line, references);
                     dimension.FamilyLabel = fp;
                     if (!skipEqual)
                     {
                        Autodesk.Revit.DB.ReferencePlane refCentre = DALSALIO.draviRix.findGlobalReferencePlane(famDoc, setout.mBotLeft + 0.5 * setout.mYAxis, setout.mYAxis, tol);
                        if (refCentre == null)
                        {
                           Rhino.Geometry.Point3d p1 = setout.mBotLeft + 0.5 * setout.mYAxis + setout.mXAxis * 1.4;
                           Rhino.Geometry.Point3d p2 = setout.mBotLeft + 0.5 * setout.mYAxis - setout.mXAxis * 0.4;
                           refCentre = famDoc.FamilyCreate.NewReferencePlane2(new Autodesk.Revit.DB.XYZ(p1.X, p1.Y, p1.Z), new Autodesk.Revit.DB.XYZ(p2.X, p2.Y, p2.Z),
                              new Autodesk.Revit.DB.XYZ(p2.X + zAxis.X, p2.Y + zAxis.Y, p2.Z + zAxis.Z), viewLeftRight);
                           refCentre.Name = profileName + "_YCentre";
                        }
                        references.Insert(DALSALIO.draviRix.GetReference(refCentre), 1);
                        line = DALSALIO.draviRix.CreateLine(famDoc.Application, setout.mBotLeft + 0.3 * setout.mXAxis, setout.mBotLeft + 0.3 * setout.mXAxis + setout.mYAxis);
                        dimension = famDoc.FamilyCreate.NewDimension(viewLeftRight, line, references);
                        dimension.AreSegmentsEqual = true;
                     }
                  }
               }
            }
         }
         catch (System.Exception) { }
         return ext;
      }
      /// <summary>
      /// Runs from the placement origin to the end of the sweep, in the placement frame only:
      /// neither the caller transform nor the reversal shift is applied. An unrotated placement at
      /// (1,0,0) with a Z direction and depth 3 gives (1,0,0) to (1,0,3).
      /// </summary>
      internal Rhino.Geometry.Line AxisLine
      {
         get
         {
            Rhino.Geometry.Point3d start = Rhino.Geometry.Point3d.Origin;
            Rhino.Geometry.Vector3d end = ExtrudeEnd;
            Rhino.Geometry.Point3d endPoint = new Rhino.Geometry.Point3d(end.X, end.Y, end.Z);
            Rhino.Geometry.Transform transform = PositionTransform;
            start.Transform(transform);
            endPoint.Transform(transform);
            return new Rhino.Geometry.Line(start, endPoint);
         }
      }
      internal Rhino.Geometry.Vector3d ExtrudeEnd { get { return ExtrudedDirection.Vector3d * mDepth; } }
      /// <summary>
      /// A duplicate must be the same type, with depth within tolerance and a duplicate direction,
      /// and must then also pass the base class comparison.
      /// </summary>
      internal override bool isDuplicate(BaseClassIfc e) { IfcExtrudedAreaSolid eas = e as IfcExtrudedAreaSolid; if (eas == null || Math.Abs(mDepth - eas.mDepth) > mDatabase.Tolerance) return false; IfcDirection dir = ExtrudedDirection, dir2 = eas.ExtrudedDirection; return dir.isDuplicate(dir2) && base.isDuplicate(e); }
      /// <summary>
      /// The setter stores only the direction's index, so it needs a non-null direction.
      /// </summary>
      public IfcDirection ExtrudedDirection { get { return mDatabase[mExtrudedDirection] as IfcDirection; } 
         set { mExtrudedDirection = value.mIndex; } }
      public double Depth { get { return mDepth; } set { mDepth = value; } }
      /// <summary>
      /// Filled by setConstraintReference and used by FamilyParameterDepth when no EF code override
      /// applies.
      /// </summary>
      private IfcConstraint mConstraintDepth = null;
      /// <summary>
      /// Empty means no override. parseEFCode fills it.
      /// </summary>
      internal string mDepthEFcode = "";
      internal IfcExtrudedAreaSolid() : base() { }
      /// <summary>
      /// The direction is duplicated into the target database through its factory, so the copy
      /// refers to an entity held by db.
      /// </summary>
      internal IfcExtrudedAreaSolid(DatabaseIfc db, IfcExtrudedAreaSolid e) : base(db, e) { ExtrudedDirection = db.Factory.Duplicate(e.ExtrudedDirection) as IfcDirection; mDepth = e.mDepth; }
      /// <summary>
      /// Without a given direction, the factory's Z axis is used.
      /// </summary>
      public IfcExtrudedAreaSolid(IfcProfileDef prof, double depth) : base(prof) { ExtrudedDirection = mDatabase.Factory.ZAxis; mDepth = depth; }
      public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcDirection dir, double depth) : base(prof) { mExtrudedDirection = dir.mIndex; mDepth = depth; }
      public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, double depth) : base(prof, position) { ExtrudedDirection = mDatabase.Factory.ZAxis; mDepth = depth; }
      public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, IfcDirection dir, double depth) : base(prof, position)
      {
         // A null direction leaves the index at its default of 0.
         if (dir != null)
            mExtrudedDirection = dir.mIndex; 
         mDepth = depth;
      }
      /// <summary>
      /// Base attributes are parsed first. The direction is either an "href" index to an existing
      /// entity or an inline object parsed into the database. Keys match case-insensitively, and a
      /// missing Depth keeps the current value.
      /// </summary>
      internal override void parseJObject(Newtonsoft.Json.Linq.JObject obj)
      {
         base.parseJObject(obj);
         Newtonsoft.Json.Linq.JObject o = obj.GetValue("ExtrudedDirection", StringComparison.InvariantCultureIgnoreCase) as Newtonsoft.Json.Linq.JObject;
         if (o != null)
         {
            Newtonsoft.Json.Linq.JToken tref = o["href"];
            if (tref != null)
               mExtrudedDirection = tref.Value<int>(); 
            else
               ExtrudedDirection = mDatabase.parseJObject<IfcDirection>(o);
         }
         Newtonsoft.Json.Linq.JToken t = obj.GetValue("Depth", StringComparison.InvariantCultureIgnoreCase);
         if (t != null)
            mDepth = t.Value<double>();
      }
      protected override void setJSON(Newtonsoft.Json.Linq.JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options)
      {
         base.setJSON(obj, host, options);
         // The direction is written through its own getJson with this entity as host, and the
         // depth is written as a raw number.
         obj["ExtrudedDirection"] = ExtrudedDirection.getJson(this, options);
         obj["Depth"] = mDepth;
      }
      /// <summary>
      /// Appends the direction link and the depth after the base attributes. Depth is rounded to
      /// mLengthDigits, so 4 digits turns 2.123456 into 2.1235.
      /// </summary>
      protected override string BuildStringSTEP() { return base.BuildStringSTEP() + "," + ZenviNia.STEP.ParserSTEP.LinkToString(mExtrudedDirection) + "," + ZenviNia.STEP.ParserSTEP.DoubleToString(Math.Round(mDepth, mDatabase.mLengthDigits)); }
      /// <summary>
      /// Reads in the same positional order as BuildStringSTEP writes: the base attributes, then
      /// the link, then the double.
      /// </summary>
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mExtrudedDirection = ZenviNia.STEP.ParserSTEP.StripLink(str, ref pos, len);
         mDepth = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
      }
      internal override void ParseXml(System.Xml.XmlElement xml)
      {
         // The child element name is matched case-sensitively. Depth is parsed with the invariant
         // culture, so "2.5" reads as 2.5 in any locale.
         base.ParseXml(xml);
         foreach (System.Xml.XmlNode xn in xml.ChildNodes)
         {
            string name = xn.Name;
            if (string.Compare(name, "ExtrudedDirection") == 0)
               ExtrudedDirection = mDatabase.ParseXml<IfcDirection>(xn as System.Xml.XmlElement);
         }
         if (xml.HasAttribute("Depth"))
            mDepth =double.Parse( xml.Attributes["Depth"].Value, System.Globalization.CultureInfo.InvariantCulture);
      }
      internal override void SetXML(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<int, System.Xml.XmlElement> processed)
      {
         // Writes the direction as a child element and the depth as an invariant-culture
         // attribute, which is the shape ParseXml reads back.
         base.SetXML(xml, host, processed);
         xml.AppendChild(ExtrudedDirection.GetXML(xml.OwnerDocument, "ExtrudedDirection", this, processed));
         xml.SetAttribute("Depth", mDepth.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
      internal override void parseEFCode(Newtonsoft.Json.Linq.JObject obj)
      {
         base.parseEFCode(obj);
         // The processed DepthEFcode becomes the override that OverrideParameterDepth reads during
         // setFamily.
         mDepthEFcode = processEFCode(extractString(obj["DepthEFcode"]));
      }
   }
}
