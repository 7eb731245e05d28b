/*
 * Exercises the static helpers of draviRix, imported with using static, against Revit documents:
 * binding project parameters, setting family categories and subcategories, finding elements,
 * views, reference planes and faces, converting geometry between Rhino and Revit, deleting family
 * files with their backups, logging, and dropping warnings. Each test builds a Session, which
 * opens a project document holding one basic wall, floor, ceiling and roof type, or opens a family
 * document from a template. Every change to a document runs inside Session.InTransaction, which
 * starts a transaction, runs the action and commits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static DALSALIO.draviRix;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;
using RhinoPlane = Rhino.Geometry.Plane;

public class DraviRixTests
{
    [Fact]
    public void SharedProjectParametersAreBoundOnceAndExtended()
    {
        Session session = new Session();
        Document doc = session.Document;
        // A shared parameter file name is set first so that the check after the transaction can
        // show RawCreateProjectParameter puts the same name back once it has finished.
        session.App.SharedParametersFilename = "user.txt";
        Category walls = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
        Category floors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
        Session.InTransaction(doc, () =>
        {
            CategorySet cats = session.App.Create.NewCategorySet();
            cats.Insert(walls);
            RawCreateProjectParameter(doc, "Fire Rating", ParameterType.Text, true, cats, BuiltInParameterGroup.PG_DATA, true);
            // The second identical call must not add a second binding, because the loop that
            // collects bindings would throw on a duplicate key.
            RawCreateProjectParameter(doc, "Fire Rating", ParameterType.Text, true, cats, BuiltInParameterGroup.PG_DATA, true);
            // Here a single Category is passed instead of a CategorySet, and the quotes in the
            // name are expected to come back as underscores, giving "Cost _Code_".
            RawCreateProjectParameter(doc, "Cost 'Code'", ParameterType.Text, true, walls, BuiltInParameterGroup.PG_DATA, false);
            // Binding the same name to Floors is expected to extend the existing type binding, so
            // the binding ends up covering both Walls and Floors.
            RawCreateProjectParameter(doc, "Cost 'Code'", ParameterType.Text, true, floors, BuiltInParameterGroup.PG_DATA, false);
            // The Lines category gets no binding, because only two names are expected afterwards.
            RawCreateProjectParameter(doc, "Skipped", ParameterType.Text, true, doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines), BuiltInParameterGroup.PG_DATA, false);
        });

        Assert.Equal("user.txt", session.App.SharedParametersFilename);
        Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
        // Dictionary.Add throws on a repeated key, so collecting the bindings by name also proves
        // that each name is bound only once.
        DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
        while (it.MoveNext())
            bindings.Add(it.Key.Name, it.Current);
        Assert.Equal(new[] { "Cost _Code_", "Fire Rating" }, bindings.Keys.OrderBy(x => x));
        Assert.IsType<InstanceBinding>(bindings["Fire Rating"]);
        // Project Information was never passed in, so the instance binding is expected to have
        // gained that category.
        Assert.True(((ElementBinding)bindings["Fire Rating"]).Categories.Contains(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation)));
        Assert.IsType<TypeBinding>(bindings["Cost _Code_"]);
        Assert.Equal(new[] { "Floors", "Walls" }, ((ElementBinding)bindings["Cost _Code_"]).Categories.Cast<Category>().Select(x => x.Name).OrderBy(x => x));
    }

    [Fact]
    public void FamilyCategoryAndSubcategory()
    {
        Document famDoc = new Session().App.NewFamilyDocument("Generic Model.rft");
        Session.InTransaction(famDoc, () =>
        {
            // With an empty subcategory name the category still changes, but the result is
            // InvalidElementId.
            Assert.Equal(ElementId.InvalidElementId, setFamilyCategory(famDoc, BuiltInCategory.OST_MechanicalEquipment, ""));
            Assert.Equal("Mechanical Equipment", famDoc.OwnerFamily.FamilyCategory.Name);
            ElementId motor = setFamilyCategory(famDoc, BuiltInCategory.OST_PipeAccessory, "Motor");
            Assert.Equal("Pipe Accessories", famDoc.OwnerFamily.FamilyCategory.Name);
            // A repeated call with the same subcategory name returns the existing id instead of
            // creating another subcategory.
            Assert.Equal(motor, setFamilyCategory(famDoc, BuiltInCategory.OST_PipeAccessory, "Motor"));
            Assert.Equal(motor, createOrFindSubCategory(famDoc, "Motor"));
            // A new name creates a second subcategory under the family category.
            Assert.NotEqual(motor, createOrFindSubCategory(famDoc, "Casing"));
            Assert.True(famDoc.OwnerFamily.FamilyCategory.SubCategories.Contains("Casing"));
        });
    }

    [Fact]
    public void LookUps()
    {
        Session session = new Session();
        Document doc = session.Document;
        View plan = new View(doc, "Level 1");
        // Matching by category ignores case, so "level 1" and "LEVEL 1" both find "Level 1".
        Assert.Same(plan, findElement(doc, BuiltInCategory.OST_Views, "level 1"));
        Assert.Same(plan, findView(doc, "LEVEL 1"));
        Assert.Null(findView(doc, "Level 2"));
        // When nothing matches, findView returns null, but findElement by category throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => findElement(doc, BuiltInCategory.OST_Views, "Level 2"));
        WallType wall = session.All<WallType>().Single();
        Assert.Same(wall, findElement(doc, BuiltInCategory.OST_Walls, "BASIC WALL"));
        Assert.Same(wall, findElement(doc, typeof(WallType), "Basic Wall"));
        // Matching by class is case sensitive, so "basic wall" gives null, while matching by
        // category finds "BASIC WALL".
        Assert.Null(findElement(doc, typeof(WallType), "basic wall"));
        Guid guid = Guid.NewGuid();
        // findElement(doc, guid) is expected to match the IFC_GUID parameter that holds the
        // encoded form of the Guid.
        Session.InTransaction(doc, () => wall.get_Parameter(BuiltInParameter.IFC_GUID).Set(ZenviNia.Ifc.ParserIfc.EncodeGuid(guid)));
        Assert.Same(wall, findElement(doc, guid));
        Assert.Null(findElement(doc, Guid.NewGuid()));

        Document famDoc = session.App.NewFamilyDocument("Generic Model.rft");
        ReferencePlane level = findReferencePlane(famDoc, "Ref. Level");
        // The point (5, 5, 0) lies on Ref. Level, and the reversed normal still matches, so the
        // sign of the normal does not matter here.
        Assert.Same(level, findGlobalReferencePlane(famDoc, new Point3d(5, 5, 0), -Vector3d.ZAxis, 0.001));
        Assert.Null(findGlobalReferencePlane(famDoc, new Point3d(5, 5, 1), Vector3d.ZAxis, 0.001));
        Assert.Null(findReferencePlane(famDoc, new Point3d(5, 5, 1), Vector3d.ZAxis, 0.001));
        Extrusion extrusion = null;
        Session.InTransaction(famDoc, () =>
        {
            CurveArray square = new CurveArray();
            Point3d[] corners = { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0) };
            // (i + 1) % 4 closes the square: at i = 3 the edge runs from corners[3] back to
            // corners[0].
            for (int i = 0; i < 4; i++)
                square.Append(CreateLine(famDoc.Application, corners[i], corners[(i + 1) % 4]));
            CurveArrArray profile = new CurveArrArray();
            profile.Append(square);
            extrusion = famDoc.FamilyCreate.NewExtrusion(true, profile, CreateSketchPlane(famDoc, RhinoPlane.WorldXY), 1);
        });
        // The point (9, 9, 1) lies outside the 2 by 2 square, yet the top face at z = 1 is
        // expected to be found with a reversed normal, so this lookup goes by the plane alone.
        Assert.NotNull(findFace(extrusion, new RhinoPlane(new Point3d(9, 9, 1), -Vector3d.ZAxis), 0.001, 0.001));
        // z = 0.5 cuts through the solid, where the extrusion has no face.
        Assert.Null(findFace(extrusion, new RhinoPlane(new Point3d(0, 0, 0.5), Vector3d.ZAxis), 0.001, 0.001));
        Assert.NotNull(findPlanarFace(famDoc, new Point3d(1, 1, 1), Vector3d.ZAxis));
        // Unlike findFace, findPlanarFace needs a point inside the face: x = 3 is past the
        // square's range of 0 to 2.
        Assert.Null(findPlanarFace(famDoc, new Point3d(3, 1, 1), Vector3d.ZAxis));
    }

    [Fact]
    public void GeometryConversion()
    {
        Session session = new Session();
        Document famDoc = session.App.NewFamilyDocument("Generic Model.rft");
        // A segment 0.001 long is expected to give null rather than a line.
        Assert.Null(CreateLine(famDoc.Application, Point3d.Origin, new Point3d(0.001, 0, 0)));
        Arc arc = CreateArc(famDoc.Application, new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(-1, 0, 0));
        Assert.True(arc.GetEndPoint(1).IsAlmostEqualTo(new XYZ(-1, 0, 0)));
        // The second point is the middle of the arc, so the normalized parameter 0.5 gives (0, 1,
        // 0).
        Assert.True(arc.Evaluate(0.5, true).IsAlmostEqualTo(new XYZ(0, 1, 0)));
        // The arc has radius 2 and spans π/2 on a plane at z = 2, so it starts at (2, 0, 2) on the
        // plane's X axis and ends at (0, 2, 2).
        Arc converted = ConvertArc(famDoc.Application, new Rhino.Geometry.Arc(new RhinoPlane(new Point3d(0, 0, 2), Vector3d.ZAxis), 2, Math.PI / 2));
        Assert.True(converted.GetEndPoint(1).IsAlmostEqualTo(new XYZ(0, 2, 2)));
        Plane plane = CreatePlane(new RhinoPlane(new Point3d(1, 2, 3), Vector3d.YAxis));
        Assert.True(plane.Normal.IsAlmostEqualTo(new XYZ(0, 1, 0)) && plane.Origin.IsAlmostEqualTo(new XYZ(1, 2, 3)));
        // IsParallelTo returns 1 only for the same direction, so converting back keeps +Y and does
        // not flip it.
        Assert.True(convert(plane).Normal.IsParallelTo(Vector3d.YAxis) == 1);

        CurveArray loop = new CurveArray();
        loop.Append(CreateLine(famDoc.Application, new Point3d(0, 0, 1), new Point3d(1, 0, 1)));
        loop.Append(CreateLine(famDoc.Application, new Point3d(1, 0, 1), new Point3d(0, 1, 1)));
        loop.Append(CreateLine(famDoc.Application, new Point3d(0, 1, 1), new Point3d(0, 0, 1)));
        Assert.Equal(3, convert(loop).Count());
        // An empty CurveArray converts to null, not to an empty sequence.
        Assert.Null(convert(new CurveArray()));
        Session.InTransaction(famDoc, () =>
        {
            Assert.Equal(3, CreateModelCurve(famDoc, loop, true).Size);
            // A single curve gets its own sketch plane through its start point, (0, 0, 1).
            Assert.True(CreateModelCurve(famDoc, loop.get_Item(0), true).SketchPlane.GetPlane().Origin.IsAlmostEqualTo(new XYZ(0, 0, 1)));
            // The triangle lies at z = 1, not on WorldXY, so no model curves are made and the
            // result is null.
            Assert.Null(CreateModelCurve(famDoc, loop, true, RhinoPlane.WorldXY));
            // The normal (0, 0, 5) is not a unit vector and still gives BasisZ.
            Assert.True(CreateSketchPlane(famDoc, Point3d.Origin, new Vector3d(0, 0, 5)).GetPlane().Normal.IsAlmostEqualTo(XYZ.BasisZ));
        });

        // This is a signed angle about the first vector, measured from the second to the third:
        // the length of (3, 0, 0) does not matter, and -X gives +π, not -π.
        Assert.Equal(0, calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, new Vector3d(3, 0, 0)), 9);
        Assert.Equal(Math.PI, calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, -Vector3d.XAxis), 9);
        Assert.Equal(Math.PI / 2, calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis), 9);
        // The Z part of (1, -1, 7) is ignored, and its -1 in Y turns clockwise, giving -π/4.
        Assert.Equal(-Math.PI / 4, calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, new Vector3d(1, -1, 7)), 9);
        // A target parallel to the axis has no direction in the plane, and 0 is expected.
        Assert.Equal(0, calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, Vector3d.ZAxis));
    }

    [Fact]
    public void FamilyFilesAndBackupsAreRemoved()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        foreach (string name in new[] { "Pump.rfa", "Pump.0001.rfa", "Pump.0002.rfa", "Pump.1.rfa", "Other.0001.rfa" })
            File.WriteAllText(Path.Combine(folder, name), "");
        // Pump.rfa goes together with its four-digit backups, while Pump.1.rfa and the backup of
        // another family stay.
        removeFamily(Path.Combine(folder, "Pump.rfa"));
        Assert.Equal(new[] { "Other.0001.rfa", "Pump.1.rfa" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
        // A path with no matching files must not throw.
        removeFamily(Path.Combine(folder, "Missing.rfa"));
    }

    [Fact]
    public void LogAndStatusText()
    {
        // mLog is static and shared between tests, so it is cleared before lengths are compared.
        mLog = "";
        logError("first");
        logError("second");
        // Each logError call appends its text followed by \r\n.
        Assert.Equal("first\r\nsecond\r\n", mLog);
        setStatus("no Revit process here, nothing to write to");
    }

    [Fact]
    public void WarningSwallowerDeletesWarningsOnly()
    {
        FailuresAccessor accessor = new FailuresAccessor(new[] { new FailureMessage("overlap", FailureSeverity.Warning), new FailureMessage("broken", FailureSeverity.Error) });
        // Warnings are deleted, errors stay, and processing continues.
        Assert.Equal(FailureProcessingResult.Continue, new DALSALIO.WarningSwallower().PreprocessFailures(accessor));
        Assert.Equal(new[] { "broken" }, accessor.GetFailureMessages().Select(x => x.GetDescriptionText()));
    }
}
