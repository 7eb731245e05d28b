/*
 * Tests that IFC entities read from JSON become Revit family geometry, reference planes,
 * dimensions and family parameters. Read parses a JSON data array into a DatabaseIfc, whose
 * entities are then fetched by id as db[id]. Each test opens a family document and, inside one
 * transaction, may call initFamilyDoc and generateTypeParameters on the type, then setFamily on an
 * item or a representation map. It passes a list that gathers the names of parameters tied to
 * geometry by constraints. The assertions then look at the faces, named reference planes, labelled
 * dimensions and formulas that the document holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenviNia.Ifc;
using RhinoPlane = Rhino.Geometry.Plane;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;
using Transform = Rhino.Geometry.Transform;

public class FamilyBuildingTests
{
    private static DatabaseIfc Read(string json)
    {
        DatabaseIfc db = new DatabaseIfc();
        db.ReadJSON(JObject.Parse(json));
        return db;
    }

    [Fact]
    public void ReversedPlacedExtrusionCoversTheSameSpan()
    {
        // The extrusion is 3 deep along (0, 0, -1) from a position at x = 5, with its local X
        // turned onto global Y, so the solid runs from z = 0 down to z = -3.
        DatabaseIfc db = Read(@"{""data"": [ { ""type"": ""IfcPumpType"", ""id"": 1, ""Name"": ""P"" },
            { ""type"": ""IfcExtrudedAreaSolid"", ""id"": 2, ""Depth"": 3.0, ""ExtrudedDirection"": { ""type"": ""IfcDirection"", ""id"": 3, ""DirectionRatios"": [ 0, 0, -1 ] },
              ""SweptArea"": { ""type"": ""IfcRectangleProfileDef"", ""id"": 4, ""XDim"": 2.0, ""YDim"": 1.0 },
              ""Position"": { ""type"": ""IfcAxis2Placement3D"", ""id"": 5, ""Location"": { ""type"": ""IfcCartesianPoint"", ""id"": 6, ""Coordinates"": [ 5, 0, 0 ] },
                ""RefDirection"": { ""type"": ""IfcDirection"", ""id"": 7, ""DirectionRatios"": [ 0, 1, 0 ] } } } ] }");
        Session session = new Session();
        Document famDoc = session.App.NewFamilyDocument("Generic Model.rft");
        Extrusion extrusion = null;
        // The identity transform keeps IFC coordinates as they are. The lambda assigns the result
        // so it can be checked after the transaction commits.
        Session.InTransaction(famDoc, () => extrusion = (Extrusion)((IfcExtrudedAreaSolid)db[2]).setFamily(famDoc, (IfcObjectDefinition)db[1], Transform.Identity, true, new CombinableElementArray(), new List<string>()));

        Assert.NotNull(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(new Point3d(0, 0, -3), Vector3d.ZAxis), 0.001, 0.001));
        Assert.NotNull(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(Point3d.Origin, Vector3d.ZAxis), 0.001, 0.001));
        // There are faces at z = -3 and z = 0 and none at z = 3, so the downward direction is kept
        // rather than turned up.
        Assert.Null(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(new Point3d(0, 0, 3), Vector3d.ZAxis), 0.001, 0.001));
        // Placed at x = 5 and turned a quarter about Z, the 2 by 1 profile spans x 4.5 to 5.5.
        Assert.NotNull(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(new Point3d(5.5, 0, 0), Vector3d.XAxis), 0.001, 0.001));
        // XDim 2 lies along RefDirection, which is global Y, so faces sit at y = -1 and y = 1.
        Assert.NotNull(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(new Point3d(0, 1, 0), Vector3d.YAxis), 0.001, 0.001));
        // x = 6 lies past the face at 5.5.
        Assert.Null(DALSALIO.draviRix.findFace(extrusion, new RhinoPlane(new Point3d(6, 0, 0), Vector3d.XAxis), 0.001, 0.001));
        // The base plane is named after the entity id, #2, and lies at the bottom of the solid, at
        // z = -3.
        ReferencePlane basePlane = DALSALIO.draviRix.findReferencePlane(famDoc, "Ext#2_Base");
        Assert.Equal(-3, basePlane.GetPlane().Origin.Z, 6);
        ReferencePlane level = DALSALIO.draviRix.findReferencePlane(famDoc, "Ref. Level");
        // A dimension must run from the base plane to Ref. Level, with its references in that
        // order.
        Assert.Contains(session.All<Dimension>(famDoc), x => x.References.Cast<Reference>().Select(r => r.ElementId).SequenceEqual(new[] { basePlane.Id, level.Id }));
    }

    [Fact]
    public void ConstrainedRectangleGetsLabelledPlanesAndDimensions()
    {
        DatabaseIfc db = new DatabaseIfc();
        // ScaleSI 0.001 reads the sample's lengths as millimetres.
        db.ReadJSON(JObject.Parse(File.ReadAllText(IfcReadingTests.Sample("items/3_pump.json"))));
        db.ScaleSI = 0.001;
        IfcTypeProduct pump = ((IfcProjectLibrary)db.Context).DeclaredTypes.OfType<IfcTypeProduct>().Single();
        IfcExtrudedAreaSolid solid = (IfcExtrudedAreaSolid)pump.RepresentationMaps.Single().MappedRepresentation.Items.Single();
        Session session = new Session();
        Document famDoc = session.App.NewFamilyDocument("Mechanical Equipment.rft");
        List<string> linked = new List<string>();
        Session.InTransaction(famDoc, () =>
        {
            pump.initFamilyDoc(famDoc);
            pump.generateTypeParameters(famDoc, "Sample Pump", true);
            // The scale turns millimetres into feet: 400 mm × 0.001 / 0.3048 ≈ 1.312 ft.
            solid.setFamily(famDoc, pump, Transform.Scale(Point3d.Origin, 0.001 / IfcUnitAssignment.FeetToMetre), true, new CombinableElementArray(), linked);
        });

        // Each of the three constrained sizes links its named parameter once.
        Assert.Equal(new[] { "Height", "Length", "Width" }, linked.OrderBy(x => x));
        List<Dimension> dimensions = session.All<Dimension>(famDoc);
        Assert.Equal(new[] { "Height", "Length", "Width" }, dimensions.Where(x => x.FamilyLabel != null).Select(x => x.FamilyLabel.Definition.Name).OrderBy(x => x));
        // Exactly two dimensions are expected to have equal segments.
        Assert.Equal(2, dimensions.Count(x => x.AreSegmentsEqual));
        // The profile is centred, so its centre planes are the family's own centre planes.
        foreach (string name in new[] { "Pump Body_Left", "Pump Body_Right", "Pump Body_Bottom" })
            Assert.NotNull(DALSALIO.draviRix.findReferencePlane(famDoc, name));
        // Width is 400 mm, so the Right and Left planes must be 400 / 304.8 ≈ 1.312 ft apart.
        Assert.Equal(400 / 304.8, DALSALIO.draviRix.findReferencePlane(famDoc, "Pump Body_Right").GetPlane().Origin.X - DALSALIO.draviRix.findReferencePlane(famDoc, "Pump Body_Left").GetPlane().Origin.X, 6);
    }

    [Fact]
    public void RaisedCircleGetsElevationAndDiameterLabels()
    {
        // Either way up, with a depth of 2, the location at z = 1 is one end of the solid.
        foreach (string up in new[] { "1", "-1" })
        {
            // Elevation is tied through an IfcMetric whose reference path leads to the third
            // coordinate of the solid's location, z = 1. Diameter matches the circle through the
            // shared EF code "D".
            DatabaseIfc db = Read(@"{""data"": [ { ""type"": ""IfcPumpType"", ""id"": 1, ""Name"": ""P"", ""HasPropertySets"": [ { ""type"": ""IfcPropertySet"", ""id"": 2, ""Name"": ""S"", ""HasProperties"": [
                    { ""type"": ""IfcPropertySingleValue"", ""id"": 3, ""Name"": ""Elevation"", ""NominalValue"": { ""type"": ""IfcLengthMeasure"", ""value"": 1.0 } },
                    { ""type"": ""IfcPropertySingleValue"", ""id"": 4, ""Name"": ""Diameter"", ""EFcode"": ""D"", ""NominalValue"": { ""type"": ""IfcLengthMeasure"", ""value"": 1.0 } } ] } ],
                  ""RepresentationMaps"": [ { ""type"": ""IfcRepresentationMap"", ""id"": 5, ""MappedRepresentation"": { ""type"": ""IfcShapeRepresentation"", ""id"": 6, ""Items"": [
                    { ""type"": ""IfcExtrudedAreaSolid"", ""id"": 7, ""Depth"": 2.0, ""ExtrudedDirection"": { ""type"": ""IfcDirection"", ""id"": 8, ""DirectionRatios"": [ 0, 0, " + up + @" ] },
                      ""SweptArea"": { ""type"": ""IfcCircleProfileDef"", ""id"": 9, ""Radius"": 0.5, ""DiameterEFcode"": ""D"" },
                      ""Position"": { ""type"": ""IfcAxis2Placement3D"", ""id"": 10, ""Location"": { ""type"": ""IfcCartesianPoint"", ""id"": 11, ""Coordinates"": [ 0, 0, 1 ] } } } ] } } ] },
                { ""type"": ""IfcRelAssociatesConstraint"", ""id"": 12, ""RelatedObjects"": [ { ""href"": 1 } ], ""RelatingConstraint"": { ""type"": ""IfcMetric"", ""id"": 13, ""Name"": ""Z"", ""ReferencePath"":
                  { ""type"": ""IfcReference"", ""id"": 14, ""AttributeIdentifier"": ""RepresentationMaps"", ""ListPositions"": [ 1 ], ""InnerReference"": { ""type"": ""IfcReference"", ""id"": 15, ""AttributeIdentifier"": ""MappedRepresentation"",
                  ""InnerReference"": { ""type"": ""IfcReference"", ""id"": 16, ""AttributeIdentifier"": ""Items"", ""ListPositions"": [ 1 ], ""InnerReference"": { ""type"": ""IfcReference"", ""id"": 17, ""AttributeIdentifier"": ""Position"",
                  ""InnerReference"": { ""type"": ""IfcReference"", ""id"": 18, ""AttributeIdentifier"": ""Location"", ""InnerReference"": { ""type"": ""IfcReference"", ""id"": 19, ""AttributeIdentifier"": ""Coordinates"", ""ListPositions"": [ 3 ] } } } } } } } },
                { ""type"": ""IfcResourceConstraintRelationship"", ""id"": 20, ""RelatingConstraint"": { ""href"": 13 }, ""RelatedResourceObjects"": [ { ""href"": 3 } ] } ] }");
            IfcTypeProduct pump = (IfcTypeProduct)db[1];
            Session session = new Session();
            Document famDoc = session.App.NewFamilyDocument("Generic Model.rft");
            List<string> linked = new List<string>();
            Session.InTransaction(famDoc, () =>
            {
                pump.initFamilyDoc(famDoc);
                pump.generateTypeParameters(famDoc, "P", true);
                // The representation map is built as an instance family, and the options carry the
                // list of linked names.
                pump.RepresentationMaps.Single().setFamily(pump, Transform.Identity, new BaseClassIfc.RevitGenerateFamilyOptions(famDoc, IfcRepresentation.RevitFamilyType.Instance, "") { mLinkedParameters = linked });
            });

            // Only the constraint adds a linked name: the diameter reached by EF code does not
            // appear in the list, though it gets a label.
            Assert.Equal(new[] { "Elevation" }, linked);
            Assert.Equal(new[] { "Diameter", "Elevation" }, session.All<Dimension>(famDoc).Where(x => x.FamilyLabel != null).Select(x => x.FamilyLabel.Definition.Name).OrderBy(x => x));
        }
    }

    [Fact]
    public void EFCodesComeBeforeConstraints()
    {
        // The property with EF code "L 1" is expected to match "L1", so spaces in the code do not
        // count.
        DatabaseIfc db = Read(@"{""data"": [ { ""type"": ""IfcPumpType"", ""id"": 1, ""Name"": ""P"", ""HasPropertySets"": [ { ""type"": ""IfcPropertySet"", ""id"": 2, ""Name"": ""S"", ""HasProperties"": [
                { ""type"": ""IfcPropertySingleValue"", ""id"": 3, ""Name"": ""Length"", ""EFcode"": ""L 1"", ""NominalValue"": { ""type"": ""IfcLengthMeasure"", ""value"": 2.0 } },
                { ""type"": ""IfcPropertySingleValue"", ""id"": 4, ""Name"": ""Unused"", ""EFcode"": ""U"", ""NominalValue"": { ""type"": ""IfcLengthMeasure"", ""value"": 1.0 } } ] } ] },
            { ""type"": ""IfcExtrudedAreaSolid"", ""id"": 5, ""Depth"": 3.0, ""DepthEFcode"": ""L1*2"" },
            { ""type"": ""IfcExtrudedAreaSolid"", ""id"": 6, ""Depth"": 3.0, ""DepthEFcode"": ""L1"" },
            { ""type"": ""IfcExtrudedAreaSolid"", ""id"": 7, ""Depth"": 3.0, ""DepthEFcode"": ""U"" } ] }");
        IfcTypeProduct pump = (IfcTypeProduct)db[1];
        Document famDoc = new Session().App.NewFamilyDocument("Generic Model.rft");
        Session.InTransaction(famDoc, () =>
        {
            pump.initFamilyDoc(famDoc);
            // Only Length exists as a family parameter; Unused is never added to the family.
            famDoc.FamilyManager.AddParameter("Length", BuiltInParameterGroup.PG_DATA, ParameterType.Length, false);
            FamilyParameter formula = ((IfcExtrudedAreaSolid)db[5]).FamilyParameterDepth(famDoc, pump, new List<string>());
            Assert.Equal("Depth#5", formula.Definition.Name);
            // An expression gives a new parameter named after the entity id, with "L1" replaced by
            // Length in its formula.
            Assert.Equal("Length*2", formula.Formula);
            // A bare code maps straight onto the existing parameter without making a new one.
            Assert.Equal("Length", ((IfcExtrudedAreaSolid)db[6]).FamilyParameterDepth(famDoc, pump, new List<string>()).Definition.Name);
            // "U" names a property with no family parameter, so null comes back.
            Assert.Null(((IfcExtrudedAreaSolid)db[7]).FamilyParameterDepth(famDoc, pump, new List<string>()));
        });
    }
}
