/*
 * Drives a batch "generate" session between a web page, a web API and Revit. The constructor opens
 * the batch page in an embedded browser under a fresh batch id, clears a temp folder and starts
 * StartBatchAsync. That method polls the API once a second, first for how many JSON items the
 * batch has, then for each item, which it writes to the temp folder. When the count is reached,
 * Make hands the folder path to the handler's shared RequestBG and raises the external event, so
 * Revit runs RequestHandlerBG.Execute. Closing the form sets the shared cancel flag that stops the
 * polling loop.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

using ggUtilities;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

namespace VERTEX_REVIT_Addin
{
    class BatchGenerateForm : Form
    {
        // ExternalEvent Handler
        private RequestHandlerBG handlerBG;
        /// <summary>
        /// Raising this event makes Revit call handlerBG.Execute, where the Revit API may be used.
        /// </summary>
        private ExternalEvent eventBG;
        // Addin config data
        private velvaRixConfig config;
        /// <summary>
        /// Sent to both the web page and the API, so the same id ties the page session to the data
        /// polled for.
        /// </summary>
        private Guid batch_id;
        /// <summary>
        /// Holds the batch's JSON files between StartBatchAsync writing them and the handler's
        /// Execute reading and deleting them.
        /// </summary>
        private string folderTemp;

        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser;
        private Label lblMessage;
        private ProgressBar progressBar;


        public BatchGenerateForm(velvaRixConfig config, string initiator = "")
        {
            InitializeComponents();

            // The handler receives this form so Execute can update its progress bar and label and
            // close it when done.
            handlerBG = new RequestHandlerBG(this);
            eventBG = ExternalEvent.Create(handlerBG);
            batch_id = Guid.NewGuid();

            this.config = config;

            string url = string.Empty;
            try
            {
                // UriBuilder starts as http on localhost with the scheme's default port. Only the
                // host of appURL is copied, so any scheme or port in appURL itself is ignored.
                UriBuilder uri = new UriBuilder();

                var query = HttpUtility.ParseQueryString(uri.Query);
                int appPortNum = 0;
                // appPort "80" gives port 80. A non-numeric value leaves the default port in
                // place.
                if (int.TryParse(this.config.appPort, out appPortNum))
                {
                    uri.Port = appPortNum;
                }
                uri.Host = new Uri(this.config.appURL).Host;
                uri.Path = this.config.appPathBatchGenerate;
                query["id"] = batch_id.ToString();
                query["initiator"] = initiator;
                query["addinversion"] = this.config.addinAssemblyVersion;
                query["addindate"] = this.config.addinAssemblyDate;
                query["revitversion"] = config.RevitAssemblyVersion;

                uri.Query = query.ToString();
                url = uri.Uri.ToString();

                webBrowser.Navigate(url);
                // Create Temp Directory

                folderTemp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VERTEX");
                if (!System.IO.Directory.Exists(folderTemp))
                {
                    System.IO.Directory.CreateDirectory(folderTemp);
                }
                // Remove any existing Temp items
                Array.ForEach(Directory.GetFiles(folderTemp), File.Delete);

                // Make async request to web api to check for batch generate data
                StartBatchAsync(this.config, batch_id);

            }
            catch (Exception ex) // Report Any Errors Encountered
            {
                // The URL is the caption; it stays empty if the failure happened before the URL
                // was built.
                System.Windows.Forms.MessageBox.Show(string.Format("COULD NOT GENERATE COMPONENTS\r\nCONTACT YOUR REVIT ADMIN\r\n{0}", ex.Message), url);
            }
        }


        // Make request with send response pattern
        public async void StartBatchAsync(velvaRixConfig config, Guid batch_id)
        {
            // The API URL is built the same way as the web page URL, from apiPort, the host of
            // apiURL and the return path, with the batch id as the only query value.
            UriBuilder uri = new UriBuilder();
            int apiPortNum = 0;
            if (int.TryParse(config.apiPort, out apiPortNum))
            {
                uri.Port = apiPortNum;
            }
            uri.Host = new Uri(config.apiURL).Host;
            uri.Path = config.apiPathBatchGenerateReturn;
            uri.Query = "id=" + batch_id;
            string urlData = uri.Uri.ToString();

            uri.Query = "id=" + batch_id;
            string urlTotalCount = uri.Uri.ToString();

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    int total_count = 0; // The Total Number of Json files to respond with from batch
                    int resp_count = 0; // Count received by revitaddin api    

                    // The flag is checked once per pass, and OnFormClosed sets it, so closing the
                    // form stops polling within about one second.
                    while (!handlerBG.Request.isCancelled())
                    {
                        // A count of 0, whether not yet fetched or returned as 0, keeps the loop
                        // in this branch, retrying every second.
                        if (total_count == 0)
                        {
                            // Get Total Count Int from test database to poll against
                            using (HttpResponseMessage response = await client.GetAsync(urlTotalCount))
                            {
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    using (HttpContent content = response.Content)
                                    {
                                        var resp = await content.ReadAsStringAsync();
                                        if (!String.IsNullOrEmpty(resp))
                                        {
                                            // A non-numeric reply throws here and ends the loop
                                            // through the outer catch, which reports it and
                                            // cancels.
                                            total_count = Convert.ToInt32(resp);

                                            // Initialize the Progress Bar
                                            progressBar.Maximum = total_count;
                                            progressBar.Minimum = 0;
                                            // For example, a count of 3 sets the bar's range to 0
                                            // to 3, and each saved item moves it up by one.
                                            progressBar.Value = 0;
                                            progressBar.Visible = true;
                                        }
                                    }
                                }
                            }

                            // IF No Data Returned Then Form Details are not ready yet
                            await Task.Delay(1000);
                        }
                        else if (resp_count < total_count)
                        {
                            // Save Received Json Data to Temp
                            using (HttpResponseMessage response = await client.GetAsync(urlData))
                            {
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    using (HttpContent content = response.Content)
                                    {
                                        // Get Next Available Json data from WebApi
                                        var resp = await content.ReadAsStringAsync();
                                        if (!String.IsNullOrEmpty(resp))
                                        {
                                            try
                                            {
                                                // The file name has second resolution, e.g.
                                                // VertexGeneratedData_20240101_120000.json.
                                                using (StreamWriter outputFile = new StreamWriter(System.IO.Path.Combine(folderTemp, @"VertexGeneratedData_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + ".json")))
                                                {
                                                    var serializerSettings = new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented };
                                                    // Parsing and re-serializing checks that the reply
                                                    // is a JSON object and stores it indented. A reply
                                                    // that fails to parse is swallowed below and is not
                                                    // counted.
                                                    outputFile.Write(JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(resp), serializerSettings));
                                                }

                                                // Report Back To Host that Item Received
                                                resp_count = resp_count + 1;
                                                lblMessage.Text = string.Format("RECEIVING DATA {0} OF {1}", resp_count, total_count);
                                                progressBar.Value = resp_count;

                                            }
                                            catch (Exception) { /* Nothing To Do Here */ }
                                        }
                                    }
                                }

                            }
                            // Waits between item requests as well as after failed or empty
                            // replies.
                            await Task.Delay(1000);
                        }
                        else
                        {
                            // Then Generate the Elements In Host App
                            lblMessage.Text = "FETCHING COMPONENTS . . .";

                            // Make Request To External Event Handler
                            Make(folderTemp);

                            // Stop While Loop
                            break;
                        }
                    } // End While
                } // Close Using HTTPClient
            }
            catch (Exception ex) // Catch Any Errors Encountered
            {
                // Any failure in the request, count parsing or UI update ends the batch. The user
                // sees the message and the cancel flag is set.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + urlData);
                // handlerBG can already be null if the loop finished earlier.
                if (this.handlerBG != null)
                {
                    handlerBG.Request.SignalCancelled();
                }
            }
            // Clearing the field stops OnFormClosed from touching the handler. Execute is
            // unaffected, because eventBG still holds its own reference to the handler.
            this.handlerBG = null;
        } // end Async

        // Call External Executor Events
        private void Make(string folder)
        {
            // The folder path goes through the same shared RequestBG that carries the cancel flag;
            // Execute takes it out once.
            RequestBG request = handlerBG.Request;
            // Revit Specific Tasks
            request.Make(folder);
            // Raise only queues the request; Revit calls Execute later when it is idle, so this
            // method returns at once.
            eventBG.Raise();
            // Lock the dialogue while the host app works
            this.DisableControls();
        }

        private void DisableControls()
        {
            SetControlsEnabled(false);
        }

        private void SetControlsEnabled(bool enabled)
        {
            // Only the form's direct children are changed: the browser, the label and the progress
            // bar.
            foreach (Control control in this.Controls)
            {
                control.Enabled = enabled;
            }
        }

        public void EnableControls()
        {
            SetControlsEnabled(true);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (this.handlerBG != null)
            {
                // Stops a polling loop that is still running. The field is null once the loop has
                // already ended.
                handlerBG.Request.SignalCancelled();
            }
            // The form owns the ExternalEvent and releases it on close. Execute's own call to
            // Close also ends up here.
            eventBG.Dispose();
            eventBG = null;

            base.OnFormClosed(e);
        }


        // VISUAL COMPONENT CODE
        #region Visual Components

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // InitializeComponent
        private void InitializeComponents()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.lblMessage = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.initform();
        }

        // 
        // Form layout
        // 
        private void initform()
        {
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            // The browser fills the window above a 21-pixel strip that holds the progress bar and
            // the label.
            this.webBrowser.Size = new System.Drawing.Size(662, 528);
            this.webBrowser.TabIndex = 3;
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.SystemColors.Control;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.Blue;
            this.lblMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMessage.Location = new System.Drawing.Point(230, 533);
            // RequestHandlerBG finds this control by the name "lblMessage", so renaming it breaks
            // the handler's lookup.
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(432, 21);
            this.lblMessage.TabIndex = 4;
            // progress Bar
            this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.progressBar.Location = new System.Drawing.Point(0, 529);
            // The handler also finds this control by name, through Controls.Find("progressBar").
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(231, 20);
            this.progressBar.TabIndex = 5;
            // 
            // BatchGenerateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            // 529 for the browser, 1 pixel gap, 20 for the progress bar, giving a height of 550.
            this.ClientSize = new System.Drawing.Size(662, 529+1+20);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.webBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "BatchGenerateForm";
            this.Text = "VERTEX BATCH GENERATE";

            this.progressBar.Value = 25;
            // The bar stays hidden until StartBatchAsync receives the item count and shows it.
            this.progressBar.Hide();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
