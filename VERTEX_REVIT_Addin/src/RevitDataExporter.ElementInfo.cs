using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

static partial class RevitDataExporter {
    /// <summary>
    /// One record for a family, family type or view: its name, category name, integer id and every
    /// parameter with its value as GetParameterValue writes it.
    /// </summary>
    public static DataModels.FamilyInfo CreateElementInfo(Element element, string source) {
        return new DataModels.FamilyInfo {
            Name = element.Name,
            Category = element.Category != null ? element.Category.Name : "",
            Id = element.Id.IntegerValue.ToString(),
            Source = source,
            Parameters = element.Parameters.Cast<Parameter>().Select(parameter => new DataModels.ParameterInfo {
                Name = parameter.Definition.Name,
                Value = RevitDataExporter.GetParameterValue(parameter),
                StorageType = parameter.StorageType.ToString(),
                Id = parameter.Id.IntegerValue.ToString()
            }).ToList()
        };
    }
}
