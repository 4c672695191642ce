// The host example: it plays the part Revit plays for an add-in, on the Revit stand-in, and no more.
// It reads a .addin manifest, creates the application class it names and calls OnStartup, opens a new
// project and activates its 3D view, optionally imports a DXF file, runs the commands of ribbon buttons
// through IExternalCommand.Execute, runs raised external events while idle, and calls OnShutdown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public class Host
    {
        private Assembly _addInAssembly;

        public Host()
        {
            Application = new Application();
            UIApplication = new UIApplication(Application);
            UIControlledApplication = new UIControlledApplication(UIApplication);
        }

        public Application Application { get; }
        public UIApplication UIApplication { get; }
        public UIControlledApplication UIControlledApplication { get; }
        public IExternalApplication AddIn { get; private set; }

        /// <summary>Loads the application class the manifest names and calls its OnStartup.</summary>
        public Result Start(string manifestPath)
        {
            var addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
            var assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)addIn.Element("Assembly"));
            _addInAssembly = Assembly.LoadFrom(assemblyPath);
            AddIn = (IExternalApplication)Activator.CreateInstance(_addInAssembly.GetType((string)addIn.Element("FullClassName"), true));
            return AddIn.OnStartup(UIControlledApplication);
        }

        public Result Shutdown() => AddIn.OnShutdown(UIControlledApplication);

        /// <summary>A new project, whose 3D view is made active as the user would.</summary>
        public Document OpenNewProject()
        {
            var doc = Application.NewProjectDocument(UnitSystem.Imperial);
            Activate(doc.ActiveView);
            return doc;
        }

        public void Activate(View view) => UIApplication.ActivateView(view);

        /// <summary>Imports a DXF file into the active document and selects the import.</summary>
        public ImportInstance ImportDxf(string path)
        {
            var doc = UIApplication.ActiveUIDocument.Document;
            ElementId id;
            using (var t = new Transaction(doc, "Import DXF"))
            {
                t.Start();
                doc.Import(path, new DWGImportOptions(), doc.ActiveView, out id);
                t.Commit();
            }
            UIApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { id });
            return (ImportInstance)doc.GetElement(id);
        }

        /// <summary>The push buttons of the add-in's ribbon, in order.</summary>
        public IEnumerable<PushButton> Buttons =>
            UIControlledApplication.Tabs.SelectMany(UIControlledApplication.GetRibbonPanels).SelectMany(p => p.GetItems()).OfType<PushButton>();

        /// <summary>The button whose text (line breaks as spaces) or command class name is given.</summary>
        public PushButton FindButton(string name) => Buttons.FirstOrDefault(b =>
            string.Equals(ButtonText(b), name.Trim(), StringComparison.OrdinalIgnoreCase) ||
            b.ClassName.EndsWith("." + name.Trim(), StringComparison.OrdinalIgnoreCase));

        public static string ButtonText(PushButton button) =>
            string.Join(" ", button.ItemText.Split(new[] { '\n', ' ' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>Runs a button's command as Revit does: a new instance of its class, then Execute.</summary>
        public Result Press(PushButton button)
        {
            var command = (IExternalCommand)Activator.CreateInstance(_addInAssembly.GetType(button.ClassName, true));
            string message = "";
            var result = command.Execute(new ExternalCommandData(UIApplication), ref message, new ElementSet());
            RunPendingEvents();
            return result;
        }

        /// <summary>Runs the external events raised so far, as Revit does when idle.</summary>
        public int RunPendingEvents() => UIApplication.RunPendingEvents();

        public void PrintRibbon(TextWriter output)
        {
            foreach (var tab in UIControlledApplication.Tabs)
            {
                output.WriteLine($"Tab \"{tab}\"");
                foreach (var panel in UIControlledApplication.GetRibbonPanels(tab))
                {
                    output.WriteLine($"  Panel \"{panel.Name}\"");
                    foreach (var item in panel.GetItems())
                    {
                        if (item is PushButton button)
                            output.WriteLine($"    [{ButtonText(button)}] {button.ClassName}, image: {(button.LargeImageSource == null ? "none (WPF does not run here)" : button.LargeImageSource.GetType().Name)}");
                        else
                            output.WriteLine("    ----");
                    }
                }
            }
        }

        public static void PrintElements(Document doc, TextWriter output)
        {
            output.WriteLine($"Elements of {doc.Title}:");
            foreach (var e in new FilteredElementCollector(doc).WhereElementIsNotElementType()
                         .Where(e => !(e is View) && !(e is GraphicsStyle) && !(e is SketchPlane) && !(e is AppearanceAssetElement)))
            {
                var type = doc.GetElement(e.GetTypeId())?.Name;
                var level = doc.GetElement(e.LevelId)?.Name;
                string location = e.Location is LocationPoint p ? $"at {p.Point}"
                    : e.Location is LocationCurve c ? $"from {c.Curve.GetEndPoint(0)} to {c.Curve.GetEndPoint(1)}"
                    : e is Level l ? $"elevation {l.Elevation:0.###}" : "";
                output.WriteLine($"  {e.GetType().Name} {e.Id}{(e.Name != "" ? $" \"{e.Name}\"" : "")}{(type != null ? $" type \"{type}\"" : "")}{(level != null ? $" on \"{level}\"" : "")} {location}".TrimEnd());
            }
        }
    }
}
