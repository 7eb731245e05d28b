/*
 * Revit command that opens the application's search form, plus a helper that shows a dialog for
 * the first wall type of a looked-up kind whose name is not already in message.
 */
using System;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;

namespace VERTEX_REVIT_Addin
{
    [Transaction(TransactionMode.Manual)]
    public class UpdateSymbolFromDB : IExternalCommand
    {
        internal static Result ReportMatchingWallTypes(UIApplication uiApp, ref string message)
        {
            foreach (Element element in new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(typeof(WallType)))
            {
                WallType wallType = element as WallType;
                WallKind kind = wallType.Kind;
                // Compares the enum name as text, so the looked-up string must match a WallKind
                // member name exactly.
                if (kind.ToString() != StringLookup.LookupString(6666))
                    continue;
                // Substring check: a name contained anywhere in the message text is skipped.
                if (message.Contains(wallType.Name))
                    continue;
                TaskDialog.Show(StringLookup.LookupString(6668), StringLookup.LookupString(6684) + wallType.Name);
                return Result.Succeeded;
            }
            // Reached when no type qualifies, including an empty document.
            return Result.Failed;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                App.Instance.ShowSearchForm();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
