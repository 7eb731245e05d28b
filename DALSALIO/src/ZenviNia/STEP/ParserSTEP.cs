using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZenviNia.STEP
{
   /// <summary>
   /// Reads and writes the attribute values of one STEP (ISO 10303-21) instance. pos is the index
   /// in str of the next attribute; each Strip reads one attribute and moves past its comma.
   /// </summary>
   public static class ParserSTEP
   {
      /// <summary>
      /// The raw text of the next attribute, with nested lists and quoted strings kept whole.
      /// </summary>
      public static string StripField(string str, ref int pos, int len) { return StripField(str, ref pos, len, ','); }
      public static string StripField(string str, ref int pos, int len, char separator)
      {
         while (pos < len && char.IsWhiteSpace(str[pos]))
            pos++;
         int start = pos, depth = 0;
         bool quoted = false;
         for (; pos < len; pos++)
         {
            char c = str[pos];
            if (c == '\'')
               quoted = !quoted;
            else if (quoted)
               continue;
            else if (c == '(')
               depth++;
            else if (c == ')')
               depth--;
            else if (c == separator && depth == 0)
               break;
         }
         string field = str.Substring(start, pos - start).Trim();
         if (pos < len)
            pos++;
         return field;
      }
      /// <summary>
      /// "#12" gives 12; an unset "$" or derived "*" gives 0.
      /// </summary>
      public static int StripLink(string str, ref int pos, int len) { return ParseLink(StripField(str, ref pos, len)); }
      public static int ParseLink(string field) { return field.StartsWith("#") ? int.Parse(field.Substring(1)) : 0; }
      public static double StripDouble(string str, ref int pos, int len) { return ParseDouble(StripField(str, ref pos, len)); }
      public static double ParseDouble(string field) { return field == "$" || field == "*" ? double.NaN : double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture); }
      /// <summary>
      /// A quoted string with doubled quotes undone; "$" gives "".
      /// </summary>
      public static string StripString(string str, ref int pos, int len) { return ParseString(StripField(str, ref pos, len)); }
      public static string ParseString(string field) { return field.StartsWith("'") ? field.Substring(1, field.Length - 2).Replace("''", "'") : ""; }
      /// <summary>
      /// An enumeration such as ".NOTDEFINED." gives "NOTDEFINED".
      /// </summary>
      public static string StripEnum(string str, ref int pos, int len) { return StripField(str, ref pos, len).Trim('.'); }
      public static List<string> SplitList(string field)
      {
         List<string> result = new List<string>();
         if (!field.StartsWith("("))
            return result;
         string inner = field.Substring(1, field.Length - 2);
         int pos = 0;
         while (pos < inner.Length)
            result.Add(StripField(inner, ref pos, inner.Length));
         return result;
      }
      public static List<int> StripListLink(string str, ref int pos, int len) { return SplitList(StripField(str, ref pos, len)).Select(ParseLink).Where(x => x > 0).ToList(); }
      public static string LinkToString(int link) { return link > 0 ? "#" + link : "$"; }
      public static string DoubleToString(double value)
      {
         string result = value.ToString("R", CultureInfo.InvariantCulture);
         return result.Contains('.') || result.Contains('E') ? result : result + ".";
      }
   }
}
