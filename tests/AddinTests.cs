/*
 * xUnit tests that drive the add-in against in-memory Revit sessions, sample IFC files and small
 * local HTTP listeners. Type-library imports are checked by reading layer widths, family
 * parameters and placement requests back from the session. The search and batch dialogs poll a
 * listener that answers the way the service does: first the item count, then one item per request,
 * then an empty body. Other tests cover form lifetime in the App, version-code resolution from
 * registry values, filling the export bundle, and fetching remote lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using VERTEX_REVIT_Addin;
using Xunit;
using ZenviNia.Ifc;

public class AddinTests
{
    private static DatabaseIfc Item(string name)
    {
        DatabaseIfc db = new DatabaseIfc();
        // Each item is a JSON-serialised IFC database, parsed into a fresh DatabaseIfc so tests do
        // not share model state.
        db.ReadJSON(JObject.Parse(File.ReadAllText(IfcReadingTests.Sample("items/" + name))));
        return db;
    }

    private static string Layers(HostObjAttributes type)
    {
        // Revit stores lengths in feet, so width times 304.8 gives millimetres, rounded to whole
        // numbers: a 0.328 ft layer becomes "Brick:100". Layers are listed in compound-structure
        // order.
        return string.Join(",", type.GetCompoundStructure().GetLayers().Select(x => type.Document.GetElement(x.MaterialId).Name + ":" + Math.Round(x.Width * 304.8)));
    }

    [Fact]
    public void TypeLibraryFileBecomesTypesAndFamilies()
    {
        Session session = new Session();
        string message = "";
        // Loading the whole library reports Cancelled even though the types below are created, and
        // it queues no placement request.
        Assert.Equal(Result.Cancelled, UpdateSymbolFromFile.LoadTypeProductsIntoDocument(new DatabaseIfc(IfcReadingTests.Sample("library.ifc")), session.UIApp, ref message, true, Path.GetTempPath()));

        Assert.Equal("Brick:100,Insulation:50,Block:50", Layers(session.All<WallType>().Single(x => x.Name == "Sample Wall 200")));
        Assert.Equal("Concrete:250", Layers(session.All<FloorType>().Single(x => x.Name == "Sample Slab 250")));
        Assert.Equal("Plasterboard:20", Layers(session.All<CeilingType>().Single(x => x.Name == "Sample Ceiling 20")));
        Assert.Equal("Plasterboard:20", Layers(session.All<RoofType>().Single(x => x.Name == "Sample Roof 20")));
        FamilySymbol pump = session.All<FamilySymbol>().Single();
        Assert.Equal("Sample Pump", pump.Name);
        Assert.Equal("Pipe Accessories", pump.Family.FamilyCategory.Name);
        // 600 mm is 600 / 304.8, about 1.9685 ft, which is compared to 9 decimals.
        Assert.Equal(600 / 304.8, pump.LookupParameter("Height").AsDouble(), 9);
        Assert.Equal("Sample Pumps", pump.LookupParameter("Manufacturer").AsString());
        Assert.Empty(session.UIApp.ActiveUIDocument.PlacementRequests);

        // An unnamed type whose name property has no value, and that has no shape, is logged and left out.
        DatabaseIfc shapeless = new DatabaseIfc();
        // A hand-built library that declares one pump type with a property set but no shape, and
        // whose single property has no value.
        shapeless.ReadJSON(JObject.Parse(@"{""data"": [ { ""type"": ""IfcRelDeclares"", ""id"": 1, ""RelatingContext"": { ""type"": ""IfcProjectLibrary"", ""id"": 2 }, ""RelatedDefinitions"": [ { ""type"": ""IfcPumpType"", ""id"": 3,
            ""HasPropertySets"": [ { ""type"": ""IfcPropertySet"", ""id"": 4, ""HasProperties"": [ { ""type"": ""IfcPropertySingleValue"", ""id"": 5, ""Name"": ""5462"" } ] } ] } ] } ] }"));
        Assert.Equal(Result.Cancelled, UpdateSymbolFromFile.LoadTypeProductsIntoDocument(shapeless, session.UIApp, ref message, true, Path.GetTempPath()));
        // The log must hold exactly this one line, so the earlier library load must have logged
        // nothing.
        Assert.Equal("5260\r\n", DALSALIO.draviRix.mLog);
        Assert.Single(session.All<FamilySymbol>());
    }

    [Fact]
    public void ExistingTypeNamesAreReportedAndNotMadeAgain()
    {
        Session session = new Session();
        // A wall type with this name exists before the import, so the import has to notice the
        // clash.
        new WallType(session.Document, "Sample Wall 200", WallKind.Basic);
        string message = "";
        using (MessageBoxes boxes = new MessageBoxes())
        {
            Forms.OnUiThread(() => UpdateSymbolFromFile.LoadTypeProductsIntoDocument(new DatabaseIfc(IfcReadingTests.Sample("library.ifc")), session.UIApp, ref message, true, Path.GetTempPath()));
            // Exactly one message box is shown, and its text ends with the clashing type name.
            Assert.Equal(new[] { "53905335Sample Wall 200" }, boxes.Texts);
        }
        // Single proves that the existing type was kept and no second one was made, while the
        // other types still load.
        Assert.Single(session.All<WallType>(), x => x.Name == "Sample Wall 200");
        Assert.Single(session.All<FloorType>(), x => x.Name == "Sample Slab 250");
    }

    [Fact]
    public void SingleTypeGoesOntoTheSelectionOrIsOfferedForPlacement()
    {
        Session session = new Session();
        Wall wall = new Wall(session.Document, session.All<WallType>().Single());
        // The GUID is written inside a transaction so the test can check that changing the type
        // leaves the instance's own data alone.
        Session.InTransaction(session.Document, () => wall.get_Parameter(BuiltInParameter.IFC_GUID).Set("kept"));
        UIDocument uidoc = session.UIApp.ActiveUIDocument;
        uidoc.Selection.SetElementIds(new List<ElementId>() { wall.Id });
        string message = "";
        // With a wall selected, a single-wall item changes that wall's type instead of asking for
        // placement.
        UpdateSymbolFromFile.LoadTypeProductsIntoDocument(Item("1_wall.json"), session.UIApp, ref message, true, Path.GetTempPath());
        Assert.Equal("Sample Wall 200", wall.WallType.Name);
        Assert.Equal("kept", wall.get_Parameter(BuiltInParameter.IFC_GUID).AsString());
        Assert.Empty(uidoc.PlacementRequests);

        uidoc.Selection.SetElementIds(new List<ElementId>());
        // With nothing selected, a single pump item returns Succeeded and requests placement of
        // its new symbol.
        Assert.Equal(Result.Succeeded, UpdateSymbolFromFile.LoadTypeProductsIntoDocument(Item("3_pump.json"), session.UIApp, ref message, true, Path.GetTempPath()));
        Assert.Equal(new[] { session.All<FamilySymbol>().Single().Id }, uidoc.PlacementRequests);
    }

    /// <summary>
    /// Answers the forms' polling as the service does: the item count, then each item in turn.
    /// </summary>
    private static Listener Service(string returnPath)
    {
        // Items are served in name order, which fixes which file answers which poll.
        List<string> items = Directory.GetFiles(IfcReadingTests.Sample("items")).OrderBy(x => x).Select(File.ReadAllText).ToList();
        Dictionary<string, int> served = new Dictionary<string, int>();
        return new Listener(request =>
        {
            // The key is the whole request path including its query, so each request id keeps its
            // own counter.
            if (!request.StartsWith(returnPath))
                return "<html></html>";
            int count;
            served.TryGetValue(request, out count);
            served[request] = count + 1;
            // A request's first call returns the count, call k (1 ≤ k ≤ N) returns item k, and any
            // later call returns "". With 3 items that gives "3", item 1, item 2, item 3, then "".
            return count == 0 ? items.Count.ToString() : count <= items.Count ? items[count - 1] : "";
        });
    }

    private static velvaRixConfig Config(Listener service)
    {
        // The page and the API both point at the same listener, so every request the form makes
        // shows up in its log.
        return new velvaRixConfig() { appURL = service.Address, appPort = service.Port.ToString(), apiURL = service.Address, apiPort = service.Port.ToString() };
    }

    [Fact]
    public void SearchDialogFetchesEveryItemAndImportsIt()
    {
        Session session = new Session();
        using (Listener service = Service("/searchreturn/"))
        {
            Forms.RunUntilClosed(() => new SearchForm(Config(service)));
            // Exactly four polls on the return path fix how often the form asks before it stops.
            Assert.Equal(4, service.Requests.Count(x => x.StartsWith("/searchreturn/")));
        }
        Assert.Contains(session.All<WallType>(), x => x.Name == "Sample Wall 200");
        Assert.Contains(session.All<FloorType>(), x => x.Name == "Sample Slab 250");
        Assert.Contains(session.All<FamilySymbol>(), x => x.Name == "Sample Pump");
        // The download folder must exist and be empty after the import; GetFiles throws if it is
        // missing.
        Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "velvaRix")));
    }

    [Fact]
    public void BatchDialogFetchesEveryItemAndImportsIt()
    {
        Session session = new Session();
        using (Listener service = Service("/batchgeneratereturn/"))
        {
            Forms.RunUntilClosed(() => new BatchGenerateForm(Config(service), "test"));
            // Batch polls carry the request id in an "id" query parameter.
            Assert.Equal(4, service.Requests.Count(x => x.StartsWith("/batchgeneratereturn/?id=")));
        }
        Assert.Contains(session.All<WallType>(), x => x.Name == "Sample Wall 200");
        Assert.Contains(session.All<FamilySymbol>(), x => x.Name == "Sample Pump");
        Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "VERTEX")));

        // A page address that cannot be read is reported with its cause.
        using (MessageBoxes boxes = new MessageBoxes())
        {
            Forms.OnUiThread(() => new BatchGenerateForm(new velvaRixConfig() { appURL = "nowhere" }).Dispose());
            // The expected ending is built from the same Uri failure, so the check holds whatever
            // the runtime's wording is.
            Assert.EndsWith(Assert.Throws<UriFormatException>(() => new Uri("nowhere")).Message, boxes.Texts.Single());
        }
    }

    [Fact]
    public void DialogsOpenOnceWakeUpAndCloseOnShutdown()
    {
        // The instance is discarded; the test only needs the session set up.
        new Session();
        // Left running: the closed dialogs finish their last poll against it.
        Listener quiet = new Listener(request => "");
        // The config file points the App at the quiet listener before the App is built.
        App.configFilePath = Path.GetTempFileName();
        File.WriteAllText(App.configFilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Config(quiet)));
        App app = new App();
        Forms.OnUiThread(() =>
        {
            app.ShowSearchForm();
            app.ShowBatchGenerateForm();
            // The open dialogs are held in private fields, which are read through reflection to
            // check their identity and disposal.
            Form search = (Form)typeof(App).GetField("AppForm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app);
            Form batch = (Form)typeof(App).GetField("BatchForm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app);
            app.ShowSearchForm();
            // A second show must reuse the same search form instead of opening a new one.
            Assert.Same(search, typeof(App).GetField("AppForm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app));
            foreach (Control control in search.Controls)
                control.Enabled = false;
            // Every control is disabled first, so re-enabling all of them can only be the work of
            // WakeFormUp.
            app.WakeFormUp();
            Assert.All(search.Controls.Cast<Control>(), x => Assert.True(x.Enabled));
            Assert.Equal(Result.Succeeded, app.OnShutdown(new UIControlledApplication()));
            // Shutdown must dispose both dialogs.
            Assert.True(search.IsDisposed && batch.IsDisposed);
        });
    }

    [Fact]
    public void VersionCodeAndRegistration()
    {
        string[] hives = { @"HKEY_LOCAL_MACHINE\Software\Autodesk\Revit", @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Autodesk\RevitLT" };
        // These pairs of registry values pin the code chosen for each case: "2019.2" with "2024"
        // gives 2024001, ".5" with "8.1" gives 8888, and "Unknown" with ".5" gives 7000.
        Registry.SetValue(hives[0], "InstallationPath", "2019.2");
        Registry.SetValue(hives[1], "InstallationPath", "2024");
        Assert.Equal(2024001, AddinRegistrar.ResolveVersionCode());
        Registry.SetValue(hives[1], "InstallationPath", ".5");
        Registry.SetValue(hives[0], "InstallationPath", "8.1");
        Assert.Equal(8888, AddinRegistrar.ResolveVersionCode());
        Registry.SetValue(hives[0], "InstallationPath", "Unknown");
        Assert.Equal(7000, AddinRegistrar.ResolveVersionCode());

        AddinRegistrar.RegisterForVersion("VERTEX_TEST", 2024001);
        // Registration writes the code under two current-user keys, one per value name.
        Assert.Equal(2024001, Registry.GetValue(@"HKEY_CURRENT_USER\Software\Autodesk\Revit\AllVersionsLoaded", @"VERTEX_TEST\FeatureUsage", null));
        Assert.Equal(2024001, Registry.GetValue(@"HKEY_CURRENT_USER\Software\Autodesk\Revit\SupportedVersionsLoaded", @"VERTEX_TEST\Debug", null));
    }

    [Fact]
    public void ExportFillsTheBundle()
    {
        Session session = new Session();
        Document doc = session.Document;
        string message = "";
        // The pump item is loaded so that a family, its symbol and its views exist to export.
        UpdateSymbolFromFile.LoadTypeProductsIntoDocument(Item("3_pump.json"), session.UIApp, ref message, false, Path.GetTempPath());
        doc.Worksets.Add(new Workset(7, "Shared Levels", WorksetKind.UserWorkset, "anna"));
        View plan = new View(doc, "Level 1"), template = new View(doc, "Plan Template", true);
        FamilySymbol symbol = session.All<FamilySymbol>().Single();
        // Id 999999 is in no element, so the collectors must skip ids that do not resolve.
        List<ElementId> ids = new List<ElementId>() { symbol.Family.Id, symbol.Id, plan.Id, template.Id, new ElementId(999999) };
        RevitDataExporter.Export = new DataModels.ExportBundle();
        RevitDataExporter.Document = doc;
        RevitDataExporter.Label = "site";
        RevitDataExporter.CollectWorksets();
        RevitDataExporter.CollectProjectInfo();
        RevitDataExporter.CollectCategories();
        RevitDataExporter.CollectFamilies(ids);
        RevitDataExporter.CollectFamilySymbols(ids);
        RevitDataExporter.CollectViews(ids);
        // After the listed ids, a null list is passed too. The expected views include the one on
        // the plan and the pump's views but leave out the template.
        RevitDataExporter.CollectViews(null);

        DataModels.ExportBundle bundle = RevitDataExporter.Export;
        // Each workset record carries the exporter's Label as its Source.
        Assert.Equal("Shared Levels site 7 UserWorkset anna", string.Join(" ", bundle.Worksets.Select(x => x.Name + " " + x.Source + " " + x.Id + " " + x.Kind + " " + x.Owner)));
        Assert.Equal("", bundle.ProjectInfo.CentralPath);
        Assert.Contains(bundle.Categories, x => x.Name == "Walls" && x.ParentId == "" && x.Id == ((int)BuiltInCategory.OST_Walls).ToString());
        Assert.Equal(symbol.Family.Id.IntegerValue.ToString(), bundle.Families.Single().Id);
        DataModels.FamilyInfo type = bundle.FamilySymbols.Single();
        Assert.Equal("Sample Pump site Pipe Accessories", type.Name + " " + type.Source + " " + type.Category);
        // The value is the parameter's double in feet turned to text, so it depends on the current
        // culture's number format.
        Assert.Equal((600 / 304.8).ToString(), type.Parameters.Single(x => x.Name == "Height").Value);
        Assert.Equal(new[] { "Sample Pump", "Sample Pump5303", "Level 1" }.OrderBy(x => x), bundle.Views.Select(x => x.Name).OrderBy(x => x));
    }

    [Fact]
    public async System.Threading.Tasks.Task ServiceListsAreFetched()
    {
        // Any other path gets null from the handler, and the request under /missing relies on that
        // to fail.
        using (Listener server = new Listener(request => request.StartsWith("/mycloud/public/getActivities/zenrono") ? "[\"a\",\"b\"]" : request.StartsWith("/mycloud/public/getAppFuncs/zenrono") ? "null" : null))
        {
            RemoteListLoader.ServerAddress = server.Address;
            Assert.Equal(new[] { "a", "b" }, await RemoteListLoader.FetchActivitiesAsync());
            // A JSON "null" body gives a null list, not an empty one.
            Assert.Null(await RemoteListLoader.FetchAppFunctionsAsync());
            // With no area given, the query still sends "area" with an empty value.
            Assert.Equal("/mycloud/public/getAppFuncs/zenrono?area=", server.Requests.Last());
            await RemoteListLoader.FetchAppFunctionsAsync("hvac");
            Assert.Equal("/mycloud/public/getAppFuncs/zenrono?area=hvac", server.Requests.Last());
            server.Requests.Clear();
            RemoteListLoader.ServerAddress = server.Address + "/missing";
            await Assert.ThrowsAsync<HttpRequestException>(() => RemoteListLoader.FetchActivitiesAsync());
        }
    }
}
