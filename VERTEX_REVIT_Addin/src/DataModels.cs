/*
 * Plain data holders for one export: ExportBundle gathers a project record plus workset, category,
 * family, family-symbol and view lists, which the RevitDataExporter Collect methods replace
 * wholesale. Members are properties over private fields with no validation, so ids, values and
 * enum names travel as text.
 */
using System;
using System.Collections.Generic;

internal static class DataModels {
    /// <summary>
    /// All members start non-null (empty lists, blank ProjectInfo), so a bundle whose collectors
    /// never ran reads as empty, though every setter still accepts null.
    /// </summary>
    public class ExportBundle {
        private DataModels.ProjectInfo projectInfo = new DataModels.ProjectInfo();
        public DataModels.ProjectInfo ProjectInfo { get => projectInfo; set => projectInfo = value; }
        private List<DataModels.WorksetInfo> worksets = new List<DataModels.WorksetInfo>();
        public List<DataModels.WorksetInfo> Worksets { get => worksets; set => worksets = value; }
        private List<DataModels.CategoryInfo> categories = new List<DataModels.CategoryInfo>();
        public List<DataModels.CategoryInfo> Categories { get => categories; set => categories = value; }
        private List<DataModels.FamilyInfo> families = new List<DataModels.FamilyInfo>();
        public List<DataModels.FamilyInfo> Families { get => families; set => families = value; }
        private List<DataModels.FamilyInfo> familySymbols = new List<DataModels.FamilyInfo>();
        /// <summary>
        /// FamilySymbols and Views reuse FamilyInfo, so the three element lists share one record
        /// shape and one set of mostly unused fields.
        /// </summary>
        public List<DataModels.FamilyInfo> FamilySymbols { get => familySymbols; set => familySymbols = value; }
        private List<DataModels.FamilyInfo> views = new List<DataModels.FamilyInfo>();
        public List<DataModels.FamilyInfo> Views { get => views; set => views = value; }
    }
    public class ModelInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string path;
        public string Path { get => path; set => path = value; }
        private string id;
        public string Id { get => id; set => id = value; }
    }
    /// <summary>
    /// Carried in FamilyInfo.Types; the three strings have no constraints or required format.
    /// </summary>
    public class TypeInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string code;
        public string Code { get => code; set => code = value; }
        private string label;
        public string Label { get => label; set => label = value; }
    }
    /// <summary>
    /// Id and ParentId hold an element id's integer value as text; ParentId is empty for top-level
    /// categories, so parent links are found by string matching.
    /// </summary>
    public class CategoryInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string source;
        public string Source { get => source; set => source = value; }
        private string id;
        public string Id { get => id; set => id = value; }
        private string parentId;
        public string ParentId { get => parentId; set => parentId = value; }
    }
    /// <summary>
    /// Kind holds the workset kind enum's name, Owner the workset's owner text, and Source the
    /// exporter's Label.
    /// </summary>
    public class WorksetInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string source;
        public string Source { get => source; set => source = value; }
        private string id;
        public string Id { get => id; set => id = value; }
        private string kind;
        public string Kind { get => kind; set => kind = value; }
        private string owner;
        public string Owner { get => owner; set => owner = value; }
    }
    /// <summary>
    /// Value is text whatever the parameter's storage type, so StorageType is needed to read it
    /// back, e.g. a Double stored as its ToString form.
    /// </summary>
    public class ParameterInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string value;
        /// <summary>
        /// The field is named value, so the setter must write this.value; a bare value = value
        /// would assign the setter's parameter to itself and leave the field unchanged.
        /// </summary>
        public string Value { get => this.value; set => this.value = value; }
        private string unit;
        public string Unit { get => unit; set => unit = value; }
        private string storageType;
        public string StorageType { get => storageType; set => storageType = value; }
        private string group;
        public string Group { get => group; set => group = value; }
        private string description;
        public string Description { get => description; set => description = value; }
        private string id;
        public string Id { get => id; set => id = value; }
    }
    /// <summary>
    /// Unlike ExportBundle, Parameters, Types and ElementGroups start null, so readers must check
    /// them before iterating.
    /// </summary>
    public class FamilyInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string category;
        public string Category { get => category; set => category = value; }
        private string id;
        public string Id { get => id; set => id = value; }
        private string path;
        public string Path { get => path; set => path = value; }
        private string description;
        public string Description { get => description; set => description = value; }
        private string owner;
        public string Owner { get => owner; set => owner = value; }
        private string version;
        public string Version { get => version; set => version = value; }
        private string company;
        public string Company { get => company; set => company = value; }
        private string label;
        public string Label { get => label; set => label = value; }
        private string source;
        public string Source { get => source; set => source = value; }
        private string status;
        public string Status { get => status; set => status = value; }
        private string group;
        public string Group { get => group; set => group = value; }
        private string comment;
        public string Comment { get => comment; set => comment = value; }
        private string tag;
        public string Tag { get => tag; set => tag = value; }
        private List<DataModels.ParameterInfo> parameters;
        public List<DataModels.ParameterInfo> Parameters { get => parameters; set => parameters = value; }
        private List<DataModels.TypeInfo> types;
        public List<DataModels.TypeInfo> Types { get => types; set => types = value; }
        private List<List<DataModels.ComponentInfo>> elementGroups;
        /// <summary>
        /// Each inner list is one group of components; both the outer list and any inner list may
        /// be null or empty.
        /// </summary>
        public List<List<DataModels.ComponentInfo>> ElementGroups { get => elementGroups; set => elementGroups = value; }
    }
    public class ComponentInfo {
        private string name;
        public string Name { get => name; set => name = value; }
        private string path;
        public string Path { get => path; set => path = value; }
        private string id;
        public string Id { get => id; set => id = value; }
    }
    /// <summary>
    /// CentralPath is empty for non-workshared documents, and Units holds the display unit system
    /// enum's name.
    /// </summary>
    public class ProjectInfo {
        private string pathName;
        public string PathName { get => pathName; set => pathName = value; }
        private string centralPath;
        public string CentralPath { get => centralPath; set => centralPath = value; }
        private string label;
        public string Label { get => label; set => label = value; }
        private string units;
        public string Units { get => units; set => units = value; }
    }
}
