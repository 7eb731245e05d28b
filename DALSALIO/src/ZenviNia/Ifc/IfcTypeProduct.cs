using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   public abstract class IfcTypeObject : IfcObjectDefinition, IfcDefinitionSelect
   {
      internal List<int> mHasPropertySets = new List<int>();
      public IEnumerable<IfcPropertySetDefinition> HasPropertySets { get { return resolve<IfcPropertySetDefinition>(mHasPropertySets); } }
      /// <summary>
      /// The first property of this name, without case, in any of the property sets.
      /// </summary>
      public IfcProperty FindProperty(string name)
      {
         // Property sets are searched in list order and other kinds of definition are skipped, so
         // the first match in that order wins.
         return HasPropertySets.OfType<IfcPropertySet>().Select(x => x.FindProperty(name)).FirstOrDefault(x => x != null);
      }
      /// <summary>
      /// Only plain property sets contribute; other property set definitions yield nothing.
      /// </summary>
      public override IEnumerable<T> Extract<T>() { return HasPropertySets.OfType<IfcPropertySet>().SelectMany(x => x.HasProperties).OfType<T>(); }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // One string attribute before HasPropertySets is read past.
         ParserSTEP.StripString(str, ref pos, len);
         mHasPropertySets = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mHasPropertySets = jLinks(obj, "HasPropertySets", mHasPropertySets);
      }
   }

   /// <summary>
   /// A type with shape: its representation maps, and the members that build a Revit family from
   /// them.
   /// </summary>
   public class IfcTypeProduct : IfcTypeObject
   {
      internal List<int> mRepresentationMaps = new List<int>();
      public IEnumerable<IfcRepresentationMap> RepresentationMaps { get { return resolve<IfcRepresentationMap>(mRepresentationMaps); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mRepresentationMaps = ParserSTEP.StripListLink(str, ref pos, len);
         // The string after RepresentationMaps is read past and not kept.
         ParserSTEP.StripString(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRepresentationMaps = jLinks(obj, "RepresentationMaps", mRepresentationMaps);
      }

      /// <summary>
      /// A family file path in the folder; an earlier file of that name and its backups are
      /// removed.
      /// </summary>
      public static string genFileName(string folder, string name)
      {
         // Characters not allowed in file names are dropped, not replaced, so "A/B:C" becomes
         // "ABC". No extension is added here.
         string fileName = Path.Combine(folder, string.Concat(name.Split(Path.GetInvalidFileNameChars())));
         // Removal happens before the path is returned, so an earlier family of that name is gone
         // even if nothing is saved later.
         DALSALIO.draviRix.removeFamily(fileName);
         return fileName;
      }
      /// <summary>
      /// Gives the family document the one type that the type parameters are set on.
      /// </summary>
      public void initFamilyDoc(Autodesk.Revit.DB.Document famDoc)
      {
         // A type that already exists is kept, so a second call adds none.
         if (famDoc.FamilyManager.CurrentType == null)
            famDoc.FamilyManager.NewType(string.IsNullOrEmpty(Name) ? "Type" : Name);
      }
      /// <summary>
      /// Names the current type and adds a type parameter for each single value property. Values
      /// are set when setValues holds, except lengths, which need the family scale and are set by
      /// finishFamily.
      /// </summary>
      public void generateTypeParameters(Autodesk.Revit.DB.Document famDoc, string typeName, bool setValues)
      {
         Autodesk.Revit.DB.FamilyManager manager = famDoc.FamilyManager;
         if (manager.CurrentType.Name != typeName)
            manager.RenameCurrentType(typeName);
         foreach (IfcPropertySingleValue property in Extract<IfcPropertySingleValue>())
         {
            // A property with no value or no name is skipped. Only the first property of a name
            // makes a parameter, and a parameter already in the family is left as it is.
            if (property.NominalValue == null || string.IsNullOrEmpty(property.Name) || manager.get_Parameter(property.Name) != null)
               continue;
            Autodesk.Revit.DB.ParameterType type = property.NominalValue.RevitParameterType;
            // false makes this a type parameter, not an instance one.
            Autodesk.Revit.DB.FamilyParameter fp = manager.AddParameter(property.Name, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA, type, false);
            // Length parameters are still added here; only their values wait.
            if (!setValues || type == Autodesk.Revit.DB.ParameterType.Length)
               continue;
            object value = property.NominalValue.Value;
            // Integer and YesNo go through Convert.ToInt32, so true becomes 1 and false 0. Any
            // other type is set as invariant-culture text.
            if (type == Autodesk.Revit.DB.ParameterType.Number)
               manager.Set(fp, Convert.ToDouble(value));
            else if (type == Autodesk.Revit.DB.ParameterType.Integer || type == Autodesk.Revit.DB.ParameterType.YesNo)
               manager.Set(fp, Convert.ToInt32(value));
            else
               manager.Set(fp, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
         }
      }
      /// <summary>
      /// Sets the length parameters from the properties of the occurrence (or of this type when
      /// there is none), scaled by tr; reports labelled parameters that nothing drives; then
      /// commits, saves the family to its file and closes it.
      /// </summary>
      public void finishFamily(IfcObjectDefinition occurrence, RevitFamilyDocument familyDocument, Rhino.Geometry.Transform tr, List<string> linkedParameters)
      {
         Autodesk.Revit.DB.Document famDoc = familyDocument.mOptions.mDocument;
         Autodesk.Revit.DB.FamilyManager manager = famDoc.FamilyManager;
         // The X axis after tr gives the scale of tr along X; translation does not move a vector.
         // For example, a tr that scales by 0.5 sets a length of 3000 as 1500.
         Rhino.Geometry.Vector3d unit = Rhino.Geometry.Vector3d.XAxis;
         unit.Transform(tr);
         // The occurrence's properties replace the type's; the two are not merged.
         foreach (IfcPropertySingleValue property in (occurrence ?? this).Extract<IfcPropertySingleValue>())
         {
            Autodesk.Revit.DB.FamilyParameter fp = manager.get_Parameter(property.Name);
            // A parameter with a formula is left to its formula.
            if (fp != null && property.NominalValue != null && property.NominalValue.RevitParameterType == Autodesk.Revit.DB.ParameterType.Length && string.IsNullOrEmpty(fp.Formula))
               manager.Set(fp, Convert.ToDouble(property.NominalValue.Value) * unit.Length);
         }
         foreach (string name in linkedParameters)
         {
            Autodesk.Revit.DB.FamilyParameter fp = manager.get_Parameter(name);
            // Only linked parameters with no formula and no value in the current type are
            // reported, and the family is saved regardless.
            if (fp != null && string.IsNullOrEmpty(fp.Formula) && !manager.CurrentType.HasValue(fp))
               DALSALIO.draviRix.logError("Family parameter " + name + " of " + Name + " has no value");
         }
         // Regenerate, commit, save and close must stay in this order. Revit does not save a
         // document with an open transaction, and Close(false) does not save again.
         famDoc.Regenerate();
         familyDocument.mTransaction.Commit();
         famDoc.SaveAs(familyDocument.mFileName, new Autodesk.Revit.DB.SaveAsOptions() { OverwriteExistingFile = true });
         famDoc.Close(false);
      }
   }

   public class IfcElementType : IfcTypeProduct
   {
      internal string mPredefinedType = "NOTDEFINED";
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         ParserSTEP.StripString(str, ref pos, len);
         // PredefinedType is optional; when no text remains it stays "NOTDEFINED".
         if (pos < len)
            mPredefinedType = ParserSTEP.StripEnum(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         // Upper case matches the form read from STEP enumerations.
         mPredefinedType = jString(obj, "PredefinedType", mPredefinedType).ToUpperInvariant();
      }
      internal T predefined<T>(T notDefined) where T : struct
      {
         T result;
         // Parsing ignores case and unknown text gives notDefined. A numeric string parses as that
         // enum value even if no member has that value.
         return Enum.TryParse(mPredefinedType, true, out result) ? result : notDefined;
      }
   }
   public enum IfcSlabTypeEnum { FLOOR, ROOF, LANDING, BASESLAB, APPROACH_SLAB, PAVING, WEARING, SIDEWALK, USERDEFINED, NOTDEFINED };
   public enum IfcCoveringTypeEnum { CEILING, FLOORING, CLADDING, ROOFING, MOLDING, SKIRTINGBOARD, INSULATION, MEMBRANE, SLEEVING, WRAPPING, USERDEFINED, NOTDEFINED };
   public class IfcWallType : IfcElementType { }
   public class IfcRoofType : IfcElementType { }
   public class IfcSlabType : IfcElementType { public IfcSlabTypeEnum PredefinedType { get { return predefined(IfcSlabTypeEnum.NOTDEFINED); } } }
   public class IfcCoveringType : IfcElementType { public IfcCoveringTypeEnum PredefinedType { get { return predefined(IfcCoveringTypeEnum.NOTDEFINED); } } }
   public class IfcAirTerminalType : IfcElementType { }
   public class IfcSpaceHeaterType : IfcElementType { }
   public class IfcValveType : IfcElementType { }
   public class IfcLightFixtureType : IfcElementType { }
   public class IfcBoilerType : IfcElementType { }
   public class IfcPumpType : IfcElementType { }
   public class IfcPipeFittingType : IfcElementType { }
}
