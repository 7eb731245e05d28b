/*
 * Fills the shared ExportBundle from a Revit document through static state. Callers set Document
 * and Export, and optionally Label, before any Collect method runs. Each Collect method builds a
 * fresh list and replaces the matching bundle property, so repeated calls overwrite rather than
 * append. Label is copied into each record it builds.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

static partial class RevitDataExporter {
    /// <summary>
    /// Starts null, so every Collect method throws until a bundle is assigned.
    /// </summary>
    public static DataModels.ExportBundle Export;
    public static string Title;
    /// <summary>
    /// Read by every Collect method to resolve ids and enumerate worksets and categories.
    /// </summary>
    public static Document Document;
    /// <summary>
    /// Defaults to empty, so records carry a blank Source unless a label is set first.
    /// </summary>
    public static string Label = "";
    public static void CollectWorksets() {
        List<DataModels.WorksetInfo> lisSalida = new List<DataModels.WorksetInfo>();
        foreach (Workset workset in new FilteredWorksetCollector(RevitDataExporter.Document)) {
            lisSalida.Add(new DataModels.WorksetInfo {
                Name = workset.Name,
                Source = RevitDataExporter.Label,
                Id = workset.Id.ToString(),
                Kind = workset.Kind.ToString(),
                Owner = workset.Owner
            });
        }
        RevitDataExporter.Export.Worksets = lisSalida;
    }
    public static void CollectProjectInfo() {
        RevitDataExporter.Export.ProjectInfo = new DataModels.ProjectInfo {
            PathName = RevitDataExporter.Document.PathName,
            CentralPath = RevitDataExporter.Document.GetWorksharingCentralModelPath() == null ? "" : ModelPathUtils.ConvertModelPathToUserVisiblePath(RevitDataExporter.Document.GetWorksharingCentralModelPath()),
            Label = RevitDataExporter.Label,
            Units = RevitDataExporter.Document.DisplayUnitSystem.ToString()
        };
    }
    public static void CollectCategories() {
        List<DataModels.CategoryInfo> lisSalida = new List<DataModels.CategoryInfo>();
        foreach (Category categoria in RevitDataExporter.Document.Settings.Categories) {
            lisSalida.Add(new DataModels.CategoryInfo {
                Name = categoria.Name,
                Source = RevitDataExporter.Label,
                Id = categoria.Id.IntegerValue.ToString(),
                ParentId = categoria.Parent != null ? categoria.Parent.Id.IntegerValue.ToString() : ""
            });
        }
        RevitDataExporter.Export.Categories = lisSalida;
    }
    /// <summary>
    /// Ids that do not resolve or are not a Family are skipped silently; elementIds must not be
    /// null, since it is not checked here.
    /// </summary>
    public static void CollectFamilies(List<ElementId> elementIds) {
        List<DataModels.FamilyInfo> lisSalida = new List<DataModels.FamilyInfo>();
        foreach (ElementId elementId in elementIds) {
            Element element = RevitDataExporter.Document.GetElement(elementId);
            if (element == null) {
                continue;
            }
            if (!(element is Family)) {
                continue;
            }
            lisSalida.Add(RevitDataExporter.CreateElementInfo(element, RevitDataExporter.Label));
        }
        RevitDataExporter.Export.Families = lisSalida;
    }
    /// <summary>
    /// Same filtering as CollectFamilies but keeping only FamilySymbol elements; elementIds must be
    /// non-null.
    /// </summary>
    public static void CollectFamilySymbols(List<ElementId> elementIds) {
        List<DataModels.FamilyInfo> lisSalida = new List<DataModels.FamilyInfo>();
        foreach (ElementId elementId in elementIds) {
            Element element = RevitDataExporter.Document.GetElement(elementId);
            if (element == null) {
                continue;
            }
            if (!(element is FamilySymbol)) {
                continue;
            }
            lisSalida.Add(RevitDataExporter.CreateElementInfo(element, RevitDataExporter.Label));
        }
        RevitDataExporter.Export.FamilySymbols = lisSalida;
    }
    public static void CollectViews(List<ElementId> elementIds) {
        // A null list returns early and leaves Export.Views at its previous value.
        if (elementIds == null) {
            return;
        }
        List<DataModels.FamilyInfo> lisSalida = new List<DataModels.FamilyInfo>();
        foreach (ElementId elementId in elementIds) {
            Element element = RevitDataExporter.Document.GetElement(elementId);
            if (element == null) {
                continue;
            }
            // Only view templates are dropped; elements of any other type are kept and exported.
            if (element is View && ((View)element).IsTemplate) {
                continue;
            }
            lisSalida.Add(RevitDataExporter.CreateElementInfo(element, RevitDataExporter.Label));
        }
        RevitDataExporter.Export.Views = lisSalida;
    }
    /// <summary>
    /// Converts a parameter to text by storage type: doubles use AsDouble in Revit internal units
    /// formatted with the current culture, element ids become their integer value, and strings come
    /// from AsString, which can be null.
    /// </summary>
    public static string GetParameterValue(Parameter parameter) {
        switch (parameter.StorageType) {
            case StorageType.Double:
                return parameter.AsDouble().ToString();
            case StorageType.ElementId:
                return parameter.AsElementId().IntegerValue.ToString();
            case StorageType.Integer:
                return parameter.AsInteger().ToString();
            case StorageType.String:
                return parameter.AsString();
            case StorageType.None:
                return "";
        }
        // Any storage type value not matched above also yields an empty string.
        return "";
    }
}
