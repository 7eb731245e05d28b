/*
 * Turns IFC shape representations into geometry in a Revit family document. A representation map
 * composes its mapping origin with the caller's transform and hands its mapped representation to
 * IfcRepresentation.setFamily, which asks each item to add itself; the base item returns null, so
 * only items with their own setFamily add anything. The representation keeps the created elements
 * and a count across calls, and FinalizeFamily, run after items are built, regenerates the
 * document and uses that count to log a type that produced no geometry. Swept solids carry the
 * profile and placement those items build from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   /// <summary>
   /// A shape given once for a type, placed by its mapping origin.
   /// </summary>
   public class IfcRepresentationMap : BaseClassIfc
   {
      /// <summary>
      /// Entity ids of the placement and the representation, read in that order from STEP.
      /// </summary>
      internal int mMappingOrigin, mMappedRepresentation;
      public IfcPlacement MappingOrigin { get { return mDatabase[mMappingOrigin] as IfcPlacement; } }
      public IfcRepresentation MappedRepresentation { get { return mDatabase[mMappedRepresentation] as IfcRepresentation; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         mMappingOrigin = ParserSTEP.StripLink(str, ref pos, len);
         mMappedRepresentation = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mMappingOrigin = jLink(obj, "MappingOrigin", mMappingOrigin);
         mMappedRepresentation = jLink(obj, "MappedRepresentation", mMappedRepresentation);
      }
      public void setFamily(IfcObjectDefinition od, Rhino.Geometry.Transform tr, RevitGenerateFamilyOptions options)
      {
         IfcPlacement origin = MappingOrigin;
         // In Rhino's matrix product the origin transform applies first and tr after it, so the
         // shape is placed in the map's frame and then moved by the caller; with no origin tr is
         // used alone, and a null representation does nothing.
         MappedRepresentation?.setFamily(od, origin == null ? tr : tr * origin.Transform, options);
      }
   }

   public abstract class IfcRepresentation : BaseClassIfc
   {
      public enum RevitFamilyType { Instance, FaceBased };
      internal List<int> mItems = new List<int>();
      /// <summary>
      /// Shared by all items and all setFamily calls on this representation; each item may add its
      /// elements here.
      /// </summary>
      internal Autodesk.Revit.DB.CombinableElementArray mFamilyElements = new Autodesk.Revit.DB.CombinableElementArray();
      /// <summary>
      /// Counts items whose setFamily returned an element; it is never reset in this class, so it
      /// sums over every setFamily call.
      /// </summary>
      internal int mFamilyElementCount = 0;
      public IEnumerable<IfcRepresentationItem> Items { get { return resolve<IfcRepresentationItem>(mItems); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // The first three attributes are skipped; Items is the fourth.
         for (int i = 0; i < 3; i++)
            ParserSTEP.StripField(str, ref pos, len);
         mItems = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj) { mItems = jLinks(obj, "Items", mItems); }
      /// <summary>
      /// Builds each item into the family document as a solid.
      /// </summary>
      internal void setFamily(IfcObjectDefinition od, Rhino.Geometry.Transform tr, RevitGenerateFamilyOptions options)
      {
         foreach (IfcRepresentationItem item in Items)
         {
            // solid is always true here, and the linked parameter names from options pass through
            // to each item.
            if (item.setFamily(options.mDocument, od, tr, true, mFamilyElements, options.mLinkedParameters) != null)
               mFamilyElementCount++;
         }
      }
      /// <summary>
      /// Regenerates the family so that labelled dimensions take their values, and reports a type
      /// whose shape gave no family geometry.
      /// </summary>
      public void FinalizeFamily(Autodesk.Revit.DB.Document famDoc, Rhino.Geometry.Transform tr, IfcTypeProduct typeProduct)
      {
         // Regenerate runs before the count check; the log message reads typeProduct.Name, so
         // typeProduct must be non-null whenever no geometry was made.
         famDoc.Regenerate();
         if (mFamilyElementCount == 0)
            DALSALIO.draviRix.logError("No family geometry made for " + typeProduct.Name);
      }
   }
   public abstract class IfcShapeModel : IfcRepresentation { }
   public class IfcShapeRepresentation : IfcShapeModel { }

   public abstract class IfcRepresentationItem : BaseClassIfc
   {
      protected IfcRepresentationItem() : base() { }
      protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
      protected IfcRepresentationItem(DatabaseIfc db, BaseClassIfc e) : base(db, e) { }
      /// <summary>
      /// Adds this item to a family document and to ca; null when it makes nothing.
      /// </summary>
      public virtual Autodesk.Revit.DB.CombinableElement setFamily(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, Rhino.Geometry.Transform tr, bool solid, Autodesk.Revit.DB.CombinableElementArray ca, List<string> linkedParameters) { return null; }
   }
   public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem
   {
      protected IfcGeometricRepresentationItem() : base() { }
      protected IfcGeometricRepresentationItem(DatabaseIfc db) : base(db) { }
      protected IfcGeometricRepresentationItem(DatabaseIfc db, BaseClassIfc e) : base(db, e) { }
   }
   public abstract class IfcSolidModel : IfcGeometricRepresentationItem
   {
      protected IfcSolidModel() : base() { }
      protected IfcSolidModel(DatabaseIfc db) : base(db) { }
      protected IfcSolidModel(DatabaseIfc db, BaseClassIfc e) : base(db, e) { }
   }
   /// <summary>
   /// A profile swept into a solid, placed by Position.
   /// </summary>
   public abstract class IfcSweptAreaSolid : IfcSolidModel
   {
      internal int mSweptArea, mPosition;
      /// <summary>
      /// Reading resolves the id through the database; setting stores value.mIndex, so value must
      /// not be null.
      /// </summary>
      public IfcProfileDef SweptArea { get { return mDatabase[mSweptArea] as IfcProfileDef; } set { mSweptArea = value.mIndex; } }
      /// <summary>
      /// A null position is stored as id 0.
      /// </summary>
      public IfcAxis2Placement3D Position { get { return mDatabase[mPosition] as IfcAxis2Placement3D; } set { mPosition = value == null ? 0 : value.mIndex; } }
      /// <summary>
      /// Falls back to the identity transform when no placement resolves, so callers can always
      /// compose with it.
      /// </summary>
      internal Rhino.Geometry.Transform PositionTransform { get { IfcAxis2Placement3D position = Position; return position == null ? Rhino.Geometry.Transform.Identity : position.Transform; } }
      protected IfcSweptAreaSolid() : base() { }
      protected IfcSweptAreaSolid(DatabaseIfc db, IfcSweptAreaSolid e) : base(db, e)
      {
         // Asks db's factory for duplicates of the source profile and placement and stores their
         // ids, in that order.
         SweptArea = db.Factory.Duplicate(e.SweptArea) as IfcProfileDef;
         Position = db.Factory.Duplicate(e.Position) as IfcAxis2Placement3D;
      }
      /// <summary>
      /// The solid is created in the profile's own database, so the stored profile id belongs
      /// there.
      /// </summary>
      protected IfcSweptAreaSolid(IfcProfileDef prof) : base(prof.mDatabase) { SweptArea = prof; }
      protected IfcSweptAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position) : this(prof) { Position = position; }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // STEP order is swept area, then position.
         mSweptArea = ParserSTEP.StripLink(str, ref pos, len);
         mPosition = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mSweptArea = jLink(obj, "SweptArea", mSweptArea);
         mPosition = jLink(obj, "Position", mPosition);
      }
   }
}
