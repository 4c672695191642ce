// Stand-in for the Revit API's UI part (RevitAPIUI.dll): the application objects a command and an add-in
// get, the ribbon (which records its tabs, panels and buttons), TaskDialog (which prints to the console and
// keeps what it showed), external events (queued, run one at a time when the host is idle) and the
// selection. Revit can't be had here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>The application as an add-in sees it at startup: the ribbon and the application-wide events.</summary>
    public class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();
        private readonly Dictionary<string, List<RibbonPanel>> _panels = new Dictionary<string, List<RibbonPanel>>();

        internal UIControlledApplication(UIApplication uiApplication) { UIApplication = uiApplication; }

        internal UIApplication UIApplication { get; }
        public ControlledApplication ControlledApplication => UIApplication.Application;
        /// <summary>
        /// This is always zero here, as there is no main window, where Revit gives the handle of
        /// its main window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => UIApplication.ViewActivated += value;
            remove => UIApplication.ViewActivated -= value;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName))
                throw new Exceptions.ArgumentException("Tab with the same name already exists.");
            _tabs.Add(tabName);
            _panels[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.Contains(tabName))
                throw new Exceptions.ArgumentException("Tab " + tabName + " does not exist.");
            if (_panels[tabName].Any(p => p.Name == panelName))
                throw new Exceptions.ArgumentException("Panel with the same name already exists.");
            var panel = new RibbonPanel(panelName);
            _panels[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!_tabs.Contains(tabName))
                throw new Exceptions.ArgumentException("Tab " + tabName + " does not exist.");
            return _panels[tabName].ToList();
        }

        /// <summary>The tabs made by add-ins, in the order they were made.</summary>
        internal IList<string> Tabs => _tabs.ToList();

        /// <summary>
        /// This does nothing: no pane is registered and the provider is never called, unlike Revit.
        /// </summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) { }
    }

    /// <summary>The running application a command gets: the active document and the external events.</summary>
    public class UIApplication
    {
        private UIDocument _active;
        internal readonly ConcurrentQueue<ExternalEvent> PendingEvents = new ConcurrentQueue<ExternalEvent>();

        public UIApplication(Application application)
        {
            Application = application;
            ExternalEvent.AttachTo(this);
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument => _active;
        /// <summary>
        /// This is zero here too, where Revit returns its main window handle.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>How many handlers the add-in left on the application's events.</summary>
        internal int AttachedHandlerCount =>
            (ViewActivated?.GetInvocationList().Length ?? 0) + Application.AttachedHandlerCount;

        /// <summary>Makes a view active, as the user does: its document becomes the active one, and ViewActivated is raised.</summary>
        internal void ActivateView(View view)
        {
            var previous = _active?.ActiveView;
            if (_active == null || _active.Document != view.Document)
                _active = new UIDocument(view.Document) { Application = this };
            view.Document.ActiveView = view;
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(view, previous));
        }

        /// <summary>Runs the external events raised so far, one at a time, as Revit does when idle.</summary>
        internal int RunPendingEvents()
        {
            int count = 0;
            while (PendingEvents.TryDequeue(out var e))
            {
                count++;
                e.Run(this);
            }
            return count;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }

        internal UIApplication Application { get; set; }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public bool IsValidObject => Document.IsValidObject;

        public View ActiveView
        {
            get => Document.ActiveView;
            set { if (Application != null) Application.ActivateView(value); else Document.ActiveView = value; }
        }

        /// <summary>
        /// This is empty here, where Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public class ElementSet : System.Collections.IEnumerable
    {
        private readonly List<Element> _elements = new List<Element>();
        public System.Collections.IEnumerator GetEnumerator() => _elements.GetEnumerator();
    }

    public enum ExternalEventRequest { Accepted = 0, Pending = 1, Denied = 2, TimedOut = 3 }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>Work handed to the application from outside a command; it runs when the host is idle.</summary>
    public class ExternalEvent : IDisposable
    {
        private static UIApplication _application;
        private readonly IExternalEventHandler _handler;
        private int _pending;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        /// <summary>The application whose idle time runs raised events.</summary>
        internal static void AttachTo(UIApplication application) => _application = application;

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            // Revit refuses creation outside an API context such as a command or startup. Here the
            // only check is that some UIApplication has been constructed, because its constructor
            // sets _application, so any later call from anywhere succeeds.
            if (_application == null)
                throw new Exceptions.InvalidOperationException("Attempting to create an ExternalEvent outside of a standard API execution");
            return new ExternalEvent(handler);
        }


        public ExternalEventRequest Raise()
        {
            if (System.Threading.Interlocked.Exchange(ref _pending, 1) == 1)
                return ExternalEventRequest.Pending;
            _application.PendingEvents.Enqueue(this);
            return ExternalEventRequest.Accepted;
        }

        internal void Run(UIApplication app)
        {
            System.Threading.Interlocked.Exchange(ref _pending, 0);
            _handler.Execute(app);
        }

        public void Dispose() { }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }


    /// <summary>A dialog: shown here by printing it; the answer is the default button, else the first button offered.</summary>
    public class TaskDialog
    {
        private readonly List<string> _links = new List<string>();

        public TaskDialog(string title) { Title = title; }

        /// <summary>Every dialog shown in this process, oldest first.</summary>
        internal static readonly List<TaskDialog> Shown = new List<TaskDialog>();

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public bool AllowCancellation { get; set; } = true;
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        /// <summary>
        /// The id is dropped, and Show never answers with a command link unless DefaultButton names
        /// one, whereas in Revit the user can pick any link.
        /// </summary>
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links.Add(mainContent);

        public TaskDialogResult Show()
        {
            lock (Shown) Shown.Add(this);
            Console.WriteLine("[TaskDialog] " + Title + (MainInstruction != null ? ": " + MainInstruction : "") +
                (MainContent != null ? Environment.NewLine + "  " + MainContent.Replace("\n", "\n  ") : "") +
                (ExpandedContent != null ? Environment.NewLine + "  " + ExpandedContent.Replace("\n", "\n  ") : ""));
            if (DefaultButton != TaskDialogResult.None)
                return DefaultButton;
            foreach (var pair in new[] { (TaskDialogCommonButtons.Ok, TaskDialogResult.Ok), (TaskDialogCommonButtons.Yes, TaskDialogResult.Yes), (TaskDialogCommonButtons.No, TaskDialogResult.No), (TaskDialogCommonButtons.Cancel, TaskDialogResult.Cancel), (TaskDialogCommonButtons.Retry, TaskDialogResult.Retry), (TaskDialogCommonButtons.Close, TaskDialogResult.Close) })
                if (CommonButtons.HasFlag(pair.Item1) && pair.Item1 != TaskDialogCommonButtons.None)
                    return pair.Item2;
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }

    public enum ContextualHelpType { Url = 2 }

    public class ContextualHelp
    {
        /// <summary>
        /// helpPath is dropped here, while Revit's ContextualHelp keeps it in HelpPath.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; }
        public ContextualHelpType HelpType { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(string name) { Name = name; }
        public string Name { get; }
        public string ItemText { get; set; }
        internal ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
        public ContextualHelp GetContextualHelp() => ContextualHelp;
    }

    public class PushButton : RibbonItem
    {
        // Kept untyped so that the class loads where WPF does not run; only the properties touch WPF.
        internal object LargeImageSource;

        internal PushButton(PushButtonData data) : base(data.Name)
        {
            ItemText = data.Text; ClassName = data.ClassName;
        }

        public ImageSource LargeImage { get => (ImageSource)LargeImageSource; set => LargeImageSource = value; }
        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name))
                throw new Exceptions.ArgumentException("An item with the same name already exists in the panel.");
            // Any data other than PushButtonData gives a plain RibbonItem here, where Revit
            // returns the matching button type.
            var item = itemData is PushButtonData push ? new PushButton(push) : new RibbonItem(itemData.Name);
            _items.Add(item);
            return item;
        }

        public void AddSeparator() => _items.Add(new RibbonItem(""));

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public class DockablePaneId { }

    public interface IDockablePaneProvider { }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Document _doc;
        private List<ElementId> _ids = new List<ElementId>();

        internal Selection(Document doc) { _doc = doc; }

        public ICollection<ElementId> GetElementIds() => _ids.Where(id => _doc.GetElement(id) != null).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _ids = elementIds.ToList();
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(View current, View previous) { CurrentActiveView = current; PreviousActiveView = previous; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }
}

namespace Autodesk.Windows
{
    /// <summary>Stand-in for AdWindows' ComponentManager: there is no ribbon window here, so it has no dispatcher.</summary>
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public System.Windows.Threading.Dispatcher Dispatcher => null;
    }
}
