// Stand-in for the Revit API (Autodesk.Revit.DB): parameters, definitions, shared parameter files
// and parameter bindings. Written from its callers in this repo, not Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public enum ParameterType
    {
        Invalid = 0, Text = 1, Integer = 2, Number = 3, Length = 4, URL = 8,
        Material = 9, YesNo = 10, FamilyType = 11, MultilineText = 12,
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1, PG_CONSTRAINTS = -5000000, PG_GEOMETRY = -5000001,
        PG_DATA = -5000003,
    }

    public enum BuiltInParameter
    {
        INVALID = -1, VIEW_NAME = -1002355, IFC_GUID = -1019000, ALL_MODEL_TYPE_NAME = -1002002,
        SYMBOL_NAME_PARAM = -1002001, ELEM_FAMILY_PARAM = -1002052,
    }

    public enum BuiltInCategory
    {
        OST_Walls = -2000011, OST_Floors = -2000032, OST_Ceilings = -2000038, OST_Roofs = -2000035,
        OST_GenericModel = -2000151, OST_MechanicalEquipment = -2001140, OST_DuctTerminal = -2008013,
        OST_PipeAccessory = -2008055, OST_LightingFixtures = -2001120, OST_PipeFitting = -2008049,
        OST_ProjectInformation = -2003101, OST_Views = -2000279, OST_Materials = -2000700, OST_Lines = -2000051,
        OST_CLines = -2000083, OST_Dimensions = -2000260, OST_Sketches = -2000045, OST_Levels = -2000240,
    }

    static class BuiltInParameters
    {
        static readonly Dictionary<BuiltInParameter, InternalDefinition> definitions = new Dictionary<BuiltInParameter, InternalDefinition>
        {
            { BuiltInParameter.VIEW_NAME, new InternalDefinition("View Name", ParameterType.Text, BuiltInParameter.VIEW_NAME) },
            { BuiltInParameter.IFC_GUID, new InternalDefinition("IfcGUID", ParameterType.Text, BuiltInParameter.IFC_GUID) },
            { BuiltInParameter.ALL_MODEL_TYPE_NAME, new InternalDefinition("Type Name", ParameterType.Text, BuiltInParameter.ALL_MODEL_TYPE_NAME) },
            { BuiltInParameter.SYMBOL_NAME_PARAM, new InternalDefinition("Type Name", ParameterType.Text, BuiltInParameter.SYMBOL_NAME_PARAM) },
            { BuiltInParameter.ELEM_FAMILY_PARAM, new InternalDefinition("Family", ParameterType.FamilyType, BuiltInParameter.ELEM_FAMILY_PARAM) },
        };

        internal static InternalDefinition Definition(BuiltInParameter bip) { return definitions[bip]; }

        internal static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Invalid: return StorageType.None;
                case ParameterType.Text: case ParameterType.URL: case ParameterType.MultilineText: return StorageType.String;
                case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material: case ParameterType.FamilyType: return StorageType.ElementId;
                default: return StorageType.Double;
            }
        }
    }

    public abstract class Definition
    {
        internal Definition(string name, ParameterType type)
        {
            Name = name;
            ParameterType = type;
        }
        public string Name { get; }
        public ParameterType ParameterType { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ParameterType type, BuiltInParameter bip) : base(name, type) { }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type, Guid guid, bool visible) : base(name, type)
        {
            GUID = guid;
            Visible = visible;
        }
        public Guid GUID { get; }
        public bool Visible { get; }
    }

    public class Parameter
    {
        internal Element owner;
        internal object value;
        internal bool nameBound;
        internal bool readOnly;
        internal bool isInstance;

        internal Parameter(Element owner, Definition definition, ElementId id)
        {
            this.owner = owner;
            Definition = definition;
            Id = id;
        }

        public Definition Definition { get; }
        public ElementId Id { get; }
        public StorageType StorageType { get { return BuiltInParameters.StorageOf(Definition.ParameterType); } }
        public bool IsReadOnly { get { return readOnly; } }

        internal object Value { get { return nameBound ? owner.Name : value; } }

        public double AsDouble() { return Value is double d ? d : 0; }
        public int AsInteger() { return Value is int i ? i : 0; }
        public string AsString() { return StorageType == StorageType.String ? Value as string : null; }
        public ElementId AsElementId() { return Value as ElementId ?? ElementId.InvalidElementId; }

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    return AsDouble().ToString("0.########", CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    if (Definition.ParameterType == ParameterType.YesNo)
                        return AsInteger() != 0 ? "Yes" : "No";
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    Element e = owner.doc.GetElement(AsElementId());
                    return e != null ? e.Name : AsElementId().ToString();
                case StorageType.String:
                    return AsString();
            }
            return null;
        }

        public bool Set(double value) { return Assign(StorageType.Double, value); }
        public bool Set(int value) { return Assign(StorageType.Integer, value); }
        public bool Set(string value) { return Assign(StorageType.String, value); }
        public bool Set(ElementId value) { return Assign(StorageType.ElementId, value); }

        bool Assign(StorageType type, object newValue)
        {
            if (readOnly)
                throw new InvalidOperationException("The parameter is read-only.");
            if (type != StorageType)
                return false;
            if (nameBound)
            {
                owner.Name = (string)newValue;
                return true;
            }
            object old = value;
            owner.doc.Changing(() => value = old);
            value = newValue;
            return true;
        }

        internal Parameter CopyFor(Element newOwner)
        {
            var copy = (Parameter)MemberwiseClone();
            copy.owner = newOwner;
            return copy;
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // Shared parameter files, in Revit's tab-separated text format.

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Read(string filename)
        {
            var file = new DefinitionFile(filename);
            var groupsById = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    var group = new DefinitionGroup(file, f[2]);
                    file.Groups.items.Add(group);
                    groupsById[f[1]] = group;
                }
                else if (f[0] == "PARAM" && f.Length >= 7)
                {
                    DefinitionGroup group;
                    ParameterType type;
                    if (!groupsById.TryGetValue(f[5], out group) || !Enum.TryParse(f[3], true, out type))
                        continue;
                    group.Definitions.items.Add(new ExternalDefinition(f[2], type, Guid.Parse(f[1]), f[6] != "0"));
                }
            }
            return file;
        }

        internal void Write()
        {
            var lines = new List<string>
            {
                "# This is a Revit shared parameter file.",
                "# Do not edit manually.",
                "*META\tVERSION\tMINVERSION",
                "META\t2\t1",
                "*GROUP\tID\tNAME",
            };
            List<DefinitionGroup> groups = Groups.items;
            for (int i = 0; i < groups.Count; i++)
                lines.Add("GROUP\t" + (i + 1) + "\t" + groups[i].Name);
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            for (int i = 0; i < groups.Count; i++)
            {
                foreach (ExternalDefinition d in groups[i].Definitions.items)
                    lines.Add(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, d.ParameterType.ToString().ToUpperInvariant(), "", (i + 1).ToString(), d.Visible ? "1" : "0", "", "1"));
            }
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups
    {
        readonly DefinitionFile file;
        internal readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public DefinitionGroup get_Item(string name) { return items.FirstOrDefault(g => g.Name == name); }

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || get_Item(name) != null)
                throw new ArgumentException("The group name is empty or already in use.", nameof(name));
            var group = new DefinitionGroup(file, name);
            items.Add(group);
            file.Write();
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file);
        }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions
    {
        readonly DefinitionFile file;
        internal readonly List<Definition> items = new List<Definition>();

        internal Definitions(DefinitionFile file) { this.file = file; }

        public Definition get_Item(string name) { return items.FirstOrDefault(d => d.Name == name); }

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (string.IsNullOrEmpty(option.Name) || get_Item(option.Name) != null)
                throw new ArgumentException("The parameter name is empty or already in use.", nameof(option));
            var definition = new ExternalDefinition(option.Name, option.Type, Guid.NewGuid(), option.Visible);
            items.Add(definition);
            file.Write();
            return definition;
        }
    }

    // Bindings of definitions to categories.

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public class BindingMap
    {
        internal class Entry
        {
            public Definition Key;
            public Binding Binding;
        }

        readonly Document doc;
        readonly List<Entry> entries = new List<Entry>();

        internal BindingMap(Document document) { doc = document; }

        public bool Contains(Definition key) { return Find(key) != null; }

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (key == null || item == null)
                throw new ArgumentNullException(key == null ? nameof(key) : nameof(item));
            doc.CheckModifiable();
            if (Contains(key))
                return false;
            var entry = new Entry { Key = key, Binding = item };
            entries.Add(entry);
            doc.Log(() => entries.Remove(entry));
            foreach (Element e in doc.elements.ToList())
                Apply(entry, e);
            return true;
        }

        public bool ReInsert(Definition key, Binding item)
        {
            Entry entry = Find(key);
            if (entry == null)
                return Insert(key, item, BuiltInParameterGroup.INVALID);
            doc.CheckModifiable();
            Binding old = entry.Binding;
            entry.Binding = item;
            doc.Log(() => entry.Binding = old);
            foreach (Element e in doc.elements.ToList())
                Apply(entry, e);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() { return new DefinitionBindingMapIterator(entries.ToList()); }

        Entry Find(Definition key)
        {
            return entries.FirstOrDefault(x => ReferenceEquals(x.Key, key)
                || (x.Key is ExternalDefinition a && key is ExternalDefinition b && a.GUID == b.GUID));
        }

        internal void ApplyAll(Element e)
        {
            foreach (Entry entry in entries)
                Apply(entry, e);
        }

        // Gives the element the bound parameter when the binding covers it, and takes it away otherwise.
        void Apply(Entry entry, Element e)
        {
            var binding = entry.Binding as ElementBinding;
            bool covered = binding != null && e.Category != null && binding.Categories.Contains(e.Category)
                && (binding is TypeBinding) == (e is ElementType);
            Parameter existing = e.parameters.FirstOrDefault(p => p.Definition == entry.Key);
            if (covered && existing == null)
            {
                var p = new Parameter(e, entry.Key, doc.SharedParameterId(entry.Key));
                e.parameters.Add(p);
                doc.Log(() => e.parameters.Remove(p));
            }
            else if (!covered && existing != null)
            {
                int index = e.parameters.IndexOf(existing);
                e.parameters.RemoveAt(index);
                doc.Log(() => e.parameters.Insert(index, existing));
            }
        }
    }

    public class DefinitionBindingMapIterator
    {
        readonly List<BindingMap.Entry> entries;
        int index = -1;
        internal DefinitionBindingMapIterator(List<BindingMap.Entry> entries) { this.entries = entries; }
        public bool MoveNext() { return ++index < entries.Count; }
        public Definition Key { get { return entries[index].Key; } }
        public Binding Current { get { return entries[index].Binding; } }
    }
}
