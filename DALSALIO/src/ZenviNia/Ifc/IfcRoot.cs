/*
 * Holds the named root IFC classes and the relationship entities that link objects after parsing.
 * Each relationship parses the root attributes through IfcRoot and then its own links; its
 * postParseRelate then writes into the objects it names, filling an object's assignments and
 * material and a context's declared types. Constraints go another way:
 * IfcRelAssociatesConstraint.linkConstraint follows a metric's reference path from each related
 * object with retrieveReference, which walks public properties by reflection, and passes the
 * innermost reference and the metric to every object reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   public abstract class IfcRoot : BaseClassIfc
   {
      internal string mName = "";
      public string Name { get { return mName; } }

      /// <summary>
      /// A name that can stand in an IFC label: trimmed, with quotes, backslashes and control
      /// characters made underscores.
      /// </summary>
      public static string makeCompliant(string name)
      {
         if (string.IsNullOrEmpty(name))
            return "";
         // Example: " A'B\tC " trims to "A'B\tC" and then becomes "A_B_C"; null and empty both
         // give "".
         return new string(name.Trim().Select(c => c == '\'' || c == '\\' || char.IsControl(c) ? '_' : c).ToArray());
      }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // Of the four root attributes only the third, Name, is kept; the others are read just to
         // move pos forward.
         ParserSTEP.StripField(str, ref pos, len);
         ParserSTEP.StripField(str, ref pos, len);
         mName = ParserSTEP.StripString(str, ref pos, len);
         ParserSTEP.StripField(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mName = jString(obj, "Name", mName);
      }
   }

   public abstract class IfcObjectDefinition : IfcRoot
   {
      /// <summary>
      /// Filled by IfcRelAssigns.postParseRelate, one entry per relationship that lists this
      /// object.
      /// </summary>
      internal List<IfcRelAssigns> mHasAssignments = new List<IfcRelAssigns>();
      /// <summary>
      /// Set by IfcRelAssociatesMaterial.postParseRelate; when several such relationships name this
      /// object, the last one run decides.
      /// </summary>
      internal IfcMaterialSelect mMaterialSelect = null;
      public IEnumerable<IfcRelAssigns> HasAssignments { get { return mHasAssignments; } }
      public IfcMaterialSelect MaterialSelect { get { return mMaterialSelect; } }

      /// <summary>
      /// Every object of type T among the properties of this object's property sets.
      /// </summary>
      public virtual IEnumerable<T> Extract<T>() where T : IBaseClassIfc { return Enumerable.Empty<T>(); }

      /// <summary>
      /// Follows a reference path from this object: each reference names a public attribute of the
      /// objects reached so far, narrowed by InstanceName and ListPositions (from 1), and its
      /// InnerReference goes on from there. An attribute that holds no entity ends the path at the
      /// objects that hold it.
      /// </summary>
      public List<IBaseClassIfc> retrieveReference(IfcReference reference)
      {
         // The walk starts at this object and replaces the current set at each level of the path.
         List<IBaseClassIfc> current = new List<IBaseClassIfc>() { this };
         for (IfcReference r = reference; r != null; r = r.InnerReference)
         {
            List<IBaseClassIfc> next = new List<IBaseClassIfc>();
            foreach (IBaseClassIfc item in current)
            {
               // Lookup uses the runtime type and ignores case, so "hasproperties" finds
               // HasProperties; an object without the attribute drops out of the result.
               PropertyInfo property = item.GetType().GetProperty(r.mAttributeIdentifier, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
               if (property == null)
                  continue;
               object value = property.GetValue(item);
               // A single entity becomes a one-item list and a collection of entities is copied;
               // any other value, such as a string, an IfcValue or null, gives null.
               List<IBaseClassIfc> found = value is IBaseClassIfc ? new List<IBaseClassIfc>() { (IBaseClassIfc)value } :
                  value is IEnumerable<IBaseClassIfc> ? ((IEnumerable<IBaseClassIfc>)value).ToList() : null;
               if (found == null)
               {
                  // The object holding a non-entity attribute is carried on, so when this is the
                  // last reference the result is that holder. Worked: once the walk reaches a
                  // property set, HasProperties with InstanceName "Width" gives the Width
                  // properties, then NominalValue holds an IfcValue, so those properties are
                  // returned.
                  next.Add(item);
                  continue;
               }
               if (r.mListPositions.Count > 0)
                  found = r.mListPositions.Where(x => x > 0 && x <= found.Count).Select(x => found[x - 1]).ToList();
               if (!string.IsNullOrEmpty(r.mInstanceName))
                  found = found.Where(x => string.Compare((x as IfcRoot)?.Name ?? (x as IfcProperty)?.Name ?? (x as IfcProfileDef)?.Name, r.mInstanceName, true) == 0).ToList();
               // Results are not de-duplicated, so two objects reaching the same entity add it
               // twice.
               next.AddRange(found);
            }
            current = next;
         }
         return current;
      }
   }

   public abstract class IfcContext : IfcObjectDefinition
   {
      internal List<IfcDefinitionSelect> mDeclaredTypes = new List<IfcDefinitionSelect>();
      public IEnumerable<IfcDefinitionSelect> DeclaredTypes { get { return mDeclaredTypes; } }
   }
   public class IfcProjectLibrary : IfcContext { }
   public interface IfcDefinitionSelect : IBaseClassIfc { }

   public abstract class IfcRelationship : IfcRoot
   {
      internal List<int> mRelatedObjects = new List<int>();
      /// <summary>
      /// Ids are resolved through the database each time the property is read.
      /// </summary>
      public IEnumerable<IfcObjectDefinition> RelatedObjects { get { return resolve<IfcObjectDefinition>(mRelatedObjects); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // Related objects follow the four root attributes.
         base.parse(str, ref pos, release, len);
         mRelatedObjects = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRelatedObjects = jLinks(obj, "RelatedObjects", mRelatedObjects);
      }
   }
   /// <summary>
   /// Declares the types of a project library (RelatingContext, then RelatedDefinitions).
   /// </summary>
   public class IfcRelDeclares : IfcRoot
   {
      /// <summary>
      /// Entity ids; this class derives from IfcRoot rather than IfcRelationship, so it parses its
      /// own related list after the root attributes.
      /// </summary>
      internal int mRelatingContext;
      internal List<int> mRelatedDefinitions = new List<int>();
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mRelatingContext = ParserSTEP.StripLink(str, ref pos, len);
         mRelatedDefinitions = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRelatingContext = jLink(obj, "RelatingContext", mRelatingContext);
         mRelatedDefinitions = jLinks(obj, "RelatedDefinitions", mRelatedDefinitions);
      }
      internal override void postParseRelate()
      {
         IfcContext context = mDatabase[mRelatingContext] as IfcContext;
         if (context != null)
            context.mDeclaredTypes.AddRange(resolve<IfcDefinitionSelect>(mRelatedDefinitions).Except(context.mDeclaredTypes).ToList());
      }
   }
   public class IfcRelAssociatesMaterial : IfcRelationship
   {
      internal int mRelatingMaterial;
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         mRelatingMaterial = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRelatingMaterial = jLink(obj, "RelatingMaterial", mRelatingMaterial);
      }
      internal override void postParseRelate()
      {
         foreach (IfcObjectDefinition od in RelatedObjects)
            od.mMaterialSelect = mDatabase[mRelatingMaterial] as IfcMaterialSelect;
      }
   }
   /// <summary>
   /// Ties a constraint to objects; its ReferencePath, followed from each object, names the
   /// attribute that the constraint drives.
   /// </summary>
   public class IfcRelAssociatesConstraint : IfcRelationship
   {
      internal int mRelatingConstraint;
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // After the related objects, one string attribute is read and discarded before the
         // constraint link.
         ParserSTEP.StripString(str, ref pos, len);
         mRelatingConstraint = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRelatingConstraint = jLink(obj, "RelatingConstraint", mRelatingConstraint);
      }
      internal void linkConstraint()
      {
         // Only a metric with a reference path links anything.
         IfcMetric metric = mDatabase[mRelatingConstraint] as IfcMetric;
         IfcReference path = metric?.ReferencePath;
         if (path == null)
            return;
         IfcReference last = path;
         // The innermost reference names the attribute the metric drives, and it is what each
         // holder receives.
         while (last.InnerReference != null)
            last = last.InnerReference;
         foreach (IfcObjectDefinition od in RelatedObjects)
         {
            // The full path is walked from each related object and only results that are
            // BaseClassIfc get the reference; the walk reads resolved attributes, so the entities
            // it reaches must already be in the database.
            foreach (BaseClassIfc holder in od.retrieveReference(path).OfType<BaseClassIfc>())
               holder.setConstraintReference(last, metric);
         }
      }
   }
   public abstract class IfcRelAssigns : IfcRelationship
   {
      internal override void postParseRelate()
      {
         // There is no duplicate check, so running this twice adds the relationship twice.
         foreach (IfcObjectDefinition od in RelatedObjects)
            od.mHasAssignments.Add(this);
      }
   }
   public class IfcRelAssignsToProduct : IfcRelAssigns
   {
      internal int mRelatingProduct;
      public IfcObjectDefinition RelatingProduct { get { return mDatabase[mRelatingProduct] as IfcObjectDefinition; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // After the related objects one attribute is skipped, and the next is the product link.
         ParserSTEP.StripField(str, ref pos, len);
         mRelatingProduct = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mRelatingProduct = jLink(obj, "RelatingProduct", mRelatingProduct);
      }
   }
}
