/*
 * Helpers for a Revit add-in that works with Rhino geometry. They log messages, write text into
 * Revit's status bar, and add project parameters through a throwaway shared-parameter file. They
 * also find elements, reference planes, views and faces, and build Revit lines, arcs, planes,
 * sketch planes and model curves from Rhino points, vectors and planes. The only shared state is
 * the static mLog string, which logError appends to. Conversions copy X, Y and Z one by one
 * between the Rhino and Revit types, and most searches return their first match or null. Creating
 * parameters, sketch planes, model curves and subcategories changes the document, which Revit
 * allows only inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Vector3d = Rhino.Geometry.Vector3d;
using Point3d = Rhino.Geometry.Point3d;
using ZenviNia.Ifc;
namespace DALSALIO
{
    public static class draviRix
    {
        /// <summary>
        /// Win32 call that replaces a window's text; with CharSet.Auto the Unicode form is used on
        /// current Windows.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SetWindowText(IntPtr hWnd, string lpString);
        /// <summary>
        /// Win32 search for a child window by class name and title, starting after hwndChildAfter
        /// (zero means from the first child).
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Collects every message passed to logError, one per line ending in CRLF; nothing in this
        /// class clears it, so it grows for the life of the process.
        /// </summary>
        public static string mLog = "";
        public static void logError(string msg)
        {
            mLog += msg + "\r\n";
        }
        /// <summary>
        /// Nothing happens when no Revit process exists or its main window has no matching child.
        /// With several Revit processes, whichever one GetProcessesByName lists first is used.
        /// </summary>
        public static void setStatus(string msg)
        {
            Process[] revitProcesses = Process.GetProcessesByName("Revit");
            if (revitProcesses.Length > 0)
            {
                // Searches only the direct children of Revit's main window for the first one of
                // the common-controls status bar class.
                IntPtr hwndStatus = FindWindowEx(revitProcesses[0].MainWindowHandle, IntPtr.Zero, "msctls_statusbar32", "");
                if (hwndStatus != IntPtr.Zero)
                    SetWindowText(hwndStatus, msg);
            }
        }
        /// <summary>
        /// Wraps a raw window handle so it can be passed wherever WinForms expects an IWin32Window,
        /// such as a dialog owner.
        /// </summary>
        internal class JtWindowHandle : System.Windows.Forms.IWin32Window
        {
            IntPtr _hwnd;
            public JtWindowHandle(IntPtr h)
            {
                // Debug.Assert runs only in debug builds; a release build stores a zero handle
                // without complaint.
                Debug.Assert(IntPtr.Zero != h, "expected non-null window handle");
                _hwnd = h;
            }
            public IntPtr Handle { get { return _hwnd; } }
        }
        /// <summary>
        /// Each read builds a new wrapper around the current Revit application window handle.
        /// </summary>
        internal static IWin32Window WindowHandle
        {
            get
            {
                return new JtWindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            }
        }
        /// <summary>
        /// Exits at once if the project information element already has a parameter with this name.
        /// Otherwise it creates a definition in a fresh temporary shared-parameter file. It then
        /// restores the user's file setting and binds the definition to the given categories as an
        /// instance or type parameter under the given group.
        /// </summary>
        public static void RawCreateProjectParameter(Document doc, string name, Autodesk.Revit.DB.ParameterType type, bool visible, Autodesk.Revit.DB.CategorySet cats, Autodesk.Revit.DB.BuiltInParameterGroup group, bool inst)
        {
            Element projectInfo = (new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation)).FirstElement();
            Parameter param = GetParameter(projectInfo, name);
            if (param != null)
                return;
            // Adds the Project Information category to the caller's own set, so that set is
            // changed after the call.
            cats.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation));
            string fileName = doc.Application.SharedParametersFilename;
            // A new ".txt" path in the temp folder, created empty here, is the one Revit opens.
            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            using (System.IO.File.Create(tempFile)) { }

            // Pointing Revit at the empty temporary file keeps the new definition out of the
            // user's real shared-parameter file.
            doc.Application.SharedParametersFilename = tempFile;
            var tempDefinitionGroupName = "TemporaryDefintionGroup";
            var defFile = doc.Application.OpenSharedParameterFile();
            DefinitionGroup defGroup = defFile.Groups.get_Item(tempDefinitionGroupName);
            // A freshly created empty file has no groups, so the group is created here on a second
            // handle from OpenSharedParameterFile.
            if (defGroup == null)
                defGroup = doc.Application.OpenSharedParameterFile().Groups.Create(tempDefinitionGroupName);
            if (defGroup.Definitions.get_Item(name) == null)
            {
                ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(name, type);
                opt.Visible = visible;
                ExternalDefinition def = defGroup.Definitions.Create(opt) as ExternalDefinition;
                // The original shared-parameter file name is restored right after the definition
                // exists, before the temporary file is deleted and the binding is made.
                doc.Application.SharedParametersFilename = fileName;
                File.Delete(tempFile);

                Autodesk.Revit.DB.Binding binding = null;
                if (inst)
                    binding = doc.Application.Create.NewInstanceBinding(cats);
                else
                    binding = doc.Application.Create.NewTypeBinding(cats);
                // The binding map comes from the document active in the UI, which is the same as
                // doc only when doc is that active document.
                BindingMap map = new UIApplication(doc.Application).ActiveUIDocument.Document.ParameterBindings;
                map.Insert(def, binding, group);
            }
        }
        /// <summary>
        /// Ignores any category named "Lines", compared without regard to case, and passes the name
        /// through IfcRoot.makeCompliant first. An existing binding with the same name, parameter
        /// type and binding kind is widened to include cat. Otherwise a new definition is made
        /// through a temporary shared-parameter file, as in the overload above. Example: an
        /// instance parameter "Width" bound to Walls, called with Doors and inst true, ends bound
        /// to Walls and Doors.
        /// </summary>
        public static void RawCreateProjectParameter(Document doc, string parameterName, Autodesk.Revit.DB.ParameterType type, bool visible, Autodesk.Revit.DB.Category cat, Autodesk.Revit.DB.BuiltInParameterGroup group, bool inst)
        {
            if (string.Compare(cat.Name, "Lines", true) == 0)
                return;
            string name = IfcRoot.makeCompliant(parameterName);
            BindingMap map = new UIApplication(doc.Application).ActiveUIDocument.Document.ParameterBindings;
            DefinitionBindingMapIterator it = map.ForwardIterator();
            while (it.MoveNext())
            {
                Definition definition = it.Key;
                // The name comparison is case-sensitive, so "width" and "Width" count as different
                // definitions.
                if (string.Compare(name, definition.Name) == 0)
                {
                    // A same-named definition with another parameter type or binding kind is
                    // skipped; if nothing else matches, the loop ends and the creation path below
                    // runs.
                    if (definition.ParameterType != type)
                        continue;
                    else if (inst && it.Current.GetType() != typeof(InstanceBinding))
                        continue;
                    else if (!inst && it.Current.GetType() != typeof(TypeBinding))
                        continue;
                    else
                    {
                        ElementBinding eb = (ElementBinding)it.Current;
                        // The existing categories are copied into a new set and cat is added, then
                        // a binding of the same kind replaces the old one through ReInsert.
                        CategorySet cs = doc.Application.Create.NewCategorySet();
                        foreach (Category c in eb.Categories)
                            cs.Insert(c);
                        cs.Insert(cat);
                        if (inst)
                            eb = doc.Application.Create.NewInstanceBinding(cs);
                        else
                            eb = doc.Application.Create.NewTypeBinding(cs);
                        map.ReInsert(definition, eb);
                        return;
                    }
                }
            }
            // Reached only when no compatible binding exists; the new binding covers just this one
            // category.
            CategorySet cats = doc.Application.Create.NewCategorySet();
            cats.Insert(cat);
            string fileName = doc.Application.SharedParametersFilename;
            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            using (System.IO.File.Create(tempFile)) { }

            // As in the other overload, the temporary file is swapped in so the user's
            // shared-parameter file is not touched, and the original name is restored once the
            // definition is created.
            doc.Application.SharedParametersFilename = tempFile;
            string tempDefinitionGroupName = "TemporaryDefinitionGroup";
            DefinitionFile defFile = doc.Application.OpenSharedParameterFile();
            DefinitionGroup defGroup = defFile.Groups.get_Item(tempDefinitionGroupName);
            if (defGroup == null)
                defGroup = doc.Application.OpenSharedParameterFile().Groups.Create(tempDefinitionGroupName);
            if (defGroup.Definitions.get_Item(name) == null)
            {
                ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(name, type);
                opt.Visible = visible;
                ExternalDefinition def = defGroup.Definitions.Create(opt) as ExternalDefinition;
                doc.Application.SharedParametersFilename = fileName;
                File.Delete(tempFile);
                Autodesk.Revit.DB.Binding binding = null;
                if (inst)
                    binding = doc.Application.Create.NewInstanceBinding(cats);
                else
                    binding = doc.Application.Create.NewTypeBinding(cats);
                map.Insert(def, binding, group);
            }
        }
        /// <summary>
        /// Views are matched first by their VIEW_NAME parameter, without regard to case. If that
        /// finds nothing, First throws, the exception is caught, and a plain scan compares element
        /// names without regard to case. The final First is outside the try, so when no element
        /// matches, this overload throws InvalidOperationException instead of returning null.
        /// </summary>
        internal static Element findElement(Document doc, BuiltInCategory category, string name)
        {
            FilterRule newNameRule = null;
            if (category == BuiltInCategory.OST_Views)
                newNameRule = new FilterStringRule(new ParameterValueProvider(new ElementId((int)BuiltInParameter.VIEW_NAME)), new FilterStringEquals(),
                    name, false);
            try
            {
                if (newNameRule != null)
                    return new FilteredElementCollector(doc).OfCategory(category).WherePasses(new ElementParameterFilter(newNameRule))
                        .First<Element>();
            }
            catch (Exception) { }
            return (new FilteredElementCollector(doc).OfCategory(category)).First(x => string.Compare(x.Name, name, true) == 0);
        }
        /// <summary>
        /// Matches elements in any category whose IFC_GUID parameter equals, case-sensitively, the
        /// string ParserIfc.EncodeGuid makes from id. Returns the first such element, or null.
        /// </summary>
        internal static Element findElement(Document doc, Guid id)
        {
            ParameterValueProvider param = new ParameterValueProvider(new ElementId((int)BuiltInParameter.IFC_GUID));
            FilterStringRuleEvaluator filter = new FilterStringEquals();
            var fRule = new FilterStringRule(param, filter, ParserIfc.EncodeGuid(id), true);
            var paramFilter = new ElementParameterFilter(fRule);


            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(paramFilter);

            var elements = from element in collector select element;
            var elementList = elements.ToList();
            if (elementList.Count > 0)
                return elementList[0];
            return null;
        }
        /// <summary>
        /// Matches the class exactly through ElementClassFilter and the name case-sensitively with
        /// Equals. Returns the first hit, or null.
        /// </summary>
        internal static Element findElement(Document doc, Type targetType, string targetName)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(new ElementClassFilter(targetType));
            var elements = from element in collector where element.Name.Equals(targetName) select element;
            var elementList = elements.ToList();
            if (elementList.Count > 0)
                return elementList[0];
            return null;
        }
        /// <summary>
        /// Tries to make cat the family's category. If Revit refuses, it creates a subcategory
        /// under the existing family category instead and returns its id. If the category is set,
        /// it returns InvalidElementId when subCat is empty, or else the id of the existing or
        /// newly created subcategory subCat.
        /// </summary>
        public static ElementId setFamilyCategory(Document famDoc, BuiltInCategory cat, string subCat)
        {
            Autodesk.Revit.DB.Category subCategory = null;
            try
            {
                famDoc.OwnerFamily.FamilyCategory = famDoc.Settings.Categories.get_Item(cat);
            }
            catch (Exception)
            {
                string subCategoryName = subCat;
                if (string.IsNullOrEmpty(subCat))
                {
                    // Derives a name from the enum text by dropping its first four characters and
                    // one trailing "s"; for example, OST_Walls gives "Walls" and then "Wall".
                    subCategoryName = cat.ToString().Substring(4);
                    if (subCategoryName.EndsWith("s"))
                        subCategoryName = subCategoryName.Substring(0, subCategoryName.Length - 1);
                }
                subCategory = famDoc.Settings.Categories.NewSubcategory(famDoc.OwnerFamily.FamilyCategory, subCategoryName);
                return subCategory.Id;
            }
            // The subcategory is looked up under the family category; a lookup that throws is
            // swallowed so a missing subcategory is created below.
            if (!string.IsNullOrEmpty(subCat))
            {
                try
                {
                    subCategory = famDoc.OwnerFamily.FamilyCategory.SubCategories.get_Item(subCat);
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(subCat))
                return ElementId.InvalidElementId;
            else if (subCategory == null)
            {
                subCategory = famDoc.Settings.Categories.NewSubcategory(famDoc.OwnerFamily.FamilyCategory, subCat);
                return subCategory.Id;
            }
            return subCategory.Id;
        }
        /// <summary>
        /// Returns the first parameter with this name in the order GetParameters gives them, or
        /// null when there is none.
        /// </summary>
        public static Parameter GetParameter(Element e, string name)
        {
            IList<Parameter> parameters = e.GetParameters(name);
            if ((parameters != null) && (parameters.Count > 0))
                return parameters[0];
            return null;
        }
        internal static Reference GetReference(ReferencePlane plane)
        {
            return plane.GetReference();
        }
        /// <summary>
        /// Name comparison is exact and case-sensitive; returns the first ReferencePlane found, or
        /// null.
        /// </summary>
        internal static ReferencePlane findReferencePlane(Document doc, string targetName)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(new ElementClassFilter(typeof(ReferencePlane)));
            var elements = from element in collector where element.Name.Equals(targetName) select element;
            var elementList = elements.ToList();
            if (elementList.Count > 0)
                return elementList[0] as ReferencePlane;
            return null;
        }
        /// <summary>
        /// Looks only for reference planes lying on the world XY, YZ or ZX planes. The origin's
        /// coordinate along an axis must be within tol of zero, and the normal must be parallel or
        /// opposite to that axis within 0.1 degree (PI/1800 radians). Example: origin (5, 3,
        /// 0.0001) with normal (0, 0, -1) and tol 0.001 passes the Z test, because IsParallelTo
        /// returns -1 for opposite vectors. Anything else returns null without searching.
        /// </summary>
        internal static ReferencePlane findGlobalReferencePlane(Document doc, Rhino.Geometry.Point3d origin, Rhino.Geometry.Vector3d normal, double tol)
        {
            double angTol = Math.PI / 1800;
            if (Math.Abs(origin.Z) < tol && normal.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis, angTol) != 0)
                return findReferencePlane(doc, origin, normal, tol);
            if (Math.Abs(origin.X) < tol && normal.IsParallelTo(Rhino.Geometry.Vector3d.XAxis, angTol) != 0)
                return findReferencePlane(doc, origin, normal, tol);
            if (Math.Abs(origin.Y) < tol && normal.IsParallelTo(Rhino.Geometry.Vector3d.YAxis, angTol) != 0)
                return findReferencePlane(doc, origin, normal, tol);
            return null;
        }
        /// <summary>
        /// Checks every reference plane in order and returns the first whose normal is parallel or
        /// opposite to normal within 0.1 degree. Origin must also lie within tol of that plane; any
        /// point on the plane counts, not just the plane's origin.
        /// </summary>
        internal static ReferencePlane findReferencePlane(Document doc, Rhino.Geometry.Point3d Origin, Rhino.Geometry.Vector3d normal, double tol)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.ReferencePlane)));
            foreach (Autodesk.Revit.DB.Element element in collector)
            {
                Autodesk.Revit.DB.ReferencePlane referencePlane = (Autodesk.Revit.DB.ReferencePlane)element;

                Autodesk.Revit.DB.Plane plane = referencePlane.GetPlane();
                Autodesk.Revit.DB.XYZ xyzOrigin = plane.Origin;
                Autodesk.Revit.DB.XYZ xyzNormal = plane.Normal;
                Rhino.Geometry.Plane newPlane = new Rhino.Geometry.Plane(new Point3d(xyzOrigin.X, xyzOrigin.Y, xyzOrigin.Z),
                    new Vector3d(xyzNormal.X, xyzNormal.Y, xyzNormal.Z));
                if (normal.IsParallelTo(newPlane.Normal, Math.PI / 1800) != 0 && Origin.DistanceTo(newPlane.ClosestPoint(Origin)) < tol)
                    return referencePlane;
            }
            return null;
        }
        /// <summary>
        /// Compares names without regard to case across every element of class View and returns the
        /// first match, or null.
        /// </summary>
        internal static Autodesk.Revit.DB.View findView(Document doc, string targetName)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(Autodesk.Revit.DB.View));
            foreach (Autodesk.Revit.DB.View view in collector)
            {
                if (string.Compare(view.Name, targetName, true) == 0)
                    return view;
            }
            return null;
        }
        /// <summary>
        /// Searches the solids of every Extrusion for a planar face that holds point. The point
        /// must lie within 0.003 internal units (feet) of the face's plane, the face normal must be
        /// parallel or opposite to normal within 1 degree, and the point must fall inside the
        /// face's boundary. Returns that face's Reference, or null.
        /// </summary>
        internal static Reference findPlanarFace(Document famDoc, Rhino.Geometry.Point3d point, Rhino.Geometry.Vector3d normal)
        {
            FilteredElementCollector collector = new FilteredElementCollector(famDoc);
            collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Extrusion)));
            foreach (Autodesk.Revit.DB.Extrusion ex in collector)
            {
                Options opts = new Options();
                // ComputeReferences must be on, or the faces would carry no Reference to return.
                opts.ComputeReferences = true;

                Autodesk.Revit.DB.GeometryElement ge = ex.get_Geometry(opts);
                if (ge != null)
                {
                    foreach (GeometryObject go in ge)
                    {
                        if (go is Autodesk.Revit.DB.Solid)
                        {
                            Autodesk.Revit.DB.Solid s = go as Autodesk.Revit.DB.Solid;
                            Autodesk.Revit.DB.FaceArray faces = s.Faces;
                            foreach (Face fa in faces)
                            {
                                Autodesk.Revit.DB.PlanarFace pf = fa as Autodesk.Revit.DB.PlanarFace;
                                if (pf != null)
                                {
                                    Autodesk.Revit.DB.XYZ origin = pf.Origin;
                                    Autodesk.Revit.DB.XYZ normalRevit = pf.Normal;
                                    Autodesk.Revit.DB.XYZ XRevit = pf.XVector;
                                    Autodesk.Revit.DB.XYZ YRevit = pf.YVector;
                                    // The plane is built from the face's own origin, X vector and
                                    // Y vector. That way ClosestParameter yields coordinates along
                                    // those same axes, which IsInside then takes as the face's UV.
                                    Rhino.Geometry.Plane rhinoPlane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(origin.X, origin.Y, origin.Z),
                                        new Rhino.Geometry.Vector3d(XRevit.X, XRevit.Y, XRevit.Z), new Rhino.Geometry.Vector3d(YRevit.X, YRevit.Y, YRevit.Z));
                                    if (rhinoPlane.ClosestPoint(point).DistanceTo(point) < 0.003 && rhinoPlane.ZAxis.IsParallelTo(normal, Math.PI / 180) != 0)
                                    {
                                        double U = 0;
                                        double V = 0;
                                        rhinoPlane.ClosestParameter(point, out U, out V);
                                        if (pf.IsInside(new Autodesk.Revit.DB.UV(U, V)))
                                            return pf.Reference;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Uses geometry with references enabled, so a face found here can be used as a Reference.
        /// </summary>
        internal static PlanarFace findFace(Autodesk.Revit.DB.Extrusion ex, Rhino.Geometry.Plane plane, double tol, double angTol)
        {
            Options opts = new Options();
            opts.ComputeReferences = true;
            GeometryElement ge = ex.get_Geometry(opts);
            return ge != null ? findFace(ge, plane, tol, angTol) : null;
        }
        /// <summary>
        /// Copies a Revit plane's origin and X and Y vectors into a Rhino plane.
        /// </summary>
        internal static Rhino.Geometry.Plane convert(Plane pln)
        {
            XYZ origin = pln.Origin;
            XYZ xvec = pln.XVec;
            XYZ yvec = pln.YVec;
            return new Rhino.Geometry.Plane(new Point3d(origin.X, origin.Y, origin.Z),
            new Vector3d(xvec.X, xvec.Y, xvec.Z), new Vector3d(yvec.X, yvec.Y, yvec.Z));
        }
        /// <summary>
        /// Returns the first planar face of any solid whose origin lies within tol of plane and
        /// whose FaceNormal is parallel or opposite to the plane normal within angTol. Only the
        /// face's origin is tested, so the first face on that plane wins, wherever it is on the
        /// plane.
        /// </summary>
        private static PlanarFace findFace(GeometryElement ge, Rhino.Geometry.Plane plane, double tol, double angTol)
        {
            foreach (GeometryObject go in ge)
            {
                Solid s = go as Solid;
                if (s != null)
                {
                    foreach (Face fr in s.Faces)
                    {
                        Autodesk.Revit.DB.PlanarFace pf = fr as Autodesk.Revit.DB.PlanarFace;
                        if (pf == null)
                            continue;
                        Autodesk.Revit.DB.XYZ normalRevit = pf.FaceNormal;
                        Autodesk.Revit.DB.XYZ origin = pf.Origin;
                        var normal = new Vector3d(normalRevit.X, normalRevit.Y, normalRevit.Z);
                        var pointOnFace = new Point3d(origin.X, origin.Y, origin.Z);
                        if (plane.ClosestPoint(pointOnFace).DistanceTo(pointOnFace) < tol && plane.Normal.IsParallelTo(normal, angTol) != 0)
                            return pf;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same search as the Extrusion overload, for a Blend's solids.
        /// </summary>
        internal static PlanarFace findFace(Autodesk.Revit.DB.Blend b, Rhino.Geometry.Plane plane, double tol, double angTol)
        {
            Options opts = new Options();
            opts.ComputeReferences = true;
            GeometryElement ge = b.get_Geometry(opts);
            return ge != null ? findFace(ge, plane, tol, angTol) : null;
        }
        /// <summary>
        /// Parameter index 0 is the curve's start; index 1, in EndPoint below, is its end.
        /// </summary>
        internal static XYZ StartPoint(Curve c)
        {
            return c.GetEndPoint(0);
        }
        internal static XYZ EndPoint(Curve c)
        {
            return c.GetEndPoint(1);
        }
        /// <summary>
        /// Two points closer than this, in Revit internal units, give no line, so callers of the
        /// Point3d CreateLine must handle null.
        /// </summary>
        internal static double ShortLineLength = 0.002604165625;
        internal static Autodesk.Revit.DB.Line CreateLine(Autodesk.Revit.ApplicationServices.Application app, Rhino.Geometry.Point3d A, Rhino.Geometry.Point3d B)
        {
            if (A.DistanceTo(B) < ShortLineLength)
                return null;
            return Autodesk.Revit.DB.Line.CreateBound(new XYZ(A.X, A.Y, A.Z), new XYZ(B.X, B.Y, B.Z));
        }
        /// <summary>
        /// Has no length check, so points that are too close go straight to Line.CreateBound; app
        /// is not used.
        /// </summary>
        internal static Autodesk.Revit.DB.Line CreateLine(Autodesk.Revit.ApplicationServices.Application app, XYZ A, XYZ B)
        {
            return Autodesk.Revit.DB.Line.CreateBound(A, B);
        }
        /// <summary>
        /// Arc.Create takes the two end points first and then a point on the arc, so A is the
        /// start, C the end and B a point between them.
        /// </summary>
        internal static Autodesk.Revit.DB.Arc CreateArc(Autodesk.Revit.ApplicationServices.Application app, Rhino.Geometry.Point3d A, Rhino.Geometry.Point3d B, Rhino.Geometry.Point3d C)
        {
            return Autodesk.Revit.DB.Arc.Create(new XYZ(A.X, A.Y, A.Z), new XYZ(C.X, C.Y, C.Z), new XYZ(B.X, B.Y, B.Z));
        }
        internal static Autodesk.Revit.DB.Arc CreateArc(Autodesk.Revit.ApplicationServices.Application app, XYZ A, XYZ B, XYZ C)
        {
            return Autodesk.Revit.DB.Arc.Create(A, C, B);
        }
        /// <summary>
        /// Passing Plane.Unset makes the overload below work out the sketch plane from the curves.
        /// </summary>
        internal static ModelCurveArray CreateModelCurve(Document doc, CurveArray ca, bool family)
        {
            return CreateModelCurve(doc, ca, family, Rhino.Geometry.Plane.Unset);
        }
        /// <summary>
        /// When optPlane is not valid, a plane is built from the curves. Its origin is the first
        /// curve's start, one axis points to that curve's end, and the other points to the second
        /// curve's end. Any exception, including a failed sketch plane or curve creation, gives
        /// null, as does an empty or null array.
        /// </summary>
        internal static ModelCurveArray CreateModelCurve(Document doc, CurveArray ca, bool family, Rhino.Geometry.Plane optPlane)
        {
            try
            {
                if (ca == null || ca.Size == 0)
                    return null;
                Rhino.Geometry.Plane plane = optPlane;
                if (!plane.IsValid)
                {
                    var cfirst = ca.get_Item(0);
                    var first = StartPoint(cfirst);
                    var firstEnd = EndPoint(cfirst);
                    Rhino.Geometry.Point3d planeOrigin = new Point3d(first.X, first.Y, first.Z);
                    Vector3d planeAxis1 = new Vector3d(firstEnd.X - first.X, firstEnd.Y - first.Y, firstEnd.Z - first.Z);
                    Vector3d planeAxis2 = Vector3d.Unset;
                    if (ca.Size > 1)
                    {
                        var second = ca.get_Item(1);
                        var secondEnd = EndPoint(second);
                        planeAxis2 = new Vector3d(secondEnd.X - first.X, secondEnd.Y - first.Y, secondEnd.Z - first.Z);
                    }
                    else
                        planeAxis2 = Vector3d.CrossProduct(Math.Abs(planeAxis1.Z) < 0.00001 ? Vector3d.ZAxis : Vector3d.XAxis, planeAxis1);
                    // The Rhino Plane constructor makes the second direction perpendicular to the
                    // first, so the two axes need only be independent.
                    plane = new Rhino.Geometry.Plane(planeOrigin, planeAxis1, planeAxis2);
                }
                SketchPlane planeRevit = CreateSketchPlane(doc, plane);
                // family picks FamilyCreate for family documents; otherwise the project document's
                // Create is used.
                return family ? doc.FamilyCreate.NewModelCurveArray(ca, planeRevit) : doc.Create.NewModelCurveArray(ca, planeRevit);
            }
            catch (Exception ) { }
            return null;
        }
        internal static ModelCurve CreateModelCurve(Document doc, Curve curve, bool family)
        {
            return CreateModelCurve(doc, curve, family, Rhino.Geometry.Plane.Unset);
        }
        /// <summary>
        /// When optPlane is not valid, the plane comes from the curve itself: its start, its end
        /// and the point halfway along its normalized parameter. As with the array version, any
        /// failure gives null.
        /// </summary>
        internal static ModelCurve CreateModelCurve(Document doc, Curve curve, bool family, Rhino.Geometry.Plane optPlane)
        {
            try
            {
                Rhino.Geometry.Plane plane = optPlane;
                if (!plane.IsValid)
                {
                    var first = StartPoint(curve);
                    var firstEnd = EndPoint(curve);
                    var mid = curve.Evaluate(0.5, true);
                    Rhino.Geometry.Point3d planeOrigin = new Point3d(first.X, first.Y, first.Z);
                    Vector3d planeAxis1 = new Vector3d(firstEnd.X - first.X, firstEnd.Y - first.Y, firstEnd.Z - first.Z);
                    Vector3d planeAxis2 = new Vector3d(mid.X - first.X, mid.Y - first.Y, mid.Z - first.Z);
                    planeAxis1.Unitize();
                    planeAxis2.Unitize();
                    // A straight curve's midpoint lies on the start-to-end line, so the two axes
                    // are parallel within 1 degree and the cross-product fallback is used. For
                    // example, (0,0,0) to (4,0,0) yields the XY plane.
                    if (planeAxis1.IsParallelTo(planeAxis2, Math.PI / 180) != 0)
                    {
                        planeAxis2 = Vector3d.CrossProduct(Math.Abs(planeAxis1.Z) < 0.00001 ? Vector3d.ZAxis : Vector3d.XAxis, planeAxis1);
                    }
                    plane = new Rhino.Geometry.Plane(planeOrigin, planeAxis1, planeAxis2);
                }
                SketchPlane planeRevit = CreateSketchPlane(doc, plane);
                return family ? doc.FamilyCreate.NewModelCurve(curve, planeRevit) : doc.Create.NewModelCurve(curve, planeRevit);
            }
            catch (Exception ) { }
            return null;
        }
        /// <summary>
        /// Rebuilds the arc from its plane's center and X and Y axes, and its radius. The angles
        /// come from AngleDomain in radians, measured from the plane's X axis; app is not used.
        /// </summary>
        internal static Arc ConvertArc(Autodesk.Revit.ApplicationServices.Application app, Rhino.Geometry.Arc arc)
        {
            Vector3d xaxis = arc.Plane.XAxis;
            Vector3d yaxis = arc.Plane.YAxis;
            Rhino.Geometry.Point3d pc = arc.Plane.Origin;
            XYZ center = new XYZ(pc.X, pc.Y, pc.Z);
            XYZ rxaxis = new XYZ(xaxis.X, xaxis.Y, xaxis.Z);
            XYZ ryaxis = new XYZ(yaxis.X, yaxis.Y, yaxis.Z);
            Autodesk.Revit.DB.Plane plane = new Autodesk.Revit.DB.Plane(rxaxis, ryaxis, center);
            return Autodesk.Revit.DB.Arc.Create(plane, arc.Radius, arc.AngleDomain.Min, arc.AngleDomain.Max);
        }
        /// <summary>
        /// Returns null for a null or empty array; otherwise the curves are passed in array order,
        /// and CurveLoop.Create expects them to join end to end in that order.
        /// </summary>
        internal static CurveLoop convert(CurveArray curveArray)
        {
            if (curveArray == null || curveArray.IsEmpty)
                return null;
            List<Autodesk.Revit.DB.Curve> cs = new List<Autodesk.Revit.DB.Curve>();
            foreach (Autodesk.Revit.DB.Curve c in curveArray)
                cs.Add(c);
            return Autodesk.Revit.DB.CurveLoop.Create(cs);
        }
        /// <summary>
        /// Returns the signed angle from xy1 to xy2 about axis Z, in radians between -π and π. xy2
        /// is first expressed in a local frame with X along Z and Y along xy1, then flattened by
        /// zeroing its X. The sign comes from the local Z component. Example: Z=(0,0,1),
        /// xy1=(1,0,0), xy2=(0,1,0) gives local (0,0,1), a dot of 0 and a result of +π/2;
        /// xy2=(0,-1,0) gives -π/2.
        /// </summary>
        public static double calcAngleBetweenVectors(Rhino.Geometry.Vector3d Z, Rhino.Geometry.Vector3d xy1, Rhino.Geometry.Vector3d xy2)
        {
            Vector3d YAxis = Vector3d.YAxis;
            Rhino.Geometry.Plane basePlane = new Rhino.Geometry.Plane(Rhino.Geometry.Point3d.Origin, Z, xy1);
            double tol = 0.001;
            Vector3d localXYadj = xy2;
            // ChangeBasis from WorldXY to basePlane turns world coordinates into coordinates along
            // basePlane's axes.
            Rhino.Geometry.Transform trans = Rhino.Geometry.Transform.ChangeBasis(Rhino.Geometry.Plane.WorldXY, basePlane);
            localXYadj.Transform(trans);
            localXYadj.X = 0;
            localXYadj.Unitize();
            // Results within 0.001 of the local Y axis, or of its reverse, return exactly 0 or π
            // before Acos is used.
            if ((YAxis - localXYadj).IsTiny(tol))
                return 0;
            else if ((YAxis + localXYadj).IsTiny(tol))
                return Math.PI;
            else
            {
                double dot = Rhino.Geometry.Vector3d.Multiply(YAxis, localXYadj);
                double angle = Math.Acos(dot);
                // Acos returns NaN if rounding pushes the dot product just past ±1; that case is
                // treated as 0.
                if (double.IsNaN(angle))
                    return 0;
                if (Math.Abs(localXYadj.Z) < tol)//exception vector either 0,1,0 or 0,-1,0
                {
                    if (localXYadj.Y > 0)
                        return angle;
                    return Math.PI;
                }
                else
                {
                    if (localXYadj.Z > 0)
                        return angle;
                    return -angle;
                }
            }
        }
        /// <summary>
        /// Axis vectors go to Revit as given, without being normalized here.
        /// </summary>
        internal static Autodesk.Revit.DB.Plane CreatePlane(Rhino.Geometry.Plane plane)
        {
            return CreatePlane(plane.Origin, plane.XAxis, plane.YAxis);
        }
        internal static Autodesk.Revit.DB.Plane CreatePlane(Rhino.Geometry.Point3d origin, Vector3d x, Vector3d y)
        {
            return new Autodesk.Revit.DB.Plane(new XYZ(x.X, x.Y, x.Z), new XYZ(y.X, y.Y, y.Z), new XYZ(origin.X, origin.Y, origin.Z));
        }
        /// <summary>
        /// Vector3d is a struct, so unitizing the local copies leaves the caller's vectors
        /// unchanged.
        /// </summary>
        internal static SketchPlane CreateSketchPlane(Document doc, Rhino.Geometry.Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Vector3d x = xAxis;
            Vector3d y = yAxis;
            x.Unitize();
            y.Unitize();
            return SketchPlane.Create(doc,
                new Autodesk.Revit.DB.Plane(new XYZ(x.X, x.Y, x.Z), new XYZ(y.X, y.Y, y.Z), new XYZ(origin.X, origin.Y, origin.Z)));
        }
        internal static SketchPlane CreateSketchPlane(Document doc, Rhino.Geometry.Plane pln)
        {
            return CreateSketchPlane(doc, pln.Origin, pln.XAxis, pln.YAxis);
        }
        /// <summary>
        /// Builds the sketch plane from a unit normal and an origin; Revit chooses the in-plane
        /// axes.
        /// </summary>
        internal static SketchPlane CreateSketchPlane(Document doc, Rhino.Geometry.Point3d origin, Vector3d zAxis)
        {
            Vector3d z = zAxis;
            z.Unitize();
            return SketchPlane.Create(doc, new Autodesk.Revit.DB.Plane(new XYZ(z.X, z.Y, z.Z), new XYZ(origin.X, origin.Y, origin.Z)));
        }
        /// <summary>
        /// Looks the subcategory up by name under the family's category and returns its id,
        /// creating it first when it is absent.
        /// </summary>
        internal static ElementId createOrFindSubCategory(Document famDoc, string subCat)
        {
            if (famDoc.OwnerFamily.FamilyCategory.SubCategories.Contains(subCat))
                return famDoc.OwnerFamily.FamilyCategory.SubCategories.get_Item(subCat).Id;
            else
                return famDoc.Settings.Categories.NewSubcategory(famDoc.OwnerFamily.FamilyCategory, subCat).Id;
        }
        /// <summary>
        /// Deletes the backup copies first, then the file itself; a failed delete is ignored.
        /// </summary>
        internal static void removeFamily(string famPath)
        {
            removeBackup(famPath);
            try
            {
                File.Delete(famPath);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Deletes numbered backup copies of path. For "Door.rfa", the pattern "Door.0*.rfa"
        /// matches files such as "Door.0001.rfa", and if any match, all are deleted and the method
        /// returns. Otherwise it tries the names with .001, .0001 and .01 inserted before the
        /// extension. Any I/O error is swallowed.
        /// </summary>
        internal static void removeBackup(string path)
        {
            try
            {
                string extension = Path.GetExtension(path);
                string fileName = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                string folder = Path.GetDirectoryName(path);
                if (Directory.Exists(folder))
                {
                    string pattern = Path.GetFileNameWithoutExtension(path) + ".0*" + extension;
                    var files = Directory.GetFiles(folder, pattern);
                    if (files != null && files.Length > 0)
                    {
                        foreach (var file in files)
                            File.Delete(file);
                        return;
                    }
                }
                string nameBackup = fileName + ".001" + extension;
                if (File.Exists(nameBackup))
                    File.Delete(nameBackup);
                nameBackup = fileName + ".0001" + extension;
                if (File.Exists(nameBackup))
                    File.Delete(nameBackup);
                nameBackup = fileName + ".01" + extension;
                if (File.Exists(nameBackup))
                    File.Delete(nameBackup);
            }
            catch (Exception)
            {

            }
        }
    }
}
