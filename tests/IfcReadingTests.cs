/*
 * Checks how IFC data is read into DatabaseIfc. A STEP file and separate JSON files are compared
 * through one summary line per declared type. Unknown entity types are skipped, links to entities
 * that appear later are resolved, XML numbers ignore the current culture, and GUIDs encode to IFC
 * global ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenviNia.Ifc;

public class IfcReadingTests
{
    /// <summary>
    /// Sample files are looked up beside the test assembly.
    /// </summary>
    internal static string Sample(string name) { return Path.Combine(AppContext.BaseDirectory, "samples", name); }

    /// <summary>
    /// One line per declared type: its class and name, layers, properties and the constraints
    /// linked to its shape.
    /// </summary>
    private static IEnumerable<string> Summary(DatabaseIfc db)
    {
        foreach (IfcTypeProduct type in ((IfcProjectLibrary)db.Context).DeclaredTypes.OfType<IfcTypeProduct>())
        {
            IfcMaterialLayerSet layers = type.MaterialSelect as IfcMaterialLayerSet;
            string line = type.GetType().Name + " " + type.Name + " layers[" + (layers == null ? "" : string.Join(",", layers.MaterialLayers.Select(x => x.Material.Name + ":" + x.LayerThickness))) + "]";
            line += " props[" + string.Join(",", type.Extract<IfcPropertySingleValue>().Select(x => x.Name + "=" + x.NominalValue.Value)) + "]";
            foreach (IfcExtrudedAreaSolid solid in type.RepresentationMaps.SelectMany(x => x.MappedRepresentation.Items).OfType<IfcExtrudedAreaSolid>())
            {
                IfcRectangleProfileDef rectangle = (IfcRectangleProfileDef)solid.SweptArea;
                // The depth constraint is private and is read by reflection, so this throws if the
                // field is renamed.
                IfcConstraint depth = (IfcConstraint)typeof(IfcExtrudedAreaSolid).GetField("mConstraintDepth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(solid);
                line += " solid[" + rectangle.mXDim + "x" + rectangle.mYDim + "x" + solid.Depth + " X=" + rectangle.mConstraintXDim?.Name + " Y=" + rectangle.mConstraintYDim?.Name + " Depth=" + depth?.Name
                    + " by " + string.Join(",", rectangle.mConstraintYDim.mPropertiesForConstraint.SelectMany(x => x.RelatedResourceObjects).OfType<IfcProperty>().Select(x => x.Name)) + "]";
            }
            yield return line;
        }
    }

    [Fact]
    public void StepAndJsonGiveTheSameLibrary()
    {
        List<string> step = Summary(new DatabaseIfc(Sample("library.ifc"))).ToList();
        List<string> json = new List<string>();
        foreach (string file in Directory.GetFiles(Sample("items")).OrderBy(x => x))
        {
            DatabaseIfc db = new DatabaseIfc();
            db.ReadJSON(JObject.Parse(File.ReadAllText(file)));
            json.AddRange(Summary(db));
        }
        // The STEP library holds five types and the JSON files three, and every JSON line must
        // also appear among the STEP lines.
        Assert.Equal(5, step.Count);
        Assert.Equal(3, json.Count);
        Assert.All(json, line => Assert.Contains(line, step));
        Assert.Contains("IfcWallType Sample Wall 200 layers[Brick:100,Insulation:50,Block:50] props[]", json);
        Assert.Contains("IfcPumpType Sample Pump layers[] props[Width=400,Height=600,Length=300,Manufacturer=Sample Pumps] solid[400x600x300 X=Width Y=Height Depth=Length by Height]", json);

        // An IFC XML depth reads alike where the decimal separator is a comma.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as its decimal separator, so 1.5 is only expected if
        // ParseXml parses without the current culture. The finally block puts the process-wide
        // culture back.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(@"<IfcExtrudedAreaSolid Depth=""1.5""/>");
            IfcExtrudedAreaSolid solid = new IfcExtrudedAreaSolid();
            solid.ParseXml(xml.DocumentElement);
            Assert.Equal(1.5, solid.Depth);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UnknownEntitiesAreSkippedAndLinksResolveLate()
    {
        DatabaseIfc db = new DatabaseIfc();
        // Set 2 refers to entity 3 before 3 is read, so that link must resolve after reading ends,
        // and the unknown type with id 5 is left out.
        db.ReadJSON(JObject.Parse(@"{""data"": [
            { ""type"": ""IfcSomethingElse"", ""id"": 5, ""Name"": ""x"" },
            { ""type"": ""IfcPropertySet"", ""id"": 2, ""Name"": ""P"", ""HasProperties"": [ { ""href"": 3 } ] },
            { ""type"": ""IfcPropertyEnumeratedValue"", ""id"": 3, ""Name"": ""Kind"", ""EnumerationValues"": [ { ""type"": ""IfcLabel"", ""value"": ""A"" }, { ""type"": ""IfcReal"", ""value"": 2.5 } ] } ] }"));
        Assert.Null(db[5]);
        // The lower-case "kind" finds "Kind", so the property lookup ignores case.
        IfcPropertyEnumeratedValue kind = (IfcPropertyEnumeratedValue)((IfcPropertySet)db[2]).FindProperty("kind");
        Assert.Equal(new object[] { "A", 2.5 }, kind.EnumerationValues.Select(x => x.Value).ToArray());
        // Numeric enumeration values keep their own IfcReal type instead of becoming labels.
        Assert.IsType<IfcReal>(kind.EnumerationValues.Last());
    }

    [Fact]
    public void GuidsEncodeToIfcGlobalIds()
    {
        // Each global id has 22 characters, and the first of them carries only the top 2 of the
        // 128 bits. All ones therefore give 3 there, a first byte of 0x40 gives 1, and the lowest
        // bit shows only in the last character.
        Assert.Equal("0000000000000000000000", ParserIfc.EncodeGuid(Guid.Empty));
        Assert.Equal("3$$$$$$$$$$$$$$$$$$$$$", ParserIfc.EncodeGuid(new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff")));
        Assert.Equal("0000000000000000000001", ParserIfc.EncodeGuid(new Guid("00000000-0000-0000-0000-000000000001")));
        Assert.Equal("1000000000000000000000", ParserIfc.EncodeGuid(new Guid("40000000-0000-0000-0000-000000000000")));
    }
}
