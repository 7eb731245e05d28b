/*
 * Runs in Revit's API context when the form raises its external event, turning the batch's JSON
 * files into Revit content. Execute takes the folder path the form stored in the shared RequestBG.
 * It reads each file into a DatabaseIfc and loads its type products into the document, deleting
 * each file after use. Progress is shown on the form's own controls. The form is always closed at
 * the end, and a wall-type report is run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ggUtilities;
using System;
using ZenviNia.Ifc;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace VERTEX_REVIT_Addin
{
    public class RequestHandlerBG : IExternalEventHandler
    {
        #region Fields
        /// <summary>
        /// Shared with the form. The form's polling loop reads and sets its cancel flag, and the
        /// form's Make stores the folder path here.
        /// </summary>
        private RequestBG _request = new RequestBG();
        private Form _form;
        #endregion
        
        public RequestHandlerBG(Form form)
        {
            this._form = form;
        }

        #region Externally Accessible API
        
        // Public Properties
        public RequestBG Request
        {
            get { return _request; }
        }

        /// <summary>
        /// Each read empties the stored value, so a second read before another Make returns "".
        /// </summary>
        public String Json
        {
            get { return _request.Take(); }
        }
        #endregion
        
        #region IExternalEventHandler Members

        public String GetName() { return "Event"; }

        public void Execute(UIApplication uiapp)
        {
            try
            {
                // Read once, because reading Json again would return an empty string.
                string folderTemp = Json;
                if (!string.IsNullOrEmpty(folderTemp))
                {
                    // Load Form Components
                    ProgressBar progressBar = (ProgressBar)_form.Controls.Find("progressBar", true).FirstOrDefault();
                    Label lblMessage = (Label)_form.Controls.Find("lblMessage", true).FirstOrDefault();
                    
                    // Get List of Files
                    string[] files = Directory.GetFiles(folderTemp);
                    // Counts down from the number of files. With 3 files the bar shows 2, 1, then
                    // 0, and the label shows "GENERATING 2 ELEMENTS", and so on.
                    int files_left = files.Count();

                    // Loop Through Files
                    foreach (string json_file in files)
                    {
                        // Map Json Request to Database Object
                        DatabaseIfc database = new DatabaseIfc();

                        using (StreamReader streamReader = new StreamReader(json_file))
                        {
                            // Initialize Json Delivery
                            string json = streamReader.ReadToEnd();
                            // A file that fails to parse or load throws out of the loop. The
                            // remaining files stay in the temp folder until the next form's
                            // constructor clears it.
                            database.ReadJSON(Newtonsoft.Json.Linq.JObject.Parse(json));
                            
                            // Process Updates
                            string errorMessage = "";
                            UpdateSymbolFromFile.LoadTypeProductsIntoDocument(database, uiapp, ref errorMessage, true, Path.GetTempPath());
                        }
                        // Remove File From Temp
                        File.Delete(json_file);

                        // Update The Progress Bar
                        files_left -= 1;
                        progressBar.Value = files_left;
                        lblMessage.Text = string.Format("GENERATING {0} ELEMENTS", files_left);
                        // Repaints the form right away so the new count shows while the loop is
                        // still running.
                        _form.Update();
                    }
                }
            }
            finally
            {
                // Runs even when a file fails, so the form always closes and sets the cancel flag
                // through OnFormClosed. The report runs after any error too.
                _form.Close();
                string exportMessage = "";
                UpdateSymbolFromDB.ReportMatchingWallTypes(uiapp, ref exportMessage);
            }
        }
        #endregion
    }
}
