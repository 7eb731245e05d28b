// Stand-in for the Revit host process, for starting the add-in on this machine: it opens a project,
// loads the add-in from its manifest as Revit does, runs one of its commands inside a
// WinForms message loop, then prints what the project holds.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string[] modes = { "search", "batch", "import" };
            if (args.Length != 2 || !File.Exists(args[0]) || !modes.Contains(args[1]))
            {
                Console.Error.WriteLine("usage: mono RevitHost.exe <path to VERTEX_REVIT_Addin.addin> <search|batch|import>");
                return 1;
            }
            string manifest = Path.GetFullPath(args[0]);
            string mode = args[1];

            // The project, seeded with one type of each layered kind, and the UI application.
            var app = new Autodesk.Revit.ApplicationServices.Application();
            Document doc = app.NewProjectDocument("");
            new WallType(doc, "Generic - 200mm", WallKind.Basic);
            new FloorType(doc, "Generic - 300mm");
            new CeilingType(doc, "Generic Ceiling");
            new RoofType(doc, "Generic - 400mm");
            var uiapp = new UIApplication(app);

            // Start the manifest's application add-in, as Revit does at startup.
            XElement[] addIns = XDocument.Load(manifest).Root.Elements("AddIn").ToArray();
            object addin = CreateAddIn(manifest, addIns.First(a => (string)a.Attribute("Type") == "Application"));
            var external = (IExternalApplication)addin;
            var controlled = new UIControlledApplication();
            try
            {
                external.OnStartup(controlled);
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnStartup cannot run here, WPF is missing under Mono: " + ex.Message);
                // What OnStartup sets before it builds the ribbon: the add-in object, which the
                // commands reach as App.Instance, and the config file beside the add-in assembly.
                addin.GetType().GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, addin);
                string config = Path.Combine(Path.GetDirectoryName(addin.GetType().Assembly.Location), "vertex_config.json");
                addin.GetType().GetField("configFilePath", BindingFlags.Public | BindingFlags.Static).SetValue(null, config);
            }

            // The message loop: the first tick runs the command; later ticks
            // end the loop once no form is open any more. A Revit error dialog becomes a line here.
            var context = new ApplicationContext();
            var timer = new Timer { Interval = 250 };
            bool started = false;
            Application.ThreadException += (sender, e) => Console.WriteLine("Unhandled exception: " + e.Exception);
            timer.Tick += (sender, e) =>
            {
                if (started)
                {
                    if (Application.OpenForms.Count == 0)
                        context.ExitThread();
                    return;
                }
                started = true;
                // Stopped meanwhile: a modal dialog runs its own loop, in which this timer would tick.
                timer.Stop();
                string className = mode == "search" ? "VERTEX_REVIT_Addin.UpdateSymbolFromDB"
                    : mode == "batch" ? "VERTEX_REVIT_Addin.BatchGenerate" : "VERTEX_REVIT_Addin.UpdateSymbolFromFile";
                // The search button's command is not in the manifest: OnStartup gives its class name
                // to the button's PushButtonData, so it is created from the add-in's assembly.
                XElement command = addIns.FirstOrDefault(a => (string)a.Element("FullClassName") == className);
                RunCommand((IExternalCommand)(command == null ? addin.GetType().Assembly.CreateInstance(className) : CreateAddIn(manifest, command)), uiapp);
                timer.Start();
            };
            timer.Start();
            Application.Run(context);
            timer.Dispose();

            external.OnShutdown(controlled);
            PrintDocument(doc, uiapp.ActiveUIDocument);
            return 0;
        }

        // Loads the add-in's assembly (relative to the manifest's folder) and creates its class.
        private static object CreateAddIn(string manifest, XElement addIn)
        {
            string assembly = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
            string className = (string)addIn.Element("FullClassName");
            Console.WriteLine("Loading " + addIn.Attribute("Type").Value + " add-in " + className + " from " + assembly);
            return Assembly.LoadFrom(assembly).CreateInstance(className, false);
        }

        // Runs an external command as Revit does: an exception it throws becomes a failed result.
        private static void RunCommand(IExternalCommand command, UIApplication uiapp)
        {
            Console.WriteLine("Running command " + command.GetType().FullName);
            string message = "";
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData { Application = uiapp }, ref message, new ElementSet());
            }
            catch (Exception ex)
            {
                result = Result.Failed;
                message = ex.ToString();
            }
            Console.WriteLine("Result: " + result + (string.IsNullOrEmpty(message) ? "" : ", message: " + message));
        }

        private static void PrintDocument(Document doc, UIDocument uidoc)
        {
            Console.WriteLine("Document " + doc.Title + " holds:");
            foreach (HostObjAttributes type in new FilteredElementCollector(doc).OfClass(typeof(HostObjAttributes)))
            {
                Console.WriteLine("  " + type.GetType().Name + " \"" + type.Name + "\"");
                CompoundStructure structure = type.GetCompoundStructure();
                if (structure == null)
                    continue;
                foreach (CompoundStructureLayer layer in structure.GetLayers())
                {
                    Element material = doc.GetElement(layer.MaterialId);
                    Console.WriteLine("    layer " + (material == null ? "(no material)" : material.Name) + ", "
                        + layer.Width.ToString("0.######", CultureInfo.InvariantCulture) + " ft");
                }
            }
            foreach (Family family in new FilteredElementCollector(doc).OfClass(typeof(Family)))
            {
                string category = family.FamilyCategory == null ? "no category" : family.FamilyCategory.Name;
                Console.WriteLine("  Family \"" + family.Name + "\" (" + category + ")");
                foreach (ElementId id in family.GetFamilySymbolIds().OrderBy(x => x.IntegerValue))
                {
                    Element symbol = doc.GetElement(id);
                    Console.WriteLine("    type \"" + symbol.Name + "\"");
                    foreach (Parameter parameter in symbol.Parameters)
                        Console.WriteLine("      " + parameter.Definition.Name + " = " + parameter.AsValueString());
                }
            }
            foreach (ElementId id in uidoc.PlacementRequests)
                Console.WriteLine("  placement requested for \"" + doc.GetElement(id).Name + "\"");
        }
    }
}
