using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   public enum IfcArithmeticOperatorEnum { NONE, ADD, DIVIDE, MULTIPLY, SUBTRACT };
   public class IfcUnitAssignment : BaseClassIfc
   {
      public const double FeetToMetre = 0.3048;
   }

   /// <summary>
   /// A rule on an attribute. The objects it is related to (mPropertiesForConstraint) say what
   /// drives it: a property gives the family parameter of that name, an applied value a formula.
   /// </summary>
   public abstract class IfcConstraint : BaseClassIfc, IfcResourceObjectSelect
   {
      internal string mName = "";
      internal List<IfcResourceConstraintRelationship> mPropertiesForConstraint = new List<IfcResourceConstraintRelationship>();
      public string Name { get { return mName; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         mName = ParserSTEP.StripString(str, ref pos, len);
         // The six attributes after Name are skipped, so subclasses continue at their own.
         for (int i = 0; i < 6; i++)
            ParserSTEP.StripField(str, ref pos, len);
      }
      /// <summary>
      /// Only Name is read from JSON.
      /// </summary>
      internal override void parseJObject(JObject obj) { mName = jString(obj, "Name", mName); }

      /// <summary>
      /// The length parameter named after the driving property (else after the constraint), made
      /// when the family has none, instance only for TRUE, with the formula of a driving applied
      /// value; its name is added to linkedParameters.
      /// </summary>
      internal Autodesk.Revit.DB.FamilyParameter createOrFindFamilyParameter(Autodesk.Revit.DB.Document famDoc, IfcObjectDefinition od, IfcLogicalEnum instance, List<string> linkedParameters)
      {
         // This gathers across all relationships in order. The first property and the first
         // applied value found are used.
         List<IfcResourceObjectSelect> related = mPropertiesForConstraint.SelectMany(x => x.RelatedResourceObjects).ToList();
         IfcProperty property = related.OfType<IfcProperty>().FirstOrDefault();
         IfcAppliedValue formula = related.OfType<IfcAppliedValue>().FirstOrDefault();
         // The property name comes first, then the constraint name, then a name such as
         // "Constraint#12".
         string name = property != null ? property.Name : string.IsNullOrEmpty(mName) ? "Constraint#" + mIndex : mName;
         Autodesk.Revit.DB.FamilyManager manager = famDoc.FamilyManager;
         // An existing parameter of that name is reused as it is. A new one is an instance
         // parameter only for TRUE, so FALSE and UNKNOWN give type parameters.
         Autodesk.Revit.DB.FamilyParameter fp = manager.get_Parameter(name) ?? manager.AddParameter(name, Autodesk.Revit.DB.BuiltInParameterGroup.PG_CONSTRAINTS,
            Autodesk.Revit.DB.ParameterType.Length, instance == IfcLogicalEnum.TRUE);
         // A driving property wins, and its parameter gets no formula from here.
         if (formula != null && property == null)
            manager.SetFormula(fp, formula.formula(od));
         // Each name is added once, however often this is called.
         if (!linkedParameters.Contains(name))
            linkedParameters.Add(name);
         return fp;
      }
   }
   public class IfcMetric : IfcConstraint
   {
      internal int mReferencePath;
      /// <summary>
      /// This is null when the index is 0 or names no reference.
      /// </summary>
      public IfcReference ReferencePath { get { return mDatabase[mReferencePath] as IfcReference; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         base.parse(str, ref pos, release, len);
         // The three attributes between the base ones and ReferencePath are skipped.
         for (int i = 0; i < 3; i++)
            ParserSTEP.StripField(str, ref pos, len);
         mReferencePath = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         base.parseJObject(obj);
         mReferencePath = jLink(obj, "ReferencePath", mReferencePath);
      }
   }
   public class IfcResourceConstraintRelationship : BaseClassIfc
   {
      internal int mRelatingConstraint;
      internal List<int> mRelatedResourceObjects = new List<int>();
      public IfcConstraint RelatingConstraint { get { return mDatabase[mRelatingConstraint] as IfcConstraint; } }
      public List<IfcResourceObjectSelect> RelatedResourceObjects { get { return resolve<IfcResourceObjectSelect>(mRelatedResourceObjects).ToList(); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // Name and Description are skipped.
         ParserSTEP.StripString(str, ref pos, len);
         ParserSTEP.StripString(str, ref pos, len);
         mRelatingConstraint = ParserSTEP.StripLink(str, ref pos, len);
         mRelatedResourceObjects = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mRelatingConstraint = jLink(obj, "RelatingConstraint", mRelatingConstraint);
         mRelatedResourceObjects = jLinks(obj, "RelatedResourceObjects", mRelatedResourceObjects);
      }
      internal override void postParseRelate()
      {
         IfcConstraint constraint = RelatingConstraint;
         // Contains keeps the relationship from being added twice when postParse runs again after
         // another ReadJSON.
         if (constraint != null && !constraint.mPropertiesForConstraint.Contains(this))
            constraint.mPropertiesForConstraint.Add(this);
      }
   }
   /// <summary>
   /// One step of a path to an attribute: the attribute's name, the instance name and list
   /// positions (from 1) that narrow it, and the step that follows.
   /// </summary>
   public class IfcReference : BaseClassIfc, IfcAppliedValueSelect
   {
      internal string mAttributeIdentifier = "", mInstanceName = "";
      internal List<int> mListPositions = new List<int>();
      internal int mInnerReference;
      public IfcReference InnerReference { get { return mDatabase[mInnerReference] as IfcReference; } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         // The first attribute is not kept.
         ParserSTEP.StripField(str, ref pos, len);
         mAttributeIdentifier = ParserSTEP.StripString(str, ref pos, len);
         mInstanceName = ParserSTEP.StripString(str, ref pos, len);
         // Positions are parsed as integers in invariant culture. Anything else throws
         // FormatException.
         mListPositions = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, len)).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToList();
         mInnerReference = ParserSTEP.StripLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         mAttributeIdentifier = jString(obj, "AttributeIdentifier", mAttributeIdentifier);
         mInstanceName = jString(obj, "InstanceName", mInstanceName);
         JArray positions = jValue(obj, "ListPositions") as JArray;
         if (positions != null)
            mListPositions = positions.Select(x => x.Value<int>()).ToList();
         mInnerReference = jLink(obj, "InnerReference", mInnerReference);
      }
   }
   /// <summary>
   /// A value, or an arithmetic operation on its components; its AppliedValue is a typed value
   /// or a reference.
   /// </summary>
   public class IfcAppliedValue : BaseClassIfc, IfcResourceObjectSelect
   {
      internal IfcValue mValue = null;
      internal int mAppliedValue;
      internal IfcArithmeticOperatorEnum mArithmeticOperator = IfcArithmeticOperatorEnum.NONE;
      internal List<int> mComponents = new List<int>();
      /// <summary>
      /// A link that resolves to a select entity wins. Otherwise the inline value is used, or null.
      /// </summary>
      public IfcAppliedValueSelect AppliedValue { get { return mDatabase[mAppliedValue] as IfcAppliedValueSelect ?? mValue; } }
      public IfcValue Value { get { return AppliedValue as IfcValue; } }
      public List<IfcAppliedValue> Components { get { return resolve<IfcAppliedValue>(mComponents).ToList(); } }
      internal override void parse(string str, ref int pos, ReleaseVersion release, int len)
      {
         ParserSTEP.StripString(str, ref pos, len);
         ParserSTEP.StripString(str, ref pos, len);
         string field = ParserSTEP.StripField(str, ref pos, len);
         // The field may hold a link or a typed value, so it is read as both and AppliedValue
         // chooses.
         mAppliedValue = ParserSTEP.ParseLink(field);
         mValue = IfcValue.parseSTEP(field);
         // The five attributes between AppliedValue and ArithmeticOperator are skipped.
         for (int i = 0; i < 5; i++)
            ParserSTEP.StripField(str, ref pos, len);
         string op = ParserSTEP.StripEnum(str, ref pos, len);
         // The operator is matched case-sensitively. A value that does not parse leaves NONE.
         Enum.TryParse(op, out mArithmeticOperator);
         mComponents = ParserSTEP.StripListLink(str, ref pos, len);
      }
      internal override void parseJObject(JObject obj)
      {
         JObject applied = jValue(obj, "AppliedValue") as JObject;
         // An object with "value" is an inline typed value. Any other object is a link or a nested
         // entity.
         if (applied != null && applied["value"] != null)
            mValue = IfcValue.parseJToken(applied);
         else
            mAppliedValue = jLink(obj, "AppliedValue", mAppliedValue);
         // The operator is matched case-insensitively here. Absent or unknown gives NONE.
         Enum.TryParse(jString(obj, "ArithmeticOperator", ""), true, out mArithmeticOperator);
         mComponents = jLinks(obj, "Components", mComponents);
      }
      /// <summary>
      /// A family parameter formula: components joined by the operator in brackets, a reference
      /// as the name of what it leads to from od, a value as its number.
      /// </summary>
      internal string formula(IfcObjectDefinition od)
      {
         List<IfcAppliedValue> components = Components;
         // Components without an operator, or an operator without components, fall through to the
         // value.
         if (components.Count > 0 && mArithmeticOperator != IfcArithmeticOperatorEnum.NONE)
         {
            // DIVIDE, or any other operator, gives " / ". Each level is bracketed: ADD of 2 and a
            // reference to Width, then MULTIPLY by 3, gives "((2 + Width) * 3)".
            string op = mArithmeticOperator == IfcArithmeticOperatorEnum.ADD ? " + " : mArithmeticOperator == IfcArithmeticOperatorEnum.SUBTRACT ? " - " :
               mArithmeticOperator == IfcArithmeticOperatorEnum.MULTIPLY ? " * " : " / ";
            return "(" + string.Join(op, components.Select(x => x.formula(od))) + ")";
         }
         IfcReference reference = AppliedValue as IfcReference;
         if (reference != null)
         {
            IBaseClassIfc target = od.retrieveReference(reference).FirstOrDefault();
            // The first target is used. No target, or one that is neither a property nor a root,
            // gives "".
            return (target as IfcProperty)?.Name ?? (target as IfcRoot)?.Name ?? "";
         }
         // Invariant culture keeps '.' as the decimal point, as in "0.5". No value gives "".
         return Convert.ToString(Value?.Value, CultureInfo.InvariantCulture);
      }
   }
}
