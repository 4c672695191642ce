// The host example's console program: RevitHost.exe MANIFEST [--dxf FILE] [BUTTON ...]
// Without buttons on the command line, it reads one button per line until its input ends.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RevitHost.exe MANIFEST [--dxf FILE] [BUTTON ...]");
                return 2;
            }

            var host = new Host();
            Console.WriteLine($"OnStartup: {host.Start(args[0])}");
            host.PrintRibbon(Console.Out);

            var doc = host.OpenNewProject();
            Console.WriteLine($"Opened {doc.Title}; active view \"{doc.ActiveView.Name}\"");

            var rest = args.Skip(1).ToList();
            int dxf = rest.IndexOf("--dxf");
            if (dxf >= 0 && dxf + 1 < rest.Count)
            {
                var import = host.ImportDxf(rest[dxf + 1]);
                Console.WriteLine($"Imported {import.Name} as ImportInstance {import.Id} (selected)");
                rest.RemoveRange(dxf, 2);
            }

            if (rest.Count > 0)
            {
                foreach (var name in rest)
                    Press(host, name);
            }
            else
            {
                // Lines are read on another thread, so raised external events run while waiting.
                var lines = new BlockingCollection<string>();
                Task.Run(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null) lines.Add(line);
                    lines.CompleteAdding();
                });
                while (!lines.IsCompleted)
                {
                    if (lines.TryTake(out var name, 100) && name.Trim() != "")
                        Press(host, name);
                    // External events run only here, about every 100 ms while no line arrives, and
                    // after each button press, whereas Revit runs them whenever it becomes idle.
                    host.RunPendingEvents();
                }
            }

            host.RunPendingEvents();
            Console.WriteLine($"OnShutdown: {host.Shutdown()} (event handlers still attached: {host.UIApplication.AttachedHandlerCount})");
            return 0;
        }

        private static void Press(Host host, string name)
        {
            var button = host.FindButton(name);
            if (button == null)
            {
                Console.WriteLine($"No button \"{name}\" on the ribbon. Buttons: {string.Join(", ", host.Buttons.Select(Host.ButtonText))}");
                return;
            }
            Console.WriteLine($"> {Host.ButtonText(button)}");
            try
            {
                Console.WriteLine($"Result: {host.Press(button)}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Result: exception {e.GetType().Name}: {e.Message}");
            }
            Host.PrintElements(host.UIApplication.ActiveUIDocument.Document, Console.Out);
        }
    }
}
