/*
 * Reads IFC property sets and their properties from STEP text or JSON and turns their typed values
 * into plain .NET values. A property set keeps only the entity ids of its properties and resolves
 * them each time HasProperties is read. Each property parses its name through IfcProperty and then
 * its own value attributes, in STEP record order. IfcValue.parseSTEP and IfcValue.parseJToken both
 * end in create, which pairs a type name with a string, double, int or bool, and
 * RevitParameterType maps the result to a Revit family parameter type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   public abstract class IfcPropertySetDefinition : IfcRoot, IfcDefinitionSelect { }
   public class IfcPropertySet : IfcPropertySetDefinition
   {
      /// <summary>
      /// Entity ids of the set's properties, in STEP order; they are looked up in the database each
      /// time HasProperties is read.
      /// </summary>
      internal List<int> mHasProperties = new List<int>();
      public IEnumerable<IfcProperty> HasProperties { get { return resolve<IfcProperty>(mHasProperties); } }
      /// <summary>
      /// Matches Name ignoring case and returns the first match, or null when the set is empty or
      /// nothing matches.
      /// </summary>
      public IfcProperty FindProperty(string name) { return HasProperties.FirstOrDefault(x => string.Compare(x.Name, name, true) == 0); }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // IfcRoot consumes the four leading attributes first, so pos is at the property list when
         // StripListLink runs.
         base.parse(str, ref pos, release, len);
         mHasProperties = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mHasProperties = jLinks(obj, "HasProperties", mHasProperties);
      }
   }

   public interface IfcResourceObjectSelect : IBaseClassIfc { }
   public abstract class IfcProperty : BaseClassIfc, IfcResourceObjectSelect
   {
      internal string mName = "";
      public string Name { get { return mName; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // Name is the first attribute; the second string attribute is read only to move pos past
         // it.
         mName = ParserSTEP.StripString(str, ref pos, len);
         ParserSTEP.StripString(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj) { mName = jString(obj, "Name", mName); }
   }
   public class IfcPropertySingleValue : IfcProperty
   {
      internal IfcValue mNominalValue = null;
      internal string mEFcode = "";
      public IfcValue NominalValue { get { return mNominalValue; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // The whole field, e.g. IFCLABEL('A'), goes to IfcValue.parseSTEP; a field with no
         // parenthesis, such as $, gives null.
         mNominalValue = IfcValue.parseSTEP(ParserSTEP.StripField(str, ref pos, len));
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         // A missing or malformed NominalValue leaves the value already held.
         mNominalValue = IfcValue.parseJToken(jValue(obj, "NominalValue")) ?? mNominalValue;
      }
      internal override void parseEFCode(JObject obj) { mEFcode = processEFCode(extractString(obj["EFcode"])); }
   }
   public class IfcPropertyEnumeratedValue : IfcProperty
   {
      internal List<IfcValue> mEnumerationValues = new List<IfcValue>();
      public IEnumerable<IfcValue> EnumerationValues { get { return mEnumerationValues; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // Each list entry is parsed on its own and entries that give null are dropped, so a list
         // of IFCLABEL('A') and $ keeps one value.
         mEnumerationValues = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, len)).Select(IfcValue.parseSTEP).Where(x => x != null).ToList();
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         JArray values = jValue(obj, "EnumerationValues") as JArray;
         // Anything other than an array leaves the current list unchanged.
         if (values != null)
            mEnumerationValues = values.Select(IfcValue.parseJToken).Where(x => x != null).ToList();
      }
   }

   public interface IfcAppliedValueSelect { }
   /// <summary>
   /// A typed value such as IFCLENGTHMEASURE(600.) or {"type": "IfcLabel", "value": "A"}. Value is
   /// a string, double, int or bool.
   /// </summary>
   public class IfcValue : IfcAppliedValueSelect
   {
      internal string mType;
      internal object mValue;
      public object Value { get { return mValue; } }
      internal IfcValue(string type, object value) { mType = type; mValue = value; }
      internal static IfcValue create(string type, object value)
      {
         // Matched ignoring case, so IFCREAL(3) becomes an IfcReal whose int 3 is converted to the
         // double 3.0, which IfcReal.Magnitude relies on when it casts.
         if (string.Compare(type, "IfcReal", true) == 0)
            return new IfcReal(Convert.ToDouble(value, CultureInfo.InvariantCulture));
         return new IfcValue(type, value);
      }
      internal static IfcValue parseSTEP(string field)
      {
         // The type name is everything before the first '(' and the value is the text between it
         // and the last character, which is taken to be ')'.
         int open = field.IndexOf('(');
         if (open < 0)
            return null;
         string raw = field.Substring(open + 1, field.Length - open - 2).Trim();
         // Worked: IFCLENGTHMEASURE(600.) gives open 16 and raw "600.", which contains '.', so a
         // double 600. .T. and .F. are tested before the '.' check and become bools, a leading
         // quote means a string, and anything else must parse as an invariant-culture int.
         object value = raw.StartsWith("'") ? ParserSTEP.ParseString(raw) :
            raw == ".T." || raw == ".F." ? (object)(raw == ".T.") :
            raw.Contains('.') || raw.Contains('E') ? (object)ParserSTEP.ParseDouble(raw) : int.Parse(raw, CultureInfo.InvariantCulture);
         return create(field.Substring(0, open).Trim(), value);
      }
      internal static IfcValue parseJToken(JToken token)
      {
         JObject obj = token as JObject;
         // Needs an object with both type and value keys; otherwise null.
         if (obj == null || obj["type"] == null || obj["value"] == null)
            return null;
         JToken value = obj["value"];
         // The JSON token kind picks the CLR type: Float gives double, Integer gives int, Boolean
         // gives bool, and any other kind is read as a string.
         return create(obj["type"].Value<string>(), value.Type == JTokenType.Float ? value.Value<double>() : value.Type == JTokenType.Integer ? value.Value<int>() :
            value.Type == JTokenType.Boolean ? (object)value.Value<bool>() : value.Value<string>());
      }
      /// <summary>
      /// The family parameter type that holds a value of this type.
      /// </summary>
      internal Autodesk.Revit.DB.ParameterType RevitParameterType
      {
         get
         {
            string type = mType.ToUpperInvariant();
            // Length measures are matched by type name first, so they map to Length even though
            // their value is a double; IfcLengthMeasure 600.0 gives Length while IfcReal 600.0
            // falls through to Number.
            if (type == "IFCLENGTHMEASURE" || type == "IFCPOSITIVELENGTHMEASURE" || type == "IFCNONNEGATIVELENGTHMEASURE")
               return Autodesk.Revit.DB.ParameterType.Length;
            if (mValue is bool)
               return Autodesk.Revit.DB.ParameterType.YesNo;
            if (mValue is int)
               return Autodesk.Revit.DB.ParameterType.Integer;
            // Remaining values go by runtime type: an int gives Integer, a bool gives YesNo, and a
            // string such as IfcLabel "A" gives Text.
            return mValue is double ? Autodesk.Revit.DB.ParameterType.Number : Autodesk.Revit.DB.ParameterType.Text;
         }
      }
   }
   public class IfcReal : IfcValue
   {
      public double Magnitude { get { return (double)mValue; } }
      public IfcReal(double value) : base("IfcReal", value) { }
   }
}
