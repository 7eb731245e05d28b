// Stand-in for the Revit API (Autodesk.Revit.DB): documents, elements, categories, collectors,
// transactions and failures. Written from its callers in this repo, not Revit: a plain in-memory
// model so the add-in and its library build and run under Mono.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models a Revit project in memory. A Document keeps its elements in a list and an id map,
    /// hands out ids counting up from 100, and checks that a Transaction is running before any API
    /// change. While a transaction is open, each change logs an undo action. Commit hands pending
    /// failures to the preprocessor and rolls back when it asks or when an error remains; RollBack,
    /// or Dispose of a started transaction, replays the log in reverse. Adding an element also
    /// applies the document's parameter bindings to it, and collectors test every element against
    /// all of their filters.
    /// </summary>
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public enum DisplayUnit { IMPERIAL }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public partial class Document
    {
        internal const string NoTransactionMessage = "Modifying is forbidden because the document has no open transaction.";
        internal readonly List<Element> elements = new List<Element>();
        readonly Dictionary<int, Element> byId = new Dictionary<int, Element>();
        readonly Dictionary<Definition, ElementId> sharedParameterIds = new Dictionary<Definition, ElementId>();
        int nextId = 100;
        internal Transaction activeTransaction;
        internal List<Action> undoLog;
        internal readonly List<FailureMessage> failures = new List<FailureMessage>();
        internal bool closed;
        FamilyManager familyManager;

        internal Document(ApplicationServices.Application application, bool isFamily, string title)
        {
            Application = application;
            IsFamilyDocument = isFamily;
            Title = title;
            PathName = "";
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            if (isFamily)
            {
                familyManager = new FamilyManager(this);
                FamilyCreate = new Creation.FamilyItemFactory(this);
            }
            Create = new Creation.Document(this);
        }

        public ApplicationServices.Application Application { get; }
        public bool IsFamilyDocument { get; }
        public Family OwnerFamily { get; internal set; }
        public FamilyManager FamilyManager { get { return familyManager; } }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public Creation.Document Create { get; }
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public string PathName { get; private set; }
        public string Title { get; private set; }
        /// <summary>
        /// Never assigned, so this is always IMPERIAL, the enum's only member here; Revit reports
        /// METRIC or IMPERIAL depending on the project.
        /// </summary>
        public DisplayUnit DisplayUnitSystem { get; }
        // Stand-in: the worksets a host gives the document (FilteredWorksetCollector lists them).
        public List<Workset> Worksets { get; } = new List<Workset>();
        public ModelPath CentralModelPath { get; }

        public ModelPath GetWorksharingCentralModelPath() { return CentralModelPath; }

        public Element GetElement(ElementId id)
        {
            Element e;
            return id != null && byId.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        /// <summary>
        /// Only checks that a transaction is open and recomputes nothing, whereas Revit regenerates
        /// the model's geometry and dependent data.
        /// </summary>
        public void Regenerate() { CheckModifiable(); }

        public bool Close(bool saveModified)
        {
            if (activeTransaction != null)
                throw new InvalidOperationException("The document cannot be closed while a transaction is open.");
            if (saveModified && !string.IsNullOrEmpty(PathName))
                SaveAs(PathName, new SaveAsOptions { OverwriteExistingFile = true });
            closed = true;
            // Here the active document can be closed and the application is left with none;
            // Revit's API refuses to close the active document and throws instead.
            if (Application.ActiveDocument == this)
                Application.ActiveDocument = null;
            return true;
        }

        internal void CheckModifiable()
        {
            if (closed)
                throw new InvalidOperationException("The document is closed.");
            if (activeTransaction == null)
                throw new InvalidOperationException(NoTransactionMessage);
        }

        internal void Log(Action undo)
        {
            if (undoLog != null)
                undoLog.Add(undo);
        }

        // A change made through the API: needs a running transaction, and is undone by a rollback.
        internal void Changing(Action undo)
        {
            CheckModifiable();
            Log(undo);
        }

        internal int NewId() { return nextId++; }

        // seed: created by a stand-in constructor for a host or test, allowed without a transaction.
        internal void Add(Element e, bool seed)
        {
            if (!seed)
                CheckModifiable();
            e.id = new ElementId(NewId());
            elements.Add(e);
            byId[e.id.IntegerValue] = e;
            Log(() => { elements.Remove(e); byId.Remove(e.id.IntegerValue); });
            ParameterBindings.ApplyAll(e);
        }

        internal ElementId SharedParameterId(Definition definition)
        {
            ElementId id;
            if (!sharedParameterIds.TryGetValue(definition, out id))
            {
                id = new ElementId(NewId());
                sharedParameterIds[definition] = id;
            }
            return id;
        }

        internal IEnumerable<T> OfType<T>() where T : Element { return elements.OfType<T>(); }
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public class Category
    {
        internal Category(Document document, string name, ElementId id, Category parent)
        {
            Name = name;
            Id = id;
            Parent = parent;
            SubCategories = new CategoryNameMap();
        }
        public string Name { get; }
        public ElementId Id { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories { get; }
    }

    public class CategoryNameMap
    {
        internal readonly List<Category> items = new List<Category>();
        internal CategoryNameMap() { }
        public bool Contains(string key) { return get_Item(key) != null; }
        public Category get_Item(string key) { return items.FirstOrDefault(c => string.Equals(c.Name, key, StringComparison.OrdinalIgnoreCase)); }
    }

    public class Categories : IEnumerable<Category>
    {
        /// <summary>
        /// Only these 18 categories exist, and none starts with subcategories; a Revit project has
        /// many more built-in categories, many with subcategories of their own.
        /// </summary>
        internal static readonly (BuiltInCategory Bic, string Name)[] Known =
        {
            (BuiltInCategory.OST_Walls, "Walls"), (BuiltInCategory.OST_Floors, "Floors"),
            (BuiltInCategory.OST_Ceilings, "Ceilings"), (BuiltInCategory.OST_Roofs, "Roofs"),
            (BuiltInCategory.OST_GenericModel, "Generic Models"), (BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment"),
            (BuiltInCategory.OST_DuctTerminal, "Air Terminals"), (BuiltInCategory.OST_PipeAccessory, "Pipe Accessories"),
            (BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures"), (BuiltInCategory.OST_PipeFitting, "Pipe Fittings"),
            (BuiltInCategory.OST_ProjectInformation, "Project Information"), (BuiltInCategory.OST_Views, "Views"),
            (BuiltInCategory.OST_Materials, "Materials"), (BuiltInCategory.OST_Lines, "Lines"),
            (BuiltInCategory.OST_CLines, "Reference Planes"), (BuiltInCategory.OST_Dimensions, "Dimensions"),
            (BuiltInCategory.OST_Sketches, "Sketches"), (BuiltInCategory.OST_Levels, "Levels"),
        };
        readonly Document doc;
        readonly List<Category> items = new List<Category>();

        internal Categories(Document document)
        {
            doc = document;
            foreach (var known in Known)
                items.Add(new Category(document, known.Name, new ElementId((int)known.Bic), null));
        }

        public Category get_Item(BuiltInCategory categoryId) { return items.FirstOrDefault(c => c.Id.IntegerValue == (int)categoryId); }

        public Category get_Item(string name)
        {
            Category c = items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (c == null)
                throw new ArgumentException("There is no category named \"" + name + "\".", nameof(name));
            return c;
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory == null || parentCategory.Parent != null)
                throw new ArgumentException("The parent must be a top-level category.", nameof(parentCategory));
            if (string.IsNullOrEmpty(name) || parentCategory.SubCategories.Contains(name))
                throw new ArgumentException("The subcategory name is empty or already in use.", nameof(name));
            doc.CheckModifiable();
            var sub = new Category(doc, name, new ElementId(doc.NewId()), parentCategory);
            parentCategory.SubCategories.items.Add(sub);
            doc.Log(() => parentCategory.SubCategories.items.Remove(sub));
            return sub;
        }

        public IEnumerator<Category> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> items = new List<Category>();
        public bool Insert(Category item)
        {
            if (item == null || Contains(item))
                return false;
            items.Add(item);
            return true;
        }
        public bool Contains(Category item) { return item != null && items.Any(c => c.Id == item.Id); }
        public IEnumerator<Category> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ElementSet
    {
    }

    public class Element
    {
        internal Document doc;
        internal ElementId id;
        internal string name = "";
        internal Category category;
        internal List<Parameter> parameters = new List<Parameter>();

        internal Element(Document document) { doc = document; }

        public ElementId Id { get { return id; } }
        public Document Document { get { return doc; } }
        public virtual Category Category { get { return category; } }

        public virtual string Name
        {
            get { return name; }
            set
            {
                string old = name;
                doc.Changing(() => name = old);
                name = value ?? "";
            }
        }

        public ParameterSet Parameters { get { return new ParameterSet(parameters); } }

        public IList<Parameter> GetParameters(string name)
        {
            return parameters.Where(p => p.Definition.Name == name).ToList();
        }

        public Parameter LookupParameter(string name) { return parameters.FirstOrDefault(p => p.Definition.Name == name); }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameterId);
        }

        /// <summary>
        /// Always null in this stub, for every element type; Revit returns the element's geometry
        /// where it has any.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) { return null; }

        internal Parameter AddBuiltIn(BuiltInParameter bip, bool nameBound, bool readOnly, object value = null)
        {
            var p = new Parameter(this, BuiltInParameters.Definition(bip), new ElementId((int)bip)) { nameBound = nameBound, readOnly = readOnly, value = value };
            parameters.Add(p);
            return p;
        }

        internal Element CloneInto()
        {
            var copy = (Element)MemberwiseClone();
            copy.id = null;
            copy.parameters = parameters.Select(p => p.CopyFor(copy)).ToList();
            return copy;
        }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document) : base(document)
        {
            AddBuiltIn(BuiltInParameter.SYMBOL_NAME_PARAM, true, false);
            AddBuiltIn(BuiltInParameter.ALL_MODEL_TYPE_NAME, true, true);
            AddBuiltIn(BuiltInParameter.IFC_GUID, false, false, "");
        }

        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (value != name && NameTaken(value))
                    throw new ArgumentException("The name \"" + value + "\" is already in use.", nameof(value));
                base.Name = value;
            }
        }

        internal virtual bool SameScope(ElementType other) { return true; }

        internal bool NameTaken(string typeName)
        {
            return doc.elements.Any(e => e != this && e.GetType() == GetType() && e.name == typeName && SameScope((ElementType)e));
        }

        public virtual ElementType Duplicate(string name)
        {
            doc.CheckModifiable();
            if (string.IsNullOrEmpty(name) || NameTaken(name))
                throw new ArgumentException("The name \"" + name + "\" is already in use.", nameof(name));
            var copy = (ElementType)CloneInto();
            copy.name = name;
            copy.AfterCopy();
            doc.Add(copy, false);
            return copy;
        }

        internal virtual void AfterCopy() { }
    }

    public enum MaterialFunctionAssignment { Structure = 1 }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId ?? ElementId.InvalidElementId;
        }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
        internal CompoundStructureLayer Copy() { return new CompoundStructureLayer(Width, Function, MaterialId); }
    }

    public class CompoundStructure
    {
        List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
        CompoundStructure() { }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
        {
            var cs = new CompoundStructure();
            cs.SetLayers(layers);
            return cs;
        }

        public IList<CompoundStructureLayer> GetLayers() { return layers.Select(l => l.Copy()).ToList(); }
        public void SetLayers(IList<CompoundStructureLayer> layers) { this.layers = layers.Select(l => l.Copy()).ToList(); }
        internal CompoundStructure Copy() { return CreateSimpleCompoundStructure(layers); }
    }

    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure structure;

        internal HostObjAttributes(Document document, string name, BuiltInCategory bic, bool layered) : base(document)
        {
            this.name = name ?? "";
            category = document.Settings.Categories.get_Item(bic);
            if (layered)
                structure = CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>());
        }

        public CompoundStructure GetCompoundStructure() { return structure == null ? null : structure.Copy(); }

        public void SetCompoundStructure(CompoundStructure structure)
        {
            CompoundStructure old = this.structure;
            doc.Changing(() => this.structure = old);
            this.structure = structure == null ? null : structure.Copy();
        }

        internal override void AfterCopy() { structure = structure == null ? null : structure.Copy(); }
    }

    public enum WallKind { Basic = 0 }

    public class WallType : HostObjAttributes
    {
        // Stand-in constructor: a host or test seeds its project with types (no transaction needed).
        public WallType(Document document, string name, WallKind kind) : base(document, name, BuiltInCategory.OST_Walls, kind == WallKind.Basic)
        {
            Kind = kind;
            document.Add(this, true);
        }
        public WallKind Kind { get; }
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType(Document document, string name) : base(document, name, BuiltInCategory.OST_Floors, true) { document.Add(this, true); }
    }

    public class CeilingType : HostObjAttributes
    {
        public CeilingType(Document document, string name) : base(document, name, BuiltInCategory.OST_Ceilings, true) { document.Add(this, true); }
    }

    public class RoofType : HostObjAttributes
    {
        public RoofType(Document document, string name) : base(document, name, BuiltInCategory.OST_Roofs, true) { document.Add(this, true); }
    }

    public class Wall : Element
    {
        WallType type;

        public Wall(Document document, WallType wallType) : base(document)
        {
            type = wallType;
            category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
            AddBuiltIn(BuiltInParameter.IFC_GUID, false, false, "");
            document.Add(this, true);
        }

        public WallType WallType
        {
            get { return type; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                WallType old = type;
                doc.Changing(() => type = old);
                type = value;
            }
        }

        public override string Name { get { return type == null ? name : type.Name; } set { base.Name = value; } }
    }

    public class Floor : Element
    {
        FloorType type;

        internal Floor(Document document) : base(document) { }

        public FloorType FloorType
        {
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                FloorType old = type;
                doc.Changing(() => type = old);
                type = value;
            }
        }
    }

    public class Material : Element
    {
        Material(Document document, string name) : base(document)
        {
            this.name = name;
            category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Materials);
        }

        public static ElementId Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name) || document.OfType<Material>().Any(m => m.name == name))
                throw new ArgumentException("The material name is empty or already in use.", nameof(name));
            var material = new Material(document, name);
            document.Add(material, false);
            return material.Id;
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document)
        {
            name = "Project Information";
            category = document.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
            document.Add(this, true);
        }
    }

    public class View : Element
    {
        // Stand-in constructor for a host or test (no transaction needed).
        public View(Document document, string name, bool isTemplate = false) : base(document)
        {
            this.name = name ?? "";
            IsTemplate = isTemplate;
            category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Views);
            AddBuiltIn(BuiltInParameter.VIEW_NAME, true, false);
            document.Add(this, true);
        }
        public bool IsTemplate { get; }
    }

    public enum WorksetKind { UserWorkset = 1 }

    public class WorksetId
    {
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override string ToString() { return IntegerValue.ToString(); }
    }

    public class Workset
    {
        // Stand-in constructor: a host adds worksets with document.Worksets.Add(new Workset(...)).
        public Workset(int id, string name, WorksetKind kind, string owner)
        {
            Id = new WorksetId(id);
            Name = name;
            Kind = kind;
            Owner = owner ?? "";
        }
        public WorksetId Id { get; }
        public string Name { get; }
        public WorksetKind Kind { get; }
        public string Owner { get; }
    }

    public class FilteredWorksetCollector
    {
        readonly Document doc;
        public FilteredWorksetCollector(Document document) { doc = document; }
        public IEnumerator<Workset> GetEnumerator() { return doc.Worksets.ToList().GetEnumerator(); }
    }

    public class ModelPath
    {
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) { return path.Path; }
    }

    // Collectors and filters.

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element e) { return type.IsInstanceOfType(e); }
    }

    class CategoryFilter : ElementFilter
    {
        readonly int id;
        public CategoryFilter(BuiltInCategory bic) { id = (int)bic; }
        internal override bool Passes(Element e) { return e.Category != null && e.Category.Id.IntegerValue == id; }
    }

    public class ElementParameterFilter : ElementFilter
    {
        readonly FilterRule rule;
        public ElementParameterFilter(FilterRule rule) { this.rule = rule; }
        internal override bool Passes(Element e) { return rule.Passes(e); }
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element e);
    }

    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        public ElementId Parameter { get; }
        internal Parameter Find(Element e) { return e.parameters.FirstOrDefault(p => p.Id == Parameter); }
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleValue, bool caseSensitive);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleValue, bool caseSensitive)
        {
            return string.Equals(value, ruleValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public class FilterStringRule : FilterRule
    {
        readonly ParameterValueProvider provider;
        readonly FilterStringRuleEvaluator evaluator;
        readonly string ruleString;
        readonly bool caseSensitive;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            this.ruleString = ruleString;
            this.caseSensitive = caseSensitive;
        }

        internal override bool Passes(Element e)
        {
            Parameter p = provider.Find(e);
            return p != null && p.StorageType == StorageType.String && evaluator.Evaluate(p.AsString() ?? "", ruleString ?? "", caseSensitive);
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { doc = document; }

        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { return WherePasses(new CategoryFilter(category)); }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter);
            return this;
        }

        /// <summary>
        /// With no filters added, this yields every element of the document; Revit throws when a
        /// collector with no filter applied is iterated.
        /// </summary>
        List<Element> Matches() { return doc.elements.Where(e => filters.All(f => f.Passes(e))).ToList(); }

        public Element FirstElement() { return Matches().FirstOrDefault(); }
        public IEnumerator<Element> GetEnumerator() { return Matches().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // Transactions and failures.

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
    public enum FailureSeverity { Warning, Error }
    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;
        internal FailureHandlingOptions() { }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            this.preprocessor = preprocessor;
            return this;
        }
    }

    public class FailureMessage
    {
        // Stand-in constructor: Revit takes a FailureDefinitionId; here the text and severity are given.
        public FailureMessage(string description, FailureSeverity severity)
        {
            Description = description ?? "";
            Severity = severity;
        }
        internal string Description { get; }
        internal FailureSeverity Severity { get; }
    }

    public class FailureMessageAccessor
    {
        internal readonly FailureMessage message;
        internal FailureMessageAccessor(FailureMessage message) { this.message = message; }
        public FailureSeverity GetSeverity() { return message.Severity; }
        public string GetDescriptionText() { return message.Description; }
    }

    public class FailuresAccessor
    {
        readonly List<FailureMessageAccessor> messages;

        // Stand-in constructor: Revit makes these itself; a test builds one from its messages.
        public FailuresAccessor(IEnumerable<FailureMessage> messages)
        {
            this.messages = messages.Select(m => new FailureMessageAccessor(m)).ToList();
        }

        public IList<FailureMessageAccessor> GetFailureMessages() { return messages.ToList(); }

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure == null || failure.GetSeverity() != FailureSeverity.Warning)
                throw new ArgumentException("The failure is not a warning.", nameof(failure));
            messages.Remove(failure);
        }
    }

    public class Transaction : IDisposable
    {
        readonly Document doc;
        readonly string name;
        TransactionStatus status = TransactionStatus.Uninitialized;
        FailureHandlingOptions options = new FailureHandlingOptions();

        public Transaction(Document document, string name)
        {
            doc = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() { return options; }
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { this.options = options ?? new FailureHandlingOptions(); }

        public TransactionStatus Start()
        {
            if (doc.activeTransaction != null)
                throw new InvalidOperationException("The document already has a running transaction (" + doc.activeTransaction.name + ").");
            if (status == TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has already been started.");
            if (doc.closed)
                throw new InvalidOperationException("The document is closed.");
            doc.activeTransaction = this;
            doc.undoLog = new List<Action>();
            doc.failures.Clear();
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit()
        {
            CheckStarted();
            List<FailureMessage> remaining = doc.failures.ToList();
            if (remaining.Count > 0 && options.preprocessor != null)
            {
                var accessor = new FailuresAccessor(remaining);
                FailureProcessingResult result = options.preprocessor.PreprocessFailures(accessor);
                if (result == FailureProcessingResult.ProceedWithRollBack)
                    return Undo();
                remaining = accessor.GetFailureMessages().Select(m => m.message).ToList();
            }
            // Remaining failures only go to the console here, whereas Revit reports them through
            // its own failure handling in the user interface.
            foreach (FailureMessage m in remaining)
                Console.WriteLine(m.Severity + ": " + m.Description);
            if (remaining.Any(m => m.Severity >= FailureSeverity.Error))
                return Undo();
            End();
            status = TransactionStatus.Committed;
            return status;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            return Undo();
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                Undo();
        }

        void CheckStarted()
        {
            if (status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
        }

        TransactionStatus Undo()
        {
            List<Action> log = doc.undoLog;
            End();
            for (int i = log.Count - 1; i >= 0; i--)
                log[i]();
            status = TransactionStatus.RolledBack;
            return status;
        }

        void End()
        {
            doc.activeTransaction = null;
            doc.undoLog = null;
            doc.failures.Clear();
        }
    }
}
