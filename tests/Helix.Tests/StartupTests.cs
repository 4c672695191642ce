/*
 * Checks how the add-in starts through its manifest, including its ribbon layout and contextual
 * help. It also checks that the Forums button launches its URL under Mono and records an analytics
 * event. A last test runs the host example as a separate program and confirms that shutdown leaves
 * no event handlers attached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using CSharpAnalytics;
using Xunit;

namespace Helix.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupThroughTheManifestBuildsTheRibbon()
        {
            // The first use of Revit.Host starts the hub and then the host, which sets
            // StartupResult.
            var host = Revit.Host;
            Assert.Equal(Result.Succeeded, Revit.StartupResult);

            var panel = Assert.Single(host.UIControlledApplication.GetRibbonPanels("Helix"));
            Assert.Equal("RalveZo", panel.Name);
            // Each push button appears as the last segment of its command class name, and any
            // other ribbon item appears as "|".
            var items = panel.GetItems().Select(i => i is PushButton b ? b.ClassName.Split('.').Last() : "|");
            Assert.Equal(new[]
            {
                "RevitTypesToHubCommand", "ExportLevelsToHubCommand", "|",
                "BuildModelCommand", "BuildModelLiveCommand", "|",
                "ExportModelToHubCommand", "|",
                "OpenDWGToRevitCommand", "|",
                "ShowStatusReportCommand", "ForumsCommand", "|"
            }, items);
            // Every button must offer URL-type contextual help.
            Assert.All(host.Buttons, button => Assert.Equal(ContextualHelpType.Url, button.GetContextualHelp().HelpType));
        }

        /// <summary>
        /// Mono hands a URL given to Process.Start to process creation first, which resolves it as a
        /// path below the working directory; an executable placed there records the URL's arrival.
        /// (Mono 6.8 then never reaches xdg-open: it gives up after finding it.)
        /// </summary>
        [Fact]
        public void ForumsOpensItsUrlAndTracksTheEvent()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "helix-url-" + Guid.NewGuid().ToString("N"))).FullName;
            // The handler's path mirrors the Forums URL split at its slashes, relative to the
            // temporary folder.
            var handler = Path.Combine(folder, "https:", "forum.vendor.example", "c", "helix", "5");
            Directory.CreateDirectory(Path.GetDirectoryName(handler));
            var log = Path.Combine(folder, "opened.txt");
            // The script appends "opened" to the log; chmod makes it executable so process
            // creation can run it.
            File.WriteAllText(handler, $"#!/bin/sh\necho opened >> '{log}'\n");
            Process.Start(new ProcessStartInfo("chmod", $"+x \"{handler}\"") { UseShellExecute = false }).WaitForExit();
            var directory = Environment.CurrentDirectory;
            // Process creation looks for the URL under the working directory, which finally
            // restores.
            Environment.CurrentDirectory = folder;
            try
            {
                Revit.NewProject();
                Assert.Equal(Result.Succeeded, Revit.Press("Forums"));
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }

            // The launch does not wait for the script, so this polls for up to 5 seconds, 50 times
            // at 100 ms.
            for (int i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal("opened", File.ReadAllText(log).Trim());
            // The add-in runs in the test's own domain, so its tracked events are read directly,
            // unlike Hub.LastAnalyticsEvent.
            var tracked = MeasurementAnalyticsClient.TrackedEvents.Last();
            Assert.Equal("Helix Action - Open Forums", tracked.Category);
            Assert.Contains("\"EDescription\":\"Open Forums\"", tracked.Action);
        }

        [Fact]
        public void HostExampleRunsButtonsAndShutsTheAddInDown()
        {
            var run = Process.Start(new ProcessStartInfo("mono", $"RevitHost.exe Helix.addin \"Export Levels\"")
            {
                WorkingDirectory = Revit.Folder,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Reading the output to its end before WaitForExit keeps a full pipe from blocking the
            // child process.
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();

            Assert.Contains("OnShutdown: Succeeded (event handlers still attached: 0)", output);
        }
    }
}
