/*
 * Imports type definitions from an IFC project library file into the active Revit project, either
 * as layered system types or as generated loadable families. Execute asks for a file and hands the
 * parsed database to LoadTypeProductsIntoDocument. That method skips names already used by wall,
 * ceiling, roof or floor types. It sends wall, slab, roof and covering types to
 * ApplyTypeToDocument, and passes every other type through GenerateRFA and a family load. When the
 * library holds exactly one type, the new type is also applied: selected elements of the matching
 * kind switch to it with a snapshot of their parameter values written back, or, with nothing
 * selected, Revit is asked to start placing it. SymbolNameInfo supplies the names used for both
 * duplicate matching and creation.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using System.Linq;

using ZenviNia.Ifc;
using static DALSALIO.draviRix;

using RevitDB = Autodesk.Revit.DB;

using Rhino.Geometry;


namespace VERTEX_REVIT_Addin
{
    /// <summary>
    /// Manual transaction mode is needed because each method below opens, commits or rolls back its
    /// own Transaction on the active project.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UpdateSymbolFromFile : IExternalCommand
    {
        /// <summary>
        /// The dialog accepts only existing files and filters on the IFC extension. Closing it any
        /// way other than OK returns Cancelled with the document untouched. Otherwise the chosen
        /// file is parsed into a DatabaseIfc and loaded with setType true and the system temp
        /// folder as target folder.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            const string filetypes = "IFC Files (*.ifc)|*.ifc";
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog() { CheckFileExists = true };
                openFileDialog.Filter = filetypes;
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return Result.Cancelled;
                return LoadTypeProductsIntoDocument(new DatabaseIfc(openFileDialog.FileName), commandData.Application, ref message, true,  System.IO.Path.GetTempPath());
        }



        /// <summary>
        /// Creates or updates a Revit system type from a layered IFC type inside one transaction
        /// and, when setType is true, applies it. Dispatch order is slab, wall, covering, roof. A
        /// branch whose MaterialSelect is not an IfcMaterialLayerSet falls through to the final
        /// rollback with the unsupported-type message, as does any other type. Only the slab and
        /// wall branches retype selected elements; the covering and roof branches commit and may
        /// request placement.
        /// </summary>
        internal static Result ApplyTypeToDocument(IfcTypeProduct typeProduct, UIApplication app, ref string message, bool setType)
        {
            // Read before the transaction starts; only the slab and wall branches and the
            // placement checks use it.
            ICollection<ElementId> selectedIds = app.ActiveUIDocument.Selection.GetElementIds() ;
            string familyName = new SymbolNameInfo(typeProduct).PrimaryName;
            Document document = app.ActiveUIDocument.Document;
            // Rejected before any transaction is opened, so nothing needs rolling back on this
            // path.
            if (document.IsFamilyDocument) {
                message = "Tool does not work in family documents";
                return Result.Failed;
            }

            IfcWallType wallType = typeProduct as IfcWallType;
            IfcSlabType slabType = typeProduct as IfcSlabType;
            IfcRoofType roofType = typeProduct as IfcRoofType;
            IfcCoveringType coveringType = typeProduct as IfcCoveringType;
            // The failures preprocessor is attached before Start so it covers every change made in
            // this transaction.
            Transaction transaction = new Transaction(document, "update family");
            FailureHandlingOptions failOp = transaction.GetFailureHandlingOptions();
            failOp.SetFailuresPreprocessor(new DALSALIO.WarningSwallower());
            transaction.SetFailureHandlingOptions(failOp);
            transaction.Start();

            if (slabType != null)
            {

                // A null result from CreateFloorType counts as failure: the transaction is rolled
                // back and the message suggests the type is in use.
                IfcMaterialLayerSet layerSet = slabType.MaterialSelect as IfcMaterialLayerSet;
                if (layerSet != null)
                {
                    FloorType f1 = layerSet.CreateFloorType(document, familyName, slabType.PredefinedType, slabType, true);
                    if (f1 == null)
                    {
                        message += "Failed to update the type " + typeProduct.Name + ".  Is the selected type being used?";
                        transaction.RollBack();
                        return Result.Failed;
                    }
                    // With setType false, which LoadTypeProductsIntoDocument passes when the
                    // library holds several types, the floor type is committed without touching
                    // the selection or requesting placement.
                    if (!setType)
                    {
                        document.Regenerate();
                        transaction.Commit();
                        return Result.Succeeded;
                    }
                    // Selected elements that are not Floors are skipped. For each floor, every
                    // parameter with a storage type is snapshotted before the type change so that
                    // values the swap alters can be written back afterwards. If either step
                    // throws, the element id is logged and the loop moves on, so one element does
                    // not abort the whole transaction.
                    if (selectedIds.Count > 0)
                    {
                        foreach (ElementId ei in selectedIds)
                        {
                            Floor floor = document.GetElement(ei) as Floor;
                            if (floor == null)
                                continue;
                            List<ParameterSnapshot> snapshots = new List<ParameterSnapshot>();
                            foreach (RevitDB.Parameter p1 in floor.Parameters)
                            {
                                // Parameters with StorageType.None hold no value, so no snapshot
                                // is attempted for them.
                                if (p1.StorageType == StorageType.None)
                                    continue;
                                ParameterSnapshot snapshot = ParameterSnapshot.TryCreate(p1);
                                if (snapshot != null)
                                    snapshots.Add(snapshot);
                            }

                            try
                            {
                                floor.FloorType = f1;
                                foreach (ParameterSnapshot snapshot in snapshots)
                                    snapshot.ApplyToElement(floor);
                            }
                            catch (Exception)
                            {
                                logError("type exchange error.  Element with id = " + ei);
                            }

                        }
                    }
                    document.Regenerate();
                    transaction.Commit();
                    // setType is already known to be true here, so only an empty selection decides
                    // whether placement is requested. The request is posted after Commit, and any
                    // exception from it is swallowed, so a failed request still leaves the
                    // committed type in place.
                    if (setType && selectedIds.Count == 0)
                    {
                        try
                        {
                            app.ActiveUIDocument.PostRequestForElementTypePlacement(f1);
                        }
                        catch (Exception)
                        { }
                    }
                    return Result.Succeeded;
                }
            }
            else if (wallType != null)
            {
                // Same flow as the slab branch, applied to Wall elements through WallType; the
                // failure text comes from StringLookup instead of a literal.
                IfcMaterialLayerSet layerSet = wallType.MaterialSelect as IfcMaterialLayerSet;
                if (layerSet != null)
                {
                    WallType w1 = layerSet.CreateWallType(document, familyName, wallType, true);
                    if (w1 == null)
                    {
                        message += StringLookup.LookupString(7018) + typeProduct.Name + ".  Is the selected type being used?";
                        transaction.RollBack();
                        return Result.Failed;
                    }
                    if (!setType)
                    {
                        document.Regenerate();
                        transaction.Commit();
                        return Result.Succeeded;
                    }
                    if (selectedIds.Count > 0)
                    {
                        foreach (ElementId ei in selectedIds)
                        {
                            Wall wall = document.GetElement(ei) as Wall;
                            if (wall == null)
                                continue;
                            List<ParameterSnapshot> snapshots = new List<ParameterSnapshot>();
                            foreach (RevitDB.Parameter p1 in wall.Parameters)
                            {
                                if (p1.StorageType == StorageType.None)
                                    continue;
                                ParameterSnapshot snapshot = ParameterSnapshot.TryCreate(p1);
                                if (snapshot != null)
                                    snapshots.Add(snapshot);
                            }

                            try
                            {
                                // WallType is reassigned first and the snapshots are applied after
                                // it, in the same order as for floors.
                                wall.WallType = w1;
                                foreach (ParameterSnapshot snapshot in snapshots)
                                    snapshot.ApplyToElement(wall);
                            }
                            catch (Exception)
                            {
                                logError(StringLookup.LookupString(7045) + ei);
                            }

                        }
                    }
                    document.Regenerate();
                    transaction.Commit();
                    if (setType && selectedIds.Count == 0)
                    {
                        try
                        {
                            app.ActiveUIDocument.PostRequestForElementTypePlacement(w1);
                        }
                        catch (Exception)
                        { }
                    }
                    return Result.Succeeded;
                }
            }
            else if (coveringType != null && coveringType.PredefinedType == IfcCoveringTypeEnum.NOTDEFINED)
            {
                // Only coverings whose predefined type is NOTDEFINED reach this branch. Other
                // covering types end in the unsupported-type rollback, even though IsLayeredType
                // accepts them. The ceiling type is created or updated, but selected elements are
                // never retyped.
                IfcMaterialLayerSet layerSet = coveringType.MaterialSelect as IfcMaterialLayerSet;
                if (layerSet != null)
                {
                    CeilingType c1 = layerSet.CreateCeilingType(document, familyName, coveringType, true);
                    if (c1 == null)
                    {
                        message += StringLookup.LookupString(7075) + typeProduct.Name + ".  Is the selected type being used?";
                        transaction.RollBack();
                        return Result.Failed;
                    }
                    document.Regenerate();
                    transaction.Commit();
                    // Unlike the slab and wall branches, setType is checked only here, so with
                    // setType false the ceiling type is committed and nothing is posted.
                    if (setType && selectedIds.Count == 0)
                    {
                        try
                        {
                            app.ActiveUIDocument.PostRequestForElementTypePlacement(c1);
                        }
                        catch (Exception)
                        { }
                    }
                    return Result.Succeeded;
                }
            }
            else if (roofType != null)
            {
                // Roof types follow the ceiling flow: create or update, commit, and, with setType
                // true and no selection, request placement. Selected roofs are left as they are.
                IfcMaterialLayerSet layerSet = roofType.MaterialSelect as IfcMaterialLayerSet;
                if (layerSet != null)
                {
                    RoofType r1 = layerSet.CreateRoofType(document, familyName, roofType, true);
                    if (r1 == null)
                    {
                        message += StringLookup.LookupString(7107) + typeProduct.Name + ".  Is the selected type being used?";
                        transaction.RollBack();
                        return Result.Failed;
                    }
                    document.Regenerate();
                    transaction.Commit();
                    if (setType && selectedIds.Count == 0)
                    {
                        try
                        {
                            app.ActiveUIDocument.PostRequestForElementTypePlacement(r1);
                        }
                        catch (Exception)
                        { }
                    }
                    return Result.Succeeded;
                }
            }
            // Reached for any type outside the four branches, for a covering whose predefined type
            // is not NOTDEFINED, or for a branch whose material is not a layer set. The open
            // transaction is rolled back and Failed is returned.
            transaction.RollBack();
            message += "Unsupported type, " + typeProduct.Name;
            return Result.Failed;

        }

        /// <summary>
        /// True for wall, slab, roof and covering types of any predefined type.
        /// LoadTypeProductsIntoDocument uses it to choose between ApplyTypeToDocument and family
        /// generation.
        /// </summary>
        internal static bool IsLayeredType(IfcTypeProduct typeProduct)
        {
            return typeProduct as IfcWallType != null || typeProduct as IfcSlabType != null || typeProduct as IfcRoofType != null || typeProduct as IfcCoveringType != null;
        }

        /// <summary>
        /// Builds a family document for a non-layered type from its representation maps and returns
        /// the planned file path, or null when it has no maps. The category defaults to mechanical
        /// equipment.
        /// </summary>
        public static string GenerateRFA(IfcTypeProduct typeProduct, Autodesk.Revit.ApplicationServices.Application app, ref string message, string targetFolder)
        {
            List<IfcRepresentationMap> maps = typeProduct.RepresentationMaps.ToList();
            IfcAirTerminalType airTerminalType = typeProduct as IfcAirTerminalType;
            IfcSpaceHeaterType spaceHeaterType = typeProduct as IfcSpaceHeaterType;
            IfcValveType valveType = typeProduct as IfcValveType;
            IfcLightFixtureType lightFixtureType = typeProduct as IfcLightFixtureType;
            IfcBoilerType boilerType = typeProduct as IfcBoilerType;
            IfcPumpType pumpType = typeProduct as IfcPumpType;
            IfcPipeFittingType pipeFittingType = typeProduct as IfcPipeFittingType;

            // Category precedence is air terminal, then valve or pump, then light fixture, then
            // pipe fitting. Boilers, space heaters and all other types stay mechanical equipment.
            BuiltInCategory bic = BuiltInCategory.OST_MechanicalEquipment;
            if (airTerminalType != null)
                bic = BuiltInCategory.OST_DuctTerminal;
            else if (valveType != null || pumpType != null)
                bic = BuiltInCategory.OST_PipeAccessory;
            else if (lightFixtureType != null)
                bic = BuiltInCategory.OST_LightingFixtures;
            else if (pipeFittingType != null)
                bic = BuiltInCategory.OST_PipeFitting;

            string templateFile = StringLookup.LookupString(7156);
            // The transform starts as a uniform scale about the origin by ScaleSI / FeetToMetre.
            // With ScaleSI set to 0.001 by LoadTypeProductsIntoDocument, 1000 model units become 1
            // / FeetToMetre units. Because the scale is uniform about the origin, composing the
            // mirror or change of basis below with it gives the same result in either order.
            Rhino.Geometry.Transform t = Rhino.Geometry.Transform.Scale(Point3d.Origin, typeProduct.Database.ScaleSI / IfcUnitAssignment.FeetToMetre);
            SymbolNameInfo nameInfo = new SymbolNameInfo(typeProduct);
            // Air terminals and light fixtures use an alternate template and are mirrored in the
            // WorldXY plane, which negates every Z coordinate.
            if (airTerminalType != null || lightFixtureType != null)
            {
                templateFile = StringLookup.LookupString(5139);
                t *= Rhino.Geometry.Transform.Mirror(Rhino.Geometry.Plane.WorldXY);
            }
            else if (boilerType != null)
            {
                // A boiler switches to the same alternate template only when it has the looked-up
                // single-value property. Its geometry is then re-expressed through a change of
                // basis between the plane with axes X and -Z (normal +Y) and WorldXY.
                if (boilerType.FindProperty(StringLookup.LookupString(5175)) is IfcPropertySingleValue)
                {
                    templateFile = StringLookup.LookupString(5139);
                    t *= Rhino.Geometry.Transform.ChangeBasis(new Rhino.Geometry.Plane(Point3d.Origin, Vector3d.XAxis, -Vector3d.ZAxis), Rhino.Geometry.Plane.WorldXY);
                }
            }
            else if (spaceHeaterType != null)
            {
                // Space heaters keep the default template unless a property set whose name matches
                // case-insensitively holds the enumerated property with a matching value. There is
                // no break, so every set and value is scanned and any match selects the other
                // template.
                foreach (IfcPropertySetDefinition definition in spaceHeaterType.HasPropertySets)
                {
                    IfcPropertySet propertySet = definition as IfcPropertySet;
                    if (propertySet != null && string.Compare(propertySet.Name, StringLookup.LookupString(5182), true) == 0)
                    {
                        IfcPropertyEnumeratedValue enumeratedValue = propertySet.FindProperty(StringLookup.LookupString(5211)) as IfcPropertyEnumeratedValue;
                        if (enumeratedValue != null)
                        {
                            foreach (IfcValue value in enumeratedValue.EnumerationValues)
                            {
                                if (string.Compare(value.Value.ToString(), StringLookup.LookupString(5221), true) == 0)
                                    templateFile = StringLookup.LookupString(5224);
                            }
                        }
                    }
                }
            }

            string categoryName = "";
            // Air terminals are generated face-based; every other type is generated as an instance
            // family. categoryName stays empty when passed to setFamilyCategory.
            IfcRepresentation.RevitFamilyType fType = airTerminalType == null ? IfcRepresentation.RevitFamilyType.Instance : IfcRepresentation.RevitFamilyType.FaceBased;
            // An empty map list is logged and no family is made for that type.
            if (maps.Count == 0)
            {
                logError(StringLookup.LookupString(5260));
                return null;
            }
            string symbolName = nameInfo.PrimaryName;
            // templateName is a folder under the common application data folder. The chosen
            // templateFile is combined with it to create the family document, and the folder
            // itself also goes to the generation options.
            string templateName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), StringLookup.LookupString(6448), StringLookup.LookupString(5289));
            // familyName is the path genFileName builds in targetFolder from the symbol name plus
            // a looked-up suffix. It also names the transaction and is the value the caller loads
            // the family from.
            string familyName = IfcTypeProduct.genFileName(targetFolder, symbolName + StringLookup.LookupString(5303));
            Document document = app.NewFamilyDocument(System.IO.Path.Combine(templateName, templateFile));
            Transaction transaction = new Transaction(document, familyName);
            transaction.Start();
            // Here the preprocessor is attached just after Start rather than before, which still
            // puts it in place before any geometry is generated.
            FailureHandlingOptions failOp = transaction.GetFailureHandlingOptions();
            failOp.SetFailuresPreprocessor(new DALSALIO.WarningSwallower());
            transaction.SetFailureHandlingOptions(failOp);

            // The options object carries state across the calls below, including
            // mLinkedParameters, which finishFamily receives at the end.
            BaseClassIfc.RevitGenerateFamilyOptions options = new BaseClassIfc.RevitGenerateFamilyOptions(document, fType, templateName);
            BaseClassIfc.RevitFamilyDocument documentFamily = new BaseClassIfc.RevitFamilyDocument(options, transaction, familyName, nameInfo.PrimaryName, typeProduct);
            if (document != null)
            {
                // The family document is first initialised and given its type parameters and
                // category. Then every map adds geometry with the same transform, the first map's
                // representation finalises the family, and finishFamily completes it with the
                // linked parameters.
                typeProduct.initFamilyDoc(document);
                typeProduct.generateTypeParameters(document, nameInfo.PrimaryName, true);
                setFamilyCategory(document, bic, categoryName);
                foreach (IfcRepresentationMap map in maps)
                    map.setFamily(typeProduct, t, options);
                maps[0].MappedRepresentation.FinalizeFamily(document, t, typeProduct);
                typeProduct.finishFamily(null, documentFamily, t, options.mLinkedParameters);
            }
            return familyName;
        }


        /// <summary>
        /// Returns the RelatingProduct of the first IfcRelAssignsToProduct whose related product is
        /// a type product. When none qualifies, including when the type has no assignments, the
        /// input type itself is returned.
        /// </summary>
        internal static IfcTypeProduct FindRelatingTypeProduct(IfcTypeProduct typeProduct)
        {
            List<IfcRelAssigns> relations = typeProduct.HasAssignments.ToList() ;
            foreach( IfcRelAssigns ara in relations) {
                IfcRelAssignsToProduct rap = ara as IfcRelAssignsToProduct;
                if( rap != null) {
                    IfcTypeProduct tp = rap.RelatingProduct as IfcTypeProduct;
                    if( tp != null)
                        return tp;
                }
            }
            return typeProduct;
        }

        /// <summary>
        /// Imports every IfcTypeProduct declared by the database's project library. Without a
        /// library context it returns Cancelled and changes nothing. Whether new types are applied
        /// to the selection or offered for placement depends on the library holding exactly one
        /// type, which is passed on as setType. Succeeded is returned only from the single-type
        /// family path after a successful load; every other completed run returns Cancelled.
        /// </summary>
        internal static Result LoadTypeProductsIntoDocument(DatabaseIfc database, UIApplication app, ref string message, bool setType, string targetFolder)
        {
            // mLog is reset to empty at the start of each run, and the scale is fixed at 0.001
            // before any type geometry is read.
            mLog = "";
            database.ScaleSI = 0.001;
            IfcProjectLibrary library = database.Context as IfcProjectLibrary;
            if (library == null)
                return Result.Cancelled;
            List<IfcTypeProduct> typeProducts = library.DeclaredTypes.OfType<IfcTypeProduct>().ToList();
            if (typeProducts.Count == 0)
            {
                logError(StringLookup.LookupString(5306));
                return Result.Failed;
            }
            Document document = app.ActiveUIDocument.Document;
            List<string> existingNames = new List<string>();
            string duplicates = "";
            // Only these four system type classes are gathered for the duplicate check below.
            foreach (Element element in new FilteredElementCollector(document).OfClass(typeof(WallType)))
            {
                WallType wallType = element as WallType;
                existingNames.Add(wallType.Name);
            }
            foreach (Element element in new FilteredElementCollector(document).OfClass(typeof(CeilingType)))
            {
                CeilingType ceilingType = element as CeilingType;
                existingNames.Add(ceilingType.Name);
            }
            foreach (Element element in new FilteredElementCollector(document).OfClass(typeof(RoofType)))
            {
                RoofType roofType = element as RoofType;
                existingNames.Add(roofType.Name);
            }
            foreach (Element element in new FilteredElementCollector(document).OfClass(typeof(FloorType)))
            {
                FloorType floorType = element as FloorType;
                existingNames.Add(floorType.Name);
            }
            // Matching uses List.Contains, so it is exact and case-sensitive, and it ignores
            // kinds: a pump type named like an existing wall type is still skipped. Duplicates
            // accumulate with a looked-up separator and are shown together after the loop. The
            // Result of ApplyTypeToDocument is not checked; its failure text accumulates only in
            // message.
            foreach (IfcTypeProduct typeProduct in typeProducts)
            {
                string name = new SymbolNameInfo(typeProduct).PrimaryName;
                if (existingNames.Contains(name))
                    duplicates = duplicates + StringLookup.LookupString(5335) + name;
                else if (IsLayeredType(typeProduct))
                    ApplyTypeToDocument(typeProduct, app, ref message, typeProducts.Count == 1);
                else
                {
                    // Other types are generated as families in the system temp folder and loaded
                    // into the active project in their own transaction. A null path means the type
                    // had no representation maps, so it is skipped.
                    string familyName = new SymbolNameInfo(typeProduct).PrimaryName;
                    string rfaFile = GenerateRFA(typeProduct, app.Application, ref message, System.IO.Path.GetTempPath());
                    if (rfaFile == null)
                        continue;
                    FamilySymbol symbol = null;
                    Transaction transaction = new Transaction(document, "update family");
                    FailureHandlingOptions failOp = transaction.GetFailureHandlingOptions();
                    failOp.SetFailuresPreprocessor(new DALSALIO.WarningSwallower());
                    transaction.SetFailureHandlingOptions(failOp);
                    transaction.Start();
                    // LoadFamilySymbol loads only the symbol named familyName from the generated
                    // file. A false return rolls back; a true return with no symbol is logged and
                    // rolled back.
                    if (document.LoadFamilySymbol(rfaFile, familyName, new SilentFamilyLoadOptions(), out symbol))
                    {
                        if (symbol == null)
                        {
                            transaction.RollBack();
                            logError(StringLookup.LookupString(5333));
                            continue;
                        }
                        // With a single type, the loaded symbol is applied. Selected
                        // FamilyInstances get it with their parameter snapshots reapplied, other
                        // selected elements are skipped, and with no selection placement is
                        // requested after Commit. With several types, each load is committed and
                        // the loop continues.
                        if (typeProducts.Count == 1)
                        {
                            ICollection<ElementId> selectedIds = app.ActiveUIDocument.Selection.GetElementIds();
                            if (selectedIds.Count > 0)
                            {
                                foreach (ElementId ei in selectedIds)
                                {
                                    Element element = document.GetElement(ei);
                                    FamilyInstance instance = element as FamilyInstance;
                                    if (instance == null)
                                        continue;
                                    List<ParameterSnapshot> snapshots = new List<ParameterSnapshot>();
                                    foreach (RevitDB.Parameter p1 in element.Parameters)
                                    {
                                        if (p1.StorageType == StorageType.None)
                                            continue;
                                        ParameterSnapshot snapshot = ParameterSnapshot.TryCreate(p1);
                                        if (snapshot != null)
                                            snapshots.Add(snapshot);
                                    }
                                    try
                                    {
                                        instance.Symbol = symbol;
                                        foreach (ParameterSnapshot snapshot in snapshots)
                                            snapshot.ApplyToElement(element);
                                    }
                                    catch (Exception)
                                    {
                                        logError(StringLookup.LookupString(5363) + ei);
                                    }
                                }
                                document.Regenerate();
                                transaction.Commit();
                            }
                            else
                            {
                                document.Regenerate();
                                transaction.Commit();
                                try
                                {
                                    app.ActiveUIDocument.PostRequestForElementTypePlacement(symbol);
                                }
                                catch (Exception)
                                { }
                            }
                            // Returning here skips the duplicates message, which is necessarily
                            // empty because the only type in the library was not a duplicate.
                            return Result.Succeeded;
                        }
                        transaction.Commit();
                    }
                    else
                        transaction.RollBack();
                }
            }
            // Cancelled is returned whether or not any type was imported.
            if (duplicates != "")
                System.Windows.Forms.MessageBox.Show(StringLookup.LookupString(5390) + duplicates);
            return Result.Cancelled;
        }

        /// <summary>
        /// Builds the display name from the type's Name. When Name is null or empty, it falls back
        /// to two properties joined by a separator, using a default for each property that is
        /// missing or has no value. SecondaryName is always built from its two properties.
        /// </summary>
        internal class SymbolNameInfo
        {
            internal string PrimaryName { get; set; } = "";
            internal string SecondaryName { get; set; } = "";

            /// <summary>
            /// All four properties are looked up first; one that is absent or not a single value is
            /// null here. For example, with an empty Name, a first property whose nominal value is
            /// 600 and no second property, PrimaryName is 600, then the separator string, then the
            /// second default. SecondaryName ignores Name entirely.
            /// </summary>
            internal SymbolNameInfo(IfcTypeProduct typeProduct)
            {
                IfcPropertySingleValue primaryFirst = typeProduct.FindProperty(StringLookup.LookupString(5462)) as IfcPropertySingleValue;
                IfcPropertySingleValue primarySecond = typeProduct.FindProperty(StringLookup.LookupString(5479)) as IfcPropertySingleValue;
                IfcPropertySingleValue secondaryFirst = typeProduct.FindProperty(StringLookup.LookupString(5484)) as IfcPropertySingleValue;
                IfcPropertySingleValue secondarySecond = typeProduct.FindProperty(StringLookup.LookupString(5503)) as IfcPropertySingleValue;
                PrimaryName = typeProduct.Name;
                if (string.IsNullOrEmpty(PrimaryName))
                    PrimaryName = (primaryFirst?.NominalValue == null ? StringLookup.LookupString(5513) : primaryFirst.NominalValue.Value.ToString()) + StringLookup.LookupString(5522) + (primarySecond?.NominalValue == null ? StringLookup.LookupString(5520) : primarySecond.NominalValue.Value.ToString());
                SecondaryName = (secondaryFirst?.NominalValue == null ? StringLookup.LookupString(5541) : secondaryFirst.NominalValue.Value.ToString()) + StringLookup.LookupString(5522) + (secondarySecond?.NominalValue == null ? StringLookup.LookupString(5549) : secondarySecond.NominalValue.Value.ToString());
            }
        }
    }
}
