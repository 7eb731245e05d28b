// Stand-in for the Revit API (Autodesk.Revit.UI, Autodesk.Revit.UI.Selection): the UI application
// and document, commands, external events, task dialogs and the ribbon. Written from its callers in
// this repo, not Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        List<ElementId> ids = new List<ElementId>();
        internal Selection() { }
        public ICollection<ElementId> GetElementIds() { return ids.ToList(); }
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds.ToList(); }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public class UIApplication
    {
        // The session's UIApplication: the one constructed last. External events run with it.
        internal static UIApplication Current;
        static readonly ConditionalWeakTable<Document, UIDocument> uiDocuments = new ConditionalWeakTable<Document, UIDocument>();

        public UIApplication(Application application)
        {
            Application = application;
            Current = this;
        }

        public Application Application { get; }

        public UIDocument ActiveUIDocument
        {
            get
            {
                Document doc = Application.ActiveDocument;
                return doc == null ? null : uiDocuments.GetValue(doc, d => new UIDocument(d));
            }
        }
    }

    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document;
            Selection = new global::Autodesk.Revit.UI.Selection.Selection();
        }

        public Document Document { get; }
        public global::Autodesk.Revit.UI.Selection.Selection Selection { get; }
        // Stand-in: the type ids of every PostRequestForElementTypePlacement, for a host to print.
        public List<ElementId> PlacementRequests { get; } = new List<ElementId>();

        /// <summary>
        /// Only records the type id in PlacementRequests and nothing is placed, unlike Revit, which
        /// starts interactive placement of that type once the command returns.
        /// </summary>
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            if (elementType == null)
                throw new ArgumentNullException(nameof(elementType));
            if (Document.activeTransaction != null)
                throw new InvalidOperationException("Placement cannot be requested while a transaction is open.");
            PlacementRequests.Add(elementType.Id);
        }
    }

    public class ExternalCommandData
    {
        // Stand-in: Revit fills this in; a host or test sets Application itself.
        public UIApplication Application { get; set; }
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public enum TaskDialogResult { Ok = 1 }

    public class TaskDialog
    {
        /// <summary>
        /// Writes the title and instruction to the console and returns Ok at once, unlike Revit,
        /// which shows a modal dialog and waits for the user.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            return TaskDialogResult.Ok;
        }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied }

    // Raise queues the handler on the message loop of the thread that created the event.
    public class ExternalEvent : IDisposable
    {
        readonly IExternalEventHandler handler;
        readonly SynchronizationContext context;
        bool pending, disposed;

        ExternalEvent(IExternalEventHandler handler, SynchronizationContext context)
        {
            this.handler = handler;
            this.context = context;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            return new ExternalEvent(handler, SynchronizationContext.Current ?? new System.Windows.Forms.WindowsFormsSynchronizationContext());
        }

        public ExternalEventRequest Raise()
        {
            if (disposed)
                return ExternalEventRequest.Denied;
            if (pending)
                return ExternalEventRequest.Pending;
            pending = true;
            context.Post(_ =>
            {
                pending = false;
                if (disposed)
                    return;
                try
                {
                    handler.Execute(UIApplication.Current);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("External event handler \"" + handler.GetName() + "\" failed: " + ex);
                }
            }, null);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { disposed = true; }
    }

    // Ribbon.

    public class UIControlledApplication
    {
        static readonly Dictionary<string, List<RibbonPanel>> panels = new Dictionary<string, List<RibbonPanel>>();

        // Stand-in constructor for a host that starts an IExternalApplication.
        public UIControlledApplication() { ControlledApplication = new ControlledApplication(); }

        public ControlledApplication ControlledApplication { get; }

        static bool TabExists(string tabName) { return Windows.ComponentManager.Ribbon.Tabs.Any(t => t.Id == tabName); }

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || TabExists(tabName))
                throw new ArgumentException("The tab name is empty or already in use.", nameof(tabName));
            Windows.ComponentManager.Ribbon.Tabs.Add(new Windows.RibbonTab { Id = tabName });
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!TabExists(tabName))
                throw new ArgumentException("There is no tab named \"" + tabName + "\".", nameof(tabName));
            List<RibbonPanel> list;
            return panels.TryGetValue(tabName, out list) ? list.ToList() : new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            List<RibbonPanel> list = GetRibbonPanels(tabName);
            if (string.IsNullOrEmpty(panelName) || list.Any(p => p.Name == panelName))
                throw new ArgumentException("The panel name is empty or already in use.", nameof(panelName));
            var panel = new RibbonPanel(panelName);
            list.Add(panel);
            panels[tabName] = list;
            return panel;
        }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        /// <summary>
        /// Accepts only PushButtonData and throws on any other item data, unlike Revit, which also
        /// accepts pulldown and split button data.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var data = itemData as PushButtonData;
            if (data == null)
                throw new ArgumentException("Only push buttons are supported.", nameof(itemData));
            if (items.Any(i => i.Name == data.Name))
                throw new ArgumentException("The item name is already in use on this panel.", nameof(itemData));
            var button = new PushButton(data);
            items.Add(button);
            return button;
        }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
        }
        public string Name { get; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data)
        {
        }
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string ToolTip { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text) : base(name) { }
        /// <summary>
        /// Both setters discard the image, unlike Revit, which shows it on the button.
        /// </summary>
        public System.Windows.Media.ImageSource Image { set { } }
        public System.Windows.Media.ImageSource LargeImage { set { } }
    }

    public class PushButtonData : ButtonData
    {
        /// <summary>
        /// The text, assemblyName and className arguments are ignored here, so the button has no
        /// label and runs nothing. In Revit they give the button's label and name the command class
        /// that runs when it is clicked.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
        }
    }
}
