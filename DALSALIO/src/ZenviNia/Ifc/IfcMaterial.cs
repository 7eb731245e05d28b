using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;
using Autodesk.Revit.DB;

namespace ZenviNia.Ifc
{
   public interface IfcMaterialSelect : IBaseClassIfc { }
   public class IfcMaterial : BaseClassIfc, IfcMaterialSelect, IfcResourceObjectSelect
   {
      internal string mName = "";
      public string Name { get { return mName; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len) { mName = ParserSTEP.StripString(str, ref pos, len); }
      internal override void parseJObject(JObject obj) { mName = jString(obj, "Name", mName); }
   }
   public class IfcMaterialLayer : BaseClassIfc, IfcMaterialSelect
   {
      internal int mMaterial;
      internal double mLayerThickness;
      /// <summary>
      /// Null when the link does not resolve to an IfcMaterial.
      /// </summary>
      public IfcMaterial Material { get { return mDatabase[mMaterial] as IfcMaterial; } }
      public double LayerThickness { get { return mLayerThickness; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         mMaterial = ParserSTEP.StripLink(str, ref pos, len);
         mLayerThickness = ParserSTEP.StripDouble(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mMaterial = jLink(obj, "Material", mMaterial);
         mLayerThickness = jDouble(obj, "LayerThickness", mLayerThickness);
      }
   }
   /// <summary>
   /// The layers of a wall, slab, covering or roof type, outside first, and the Revit types made
   /// from them.
   /// </summary>
   public class IfcMaterialLayerSet : BaseClassIfc, IfcMaterialSelect
   {
      internal List<int> mMaterialLayers = new List<int>();
      public IEnumerable<IfcMaterialLayer> MaterialLayers { get { return resolve<IfcMaterialLayer>(mMaterialLayers); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len) { mMaterialLayers = ParserSTEP.StripListLink(str, ref pos, len); }
      internal override void parseJObject(JObject obj) { mMaterialLayers = jLinks(obj, "MaterialLayers", mMaterialLayers); }

      public WallType CreateWallType(Document document, string name, IfcWallType wallType, bool updateExisting)
      {
         return createType<WallType>(document, name, updateExisting, x => x.Kind == WallKind.Basic);
      }
      public FloorType CreateFloorType(Document document, string name, IfcSlabTypeEnum predefinedType, IfcSlabType slabType, bool updateExisting)
      {
         return createType<FloorType>(document, name, updateExisting, x => true);
      }
      public CeilingType CreateCeilingType(Document document, string name, IfcCoveringType coveringType, bool updateExisting)
      {
         return createType<CeilingType>(document, name, updateExisting, x => true);
      }
      public RoofType CreateRoofType(Document document, string name, IfcRoofType roofType, bool updateExisting)
      {
         return createType<RoofType>(document, name, updateExisting, x => true);
      }
      /// <summary>
      /// The type of that name, when updateExisting allows it, or else a copy of the document's
      /// first type that fits, given one compound layer per material layer: thickness in feet and
      /// the material of that name, made when the document has none. Null when there is no type
      /// to copy or Revit refuses the layers.
      /// </summary>
      private T createType<T>(Document document, string name, bool updateExisting, Func<T, bool> fits) where T : HostObjAttributes
      {
         T type = DALSALIO.draviRix.findElement(document, typeof(T), name) as T;
         // An existing type of that name is left as it is, and null returned, unless
         // updateExisting is set.
         if (type != null && !updateExisting)
            return null;
         try
         {
            if (type == null)
            {
               // The template is the first fitting type in collector order; walls fit only when
               // Basic, the kind that takes a compound structure.
               T template = new FilteredElementCollector(document).OfClass(typeof(T)).OfType<T>().FirstOrDefault(fits);
               if (template == null)
                  return null;
               type = template.Duplicate(name) as T;
            }
            List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
            foreach (IfcMaterialLayer layer in MaterialLayers)
            {
               // A layer with no material, or a material with an empty name, gets
               // InvalidElementId, which leaves the Revit layer without a material.
               string materialName = layer.Material == null ? "" : layer.Material.Name;
               ElementId materialId = ElementId.InvalidElementId;
               if (!string.IsNullOrEmpty(materialName))
                  materialId = DALSALIO.draviRix.findElement(document, typeof(Material), materialName)?.Id ?? Material.Create(document, materialName);
               // Model units times ScaleSI give metres, and dividing by FeetToMetre gives Revit's
               // feet: with ScaleSI 0.001 and FeetToMetre 0.3048, 200 becomes 0.2 m, about 0.656
               // ft. Every layer is given the Structure function.
               layers.Add(new CompoundStructureLayer(layer.LayerThickness * mDatabase.ScaleSI / IfcUnitAssignment.FeetToMetre, MaterialFunctionAssignment.Structure, materialId));
            }
            // Layers go to Revit in stored order, the first being the outside.
            type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(layers));
            return type;
         }
         catch (Exception)
         {
            return null;
         }
      }
   }
}
