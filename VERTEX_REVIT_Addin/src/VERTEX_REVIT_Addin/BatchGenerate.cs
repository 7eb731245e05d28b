using System;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace VERTEX_REVIT_Addin
{
    /// <summary>
    /// Opens the batch generate dialog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class BatchGenerate : IExternalCommand
    {
        /// <summary>
        /// A failure opening the form is reported to Revit through message and Result.Failed, so
        /// the exception does not propagate.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                App.Instance.ShowBatchGenerateForm();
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
