using Autodesk.Revit.DB;

namespace VERTEX_REVIT_Addin
{
    /// <summary>
    /// A parameter's value kept by name, so that it can be written back after the element's type
    /// is swapped.
    /// </summary>
    internal class ParameterSnapshot
    {
        private readonly string _name;
        private readonly StorageType _storageType;
        private readonly object _value;

        private ParameterSnapshot(string name, StorageType storageType, object value)
        {
            _name = name;
            _storageType = storageType;
            _value = value;
        }

        /// <summary>
        /// Null for a read-only parameter or one with no storage, as there is nothing to write back.
        /// </summary>
        internal static ParameterSnapshot TryCreate(Parameter parameter)
        {
            if (parameter.IsReadOnly)
                return null;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    return new ParameterSnapshot(parameter.Definition.Name, StorageType.Double, parameter.AsDouble());
                case StorageType.Integer:
                    return new ParameterSnapshot(parameter.Definition.Name, StorageType.Integer, parameter.AsInteger());
                case StorageType.String:
                    return new ParameterSnapshot(parameter.Definition.Name, StorageType.String, parameter.AsString());
                case StorageType.ElementId:
                    return new ParameterSnapshot(parameter.Definition.Name, StorageType.ElementId, parameter.AsElementId());
            }
            return null;
        }

        /// <summary>
        /// Writes the value to the element's parameter of the same name and storage, when it has
        /// a writable one.
        /// </summary>
        internal void ApplyToElement(Element element)
        {
            Parameter parameter = DALSALIO.draviRix.GetParameter(element, _name);
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != _storageType)
                return;
            switch (_storageType)
            {
                case StorageType.Double:
                    parameter.Set((double)_value);
                    break;
                case StorageType.Integer:
                    parameter.Set((int)_value);
                    break;
                case StorageType.String:
                    parameter.Set((string)_value);
                    break;
                case StorageType.ElementId:
                    parameter.Set((ElementId)_value);
                    break;
            }
        }
    }
}
