using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
   /// <summary>
   /// One IFC model: the entities by index, read from an IFC STEP file or from ifcJSON.
   /// </summary>
   public class DatabaseIfc
   {
      private static readonly Dictionary<string, Type> mTypes = typeof(BaseClassIfc).Assembly.GetTypes()
         .Where(x => typeof(BaseClassIfc).IsAssignableFrom(x) && !x.IsAbstract).ToDictionary(x => x.Name.ToUpperInvariant());
      private readonly Dictionary<int, BaseClassIfc> mObjects = new Dictionary<int, BaseClassIfc>();
      private FactoryIfc mFactory = null;

      /// <summary>
      /// Metres per length unit of the file.
      /// </summary>
      public double ScaleSI { get; set; } = 1;
      public double Tolerance { get; } = 0.0001;
      internal int mLengthDigits = 5;
      public FactoryIfc Factory { get { return mFactory ?? (mFactory = new FactoryIfc(this)); } }
      public BaseClassIfc this[int index] { get { BaseClassIfc result; return mObjects.TryGetValue(index, out result) ? result : null; } }
      public IfcContext Context { get { return mObjects.Values.OfType<IfcContext>().FirstOrDefault(); } }

      public DatabaseIfc() { }
      /// <summary>
      /// Reads the DATA section of an IFC4 STEP file. Entity types the model does not hold are
      /// skipped.
      /// </summary>
      public DatabaseIfc(string fileName)
      {
         string text = File.ReadAllText(fileName);
         int data = text.IndexOf("DATA;");
         int pos = data < 0 ? text.Length : data + 5;
         while (pos < text.Length)
         {
            string statement = ParserSTEP.StripField(text, ref pos, text.Length, ';');
            int equals = statement.IndexOf('='), open = statement.IndexOf('(');
            if (!statement.StartsWith("#") || equals < 0 || open < equals)
               continue;
            Type type;
            if (!mTypes.TryGetValue(statement.Substring(equals + 1, open - equals - 1).Trim(), out type))
               continue;
            BaseClassIfc entity = create(type, int.Parse(statement.Substring(1, equals - 1).Trim()));
            string args = statement.Substring(open + 1, statement.LastIndexOf(')') - open - 1);
            int argPos = 0;
            entity.parse(args, ref argPos, ReleaseVersion.IFC4, args.Length);
         }
         postParse();
      }
      /// <summary>
      /// Reads an ifcJSON object: either one entity, or a file whose "data" array holds them.
      /// </summary>
      public void ReadJSON(JObject obj)
      {
         JArray data = obj["data"] as JArray;
         foreach (JObject o in data == null ? new List<JObject>() { obj } : data.OfType<JObject>().ToList())
            parseJObject<BaseClassIfc>(o);
         postParse();
      }
      internal T parseJObject<T>(JObject obj) where T : BaseClassIfc
      {
         JToken href = obj["href"];
         if (href != null)
            return this[href.Value<int>()] as T;
         JToken id = obj["id"];
         if (id != null && this[id.Value<int>()] != null)
            return this[id.Value<int>()] as T;
         Type type;
         if (!mTypes.TryGetValue((obj["type"]?.Value<string>() ?? "").ToUpperInvariant(), out type))
            return null;
         BaseClassIfc entity = create(type, id == null ? nextIndex() : id.Value<int>());
         entity.parseJObject(obj);
         entity.parseEFCode(obj);
         return entity as T;
      }
      internal T ParseXml<T>(System.Xml.XmlElement xml) where T : BaseClassIfc { throw new NotSupportedException("IFC XML is not read"); }

      private BaseClassIfc create(Type type, int index)
      {
         BaseClassIfc entity = (BaseClassIfc)Activator.CreateInstance(type, true);
         entity.mDatabase = this;
         entity.mIndex = index;
         mObjects[index] = entity;
         return entity;
      }
      private int nextIndex() { return mObjects.Count == 0 ? 1 : mObjects.Keys.Max() + 1; }
      internal void appendObject(BaseClassIfc entity)
      {
         entity.mDatabase = this;
         entity.mIndex = nextIndex();
         mObjects[entity.mIndex] = entity;
      }
      private void postParse()
      {
         foreach (BaseClassIfc entity in mObjects.Values.ToList())
            entity.postParseRelate();
         foreach (IfcRelAssociatesConstraint rel in mObjects.Values.OfType<IfcRelAssociatesConstraint>().ToList())
            rel.linkConstraint();
      }
   }

   /// <summary>
   /// Makes and copies entities in its database.
   /// </summary>
   public class FactoryIfc
   {
      private readonly DatabaseIfc mDatabase;
      private IfcDirection mZAxis = null;
      internal FactoryIfc(DatabaseIfc db) { mDatabase = db; }
      public IfcDirection ZAxis { get { return mZAxis ?? (mZAxis = new IfcDirection(mDatabase, 0, 0, 1)); } }
      /// <summary>
      /// An entity of this database is given back as it is; one of another database is copied
      /// here through its copy constructor.
      /// </summary>
      public BaseClassIfc Duplicate(BaseClassIfc entity)
      {
         if (entity == null || entity.mDatabase == mDatabase)
            return entity;
         return (BaseClassIfc)Activator.CreateInstance(entity.GetType(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new object[] { mDatabase, entity }, null);
      }
   }

   public static class ParserIfc
   {
      private const string mGuidCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
      /// <summary>
      /// The 22 character IFC GlobalId of a Guid: its 128 bits, most significant first, as base 64
      /// digits, the first digit holding the top 2 bits.
      /// </summary>
      public static string EncodeGuid(Guid guid)
      {
         string hex = guid.ToString("N");
         ulong high = Convert.ToUInt64(hex.Substring(0, 16), 16), low = Convert.ToUInt64(hex.Substring(16), 16);
         char[] result = new char[22];
         for (int i = 21; i >= 0; i--)
         {
            result[i] = mGuidCharacters[(int)(low & 63)];
            low = (low >> 6) | (high << 58);
            high >>= 6;
         }
         return new string(result);
      }
   }
}
