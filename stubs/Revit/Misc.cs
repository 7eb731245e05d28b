// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices, .Creation.Application,
// .Attributes, the placeholder DB sub-namespaces) and Revit's ribbon (Autodesk.Windows). Written
// from its callers in this repo, not Revit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        int projects, families;

        // Stand-in constructor: Revit makes the application itself; a host or test makes one here.
        public Application() { Create = new Creation.Application(); }

        public string SharedParametersFilename { get; set; } = "";
        public Creation.Application Create { get; }
        internal Document ActiveDocument { get; set; }

        // Reads the shared parameter file named by SharedParametersFilename; null when it does not exist.
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
                return null;
            return DefinitionFile.Read(SharedParametersFilename);
        }

        // The template is not read (it need not exist): the family is named after its file name.
        public Document NewFamilyDocument(string templateFileName)
        {
            string name = (templateFileName ?? "").Split('\\', '/').Last();
            return Document.NewFamily(this, "Family" + ++families, Path.GetFileNameWithoutExtension(name));
        }

        // An empty project (categories and Project Information), which becomes the active document.
        public Document NewProjectDocument(string templateFileName)
        {
            Document doc = Document.NewProject(this, "Project" + ++projects);
            ActiveDocument = doc;
            return doc;
        }
    }

    public class ControlledApplication
    {
        internal ControlledApplication() { }
        public string VersionNumber { get { return "2024"; } }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() { return new CategorySet(); }
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
        public TypeBinding NewTypeBinding(CategorySet categorySet) { return new TypeBinding(categorySet); }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room
    {
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    public class EnergyAnalysisDetailModel
    {
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs
    {
    }
}

namespace Autodesk.Windows
{
    public class RibbonTab
    {
        public string Id { get; set; }
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
        public static IntPtr ApplicationWindow { get; }
    }
}
