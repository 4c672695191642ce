using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;

namespace Helix.Tests
{
    /// <summary>
    /// One Revit session for all tests, played by the host example: the add-in started through its
    /// manifest, as Revit starts it, with the hub it talks to already running.
    /// </summary>
    public static class Revit
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(Revit).Assembly.Location);

        private static readonly Lazy<Host> host = new Lazy<Host>(() =>
        {
            Hub.EnsureStarted();
            var h = new Host();
            StartupResult = h.Start(Path.Combine(Folder, "Helix.addin"));
            return h;
        });

        public static Result StartupResult { get; private set; }

        public static Host Host => host.Value;

        /// <summary>A new project whose 3D view is active.</summary>
        public static Document NewProject() => Host.OpenNewProject();

        public static Result Press(string button) => Host.Press(Host.FindButton(button));

        /// <summary>Runs raised external events, as the idle host does, until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Host.RunPendingEvents();
                if (condition()) return true;
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }

        public static string Data(string name) => File.ReadAllText(Path.Combine(Folder, "Data", name));

        /// <summary>The dialogs shown while the action ran.</summary>
        public static IList<TaskDialog> DialogsDuring(Action action)
        {
            int before;
            lock (TaskDialog.Shown) before = TaskDialog.Shown.Count;
            action();
            lock (TaskDialog.Shown) return TaskDialog.Shown.Skip(before).ToList();
        }

        public static List<T> All<T>(Document doc) where T : Element =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();
    }
}
