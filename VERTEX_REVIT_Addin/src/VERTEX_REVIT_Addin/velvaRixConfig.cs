namespace VERTEX_REVIT_Addin
{
    /// <summary>
    /// Data about the addin.  Host app and web api paths, etc.
    /// </summary>
    public class velvaRixConfig
    {
        /// <summary>
        /// Filled in by the caller; null until set, and then sent as empty query values.
        /// </summary>
        private string _addinAssemblyVersion;
        private string _addinAssemblyDate;
        private string _revitAssemblyVersion;

        // Revit App URL: Ex. http://reservoir.example
        private string _appURL = @"http://reservoir.example";
        // Revit App Port: Ex. 80
        private string _appPort = @"80";
        // Revit App path for import/generate component search
        private string _appPathSearch = @"/Vertex/Revit";
        // Revit App path for batch generate
        private string _appPathBatchGenerate = @"/Vertex/Revit/Batch";

        // Api URL: Ex. http://reservoir.example
        private string _apiURL = @"http://reservoir.example";
        // Revit Api Port
        private string _apiPort = @"2048";
        // Revit Api path for search return
        private string _apiPathSearchReturn = @"/searchreturn/";
        // Revit Api path for batch generate return
        private string _apiPathBatchGenerateReturn = @"/batchgeneratereturn/";
        // print to console
        private bool _verbose = true;
        // Folder holding the templates
        private string _folderTemplate = @"\\vertex-share.example\vertex\_Testing\Revit2017_Tools\templates";
        // Default metric template file
        private string _fileDefaultMetric = @"\\vertex-share.example\vertex\_Testing\Revit2017_Tools\templates\vertex_addin_dev.rvt";
        // Path to start project with
        private string _fileStartProject = @"\\vertex-share.example\vertex\_Testing\Revit2017_Tools\templates\_project.rvt";

        /// <summary>
        /// Only the host of appURL is used when the page URL is built. Its scheme and path are
        /// ignored, and the port comes from appPort.
        /// </summary>
        public string appURL { get => _appURL; set => _appURL = value; }
        public string appPort { get => _appPort; set => _appPort = value; }
        public string appPathSearch { get => _appPathSearch; set => _appPathSearch = value; }
        public string appPathBatchGenerate { get => _appPathBatchGenerate; set => _appPathBatchGenerate = value; }

        /// <summary>
        /// As with appURL, only the host of apiURL is used. apiPort supplies the port.
        /// </summary>
        public string apiURL { get => _apiURL; set => _apiURL = value; }
        public string apiPort { get => _apiPort; set => _apiPort = value; }
        public string apiPathSearchReturn { get => _apiPathSearchReturn; set => _apiPathSearchReturn = value; }
        public string apiPathBatchGenerateReturn { get => _apiPathBatchGenerateReturn; set => _apiPathBatchGenerateReturn = value; }

        public bool verbose { get => _verbose; set => _verbose = value; }
        /// <summary>
        /// These are UNC paths, so they resolve only where that share can be reached.
        /// </summary>
        public string folderTemplate { get => _folderTemplate; set => _folderTemplate = value; }
        public string fileDefaultMetric { get => _fileDefaultMetric; set => _fileDefaultMetric = value; }
        public string fileStartProject { get => _fileStartProject; set => _fileStartProject = value; }

        public string addinAssemblyVersion { get => _addinAssemblyVersion; set => _addinAssemblyVersion = value; }
        public string addinAssemblyDate { get => _addinAssemblyDate; set => _addinAssemblyDate = value; }
        public string RevitAssemblyVersion { get => _revitAssemblyVersion; set => _revitAssemblyVersion = value; }
    }
}
