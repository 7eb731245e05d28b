using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZenviNia.Ifc
{
   public enum ReleaseVersion { IFC4 };
   public enum IfcLogicalEnum { FALSE, TRUE, UNKNOWN };

   public interface IBaseClassIfc { }

   /// <summary>
   /// Root of every entity: its index (the STEP instance number or the JSON id) in its database.
   /// Attributes that refer to other entities are kept as indices and looked up on use, so a file
   /// may name an entity before it defines it.
   /// </summary>
   public abstract class BaseClassIfc : IBaseClassIfc
   {
      internal int mIndex = 0;
      internal DatabaseIfc mDatabase = null;
      public DatabaseIfc Database { get { return mDatabase; } }

      protected BaseClassIfc() { }
      protected BaseClassIfc(DatabaseIfc db) { db.appendObject(this); }
      protected BaseClassIfc(DatabaseIfc db, BaseClassIfc e) { db.appendObject(this); }

      internal virtual void parse(string str, ref int pos, ReleaseVersion release, int len) { }
      internal virtual void parseJObject(JObject obj) { }
      internal virtual void parseEFCode(JObject obj) { }
      /// <summary>
      /// Called once the whole file is read, so that relationships can tell the objects they
      /// relate about each other.
      /// </summary>
      internal virtual void postParseRelate() { }
      internal virtual bool setConstraintReference(IfcReference r, IfcConstraint constraint) { return false; }
      internal virtual bool isDuplicate(BaseClassIfc e) { return e != null && e.GetType() == GetType(); }

      public class SetJsonOptions { }
      protected virtual void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
      {
         obj["type"] = GetType().Name;
         obj["id"] = mIndex;
      }
      internal JObject getJson(BaseClassIfc host, SetJsonOptions options)
      {
         JObject obj = new JObject();
         setJSON(obj, host, options);
         return obj;
      }
      protected virtual string BuildStringSTEP() { return ""; }
      internal virtual void ParseXml(System.Xml.XmlElement xml) { }
      internal virtual void SetXML(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<int, System.Xml.XmlElement> processed) { processed[mIndex] = xml; }
      internal System.Xml.XmlElement GetXML(System.Xml.XmlDocument doc, string name, BaseClassIfc host, Dictionary<int, System.Xml.XmlElement> processed)
      {
         System.Xml.XmlElement element = doc.CreateElement(name);
         SetXML(element, host, processed);
         return element;
      }

      protected static string extractString(JToken token) { return token == null || token.Type == JTokenType.Null ? "" : token.Value<string>(); }
      /// <summary>
      /// EF codes are compared as written, so only the surrounding and inner spaces are removed.
      /// </summary>
      protected static string processEFCode(string code) { return string.IsNullOrEmpty(code) ? "" : code.Replace(" ", ""); }
      protected JToken jValue(JObject obj, string name) { return obj.GetValue(name, StringComparison.InvariantCultureIgnoreCase); }
      protected string jString(JObject obj, string name, string current)
      {
         JToken token = jValue(obj, name);
         return token == null ? current : extractString(token);
      }
      protected double jDouble(JObject obj, string name, double current)
      {
         JToken token = jValue(obj, name);
         return token == null ? current : token.Value<double>();
      }
      /// <summary>
      /// A nested object is read into the database, {"href": id} names one already given.
      /// </summary>
      protected int jLink(JObject obj, string name, int current)
      {
         JObject o = jValue(obj, name) as JObject;
         if (o == null)
            return current;
         JToken href = o["href"];
         if (href != null)
            return href.Value<int>();
         BaseClassIfc parsed = mDatabase.parseJObject<BaseClassIfc>(o);
         return parsed == null ? 0 : parsed.mIndex;
      }
      protected List<int> jLinks(JObject obj, string name, List<int> current)
      {
         JArray array = jValue(obj, name) as JArray;
         if (array == null)
            return current;
         List<int> result = new List<int>();
         foreach (JObject o in array.OfType<JObject>())
         {
            JToken href = o["href"];
            int index = href != null ? href.Value<int>() : mDatabase.parseJObject<BaseClassIfc>(o)?.mIndex ?? 0;
            if (index > 0)
               result.Add(index);
         }
         return result;
      }
      internal IEnumerable<T> resolve<T>(IEnumerable<int> indices) where T : class
      {
         return indices.Select(x => mDatabase[x] as T).Where(x => x != null);
      }

      /// <summary>
      /// The family parameter for one attribute: an EF code formula, or the first property of the
      /// object with that EF code that is already a family parameter, or else the parameter of the
      /// attribute's constraint. Null when none applies.
      /// </summary>
      internal Autodesk.Revit.DB.FamilyParameter familyParameter(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, string attribute, string efCode, IfcConstraint constraint, List<string> linkedParameters)
      {
         if (!string.IsNullOrEmpty(efCode))
         {
            if ((efCode.Contains('*') || efCode.Contains('-') || efCode.Contains('+')) && !efCode.Contains('/'))
               return calculatedParameter(famDoc, od, attribute, efCode, true);
            foreach (IfcPropertySingleValue psv in od.Extract<IfcPropertySingleValue>().Where(x => string.Compare(x.mEFcode, efCode) == 0))
            {
               Autodesk.Revit.DB.FamilyParameter fp = famDoc.FamilyManager.get_Parameter(psv.Name);
               if (fp != null)
                  return fp;
            }
         }
         return constraint == null ? null : constraint.createOrFindFamilyParameter(famDoc, od, IfcLogicalEnum.UNKNOWN, linkedParameters);
      }
      /// <summary>
      /// A family parameter named after the attribute and the entity, driven by the EF code formula
      /// with each property EF code replaced by that property's name.
      /// </summary>
      internal Autodesk.Revit.DB.FamilyParameter calculatedParameter(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, string attribute, string formula, bool isLength)
      {
         foreach (IfcPropertySingleValue psv in od.Extract<IfcPropertySingleValue>().Where(x => !string.IsNullOrEmpty(x.mEFcode)).OrderByDescending(x => x.mEFcode.Length))
            formula = formula.Replace(psv.mEFcode, psv.Name);
         string name = attribute + "#" + mIndex;
         Autodesk.Revit.DB.FamilyManager manager = famDoc.FamilyManager;
         Autodesk.Revit.DB.FamilyParameter fp = manager.get_Parameter(name) ?? manager.AddParameter(name, Autodesk.Revit.DB.BuiltInParameterGroup.PG_GEOMETRY,
            isLength ? Autodesk.Revit.DB.ParameterType.Length : Autodesk.Revit.DB.ParameterType.Number, false);
         manager.SetFormula(fp, formula);
         return fp;
      }

      /// <summary>
      /// What a family is generated in: the family document. mLinkedParameters collects the family
      /// parameters that geometry is labelled with.
      /// </summary>
      public class RevitGenerateFamilyOptions
      {
         internal Autodesk.Revit.DB.Document mDocument;
         public List<string> mLinkedParameters = new List<string>();
         public RevitGenerateFamilyOptions(Autodesk.Revit.DB.Document document, IfcRepresentation.RevitFamilyType familyType, string templateFolder) { mDocument = document; }
      }
      /// <summary>
      /// A family document being built, with its open transaction and the file it is saved to.
      /// </summary>
      public class RevitFamilyDocument
      {
         internal RevitGenerateFamilyOptions mOptions;
         internal Autodesk.Revit.DB.Transaction mTransaction;
         internal string mFileName;
         public RevitFamilyDocument(RevitGenerateFamilyOptions options, Autodesk.Revit.DB.Transaction transaction, string fileName, string typeName, IfcTypeProduct typeProduct)
         {
            mOptions = options;
            mTransaction = transaction;
            mFileName = fileName;
         }
      }
   }
}
