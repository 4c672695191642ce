/*
 * Switches live model sync on or off for the hub project with id "1" each time the command runs.
 * When sync is switched on, a thread-pool worker polls the hub every 250 ms for the model JSON and
 * the mapping JSON. Whenever either text differs from the last pair the worker saw, it queues a
 * rebuild of the model onto Revit's thread through RevitTask. RunModes.LiveSyncModelEnabled and
 * the shared loop counter together decide when a worker stops, so older workers exit at their next
 * check.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System.Threading;
using Autodesk.Revit.DB.Plumbing;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.UI.Views;
using RalveZo.Revit;
using Revit.Async;
using RalveZo.Helix.Revit.Settings;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class BuildModelLiveCommand : EvolveRevitCommand
    {
        public override Result Execute(UIApplication uiapp)
        {
            // init RevitTask ASAP.
            RevitTask.Initialize(uiapp);
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document document = uidoc.Document;
            // The project id is fixed at "1", and running the command a second time turns sync
            // back off.
            ToggleLiveBuildModel(uidoc, document, "1");
            return Result.Succeeded;
        }

        /// <summary>
        /// Counts the worker loops started; only the latest one keeps polling.
        /// </summary>
        private static int liveSyncLoop;

        /// <summary>
        /// Each call flips live sync on or off. Turning it off, or on again, ends the running
        /// worker loop at its next condition check.
        /// </summary>
        internal static void ToggleLiveBuildModel(UIDocument uidoc, Document doc, string id)
        {
            // The flag is flipped first so that the ribbon button and the analytics event both
            // report the new state.
            RunModes.LiveSyncModelEnabled = !RunModes.LiveSyncModelEnabled;
            HelixUtilities.UpdateSyncModelToHubPushButton(HelixApp.Instance, RunModes.LiveSyncModelEnabled);
            Analytics.TriggerEvent(HelixApp.Instance, "Live Load Model Events",$"Toggle Live Load Model: {RunModes.LiveSyncModelEnabled}", true);
            if (RunModes.LiveSyncModelEnabled)
            {
                // Each switch-on increments the counter, so this worker's number stops matching as
                // soon as sync is toggled again, even if it is re-enabled before this worker
                // checks.
                int loop = Interlocked.Increment(ref liveSyncLoop);
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    string previousJson = "";
                    string previousMappingJson = "";
                    while (RunModes.LiveSyncModelEnabled && loop == Volatile.Read(ref liveSyncLoop))
                    {
                        string json = "";
                        string mappingJson = "";
                        // An exception from either request is swallowed and leaves the strings
                        // empty, so a failed request is handled like an empty reply and retried
                        // after 250 ms.
                        try
                        {
                            json = HubService.ModelJsonStringByProjectId(id);
                            mappingJson = HubService.GetMappingJsonStringByProjectId(id);
                        }
                        catch
                        {
                        }

                        if (string.IsNullOrEmpty(json) || string.IsNullOrEmpty(mappingJson))
                        {
                            Thread.Sleep(250);
                            continue;
                        }

                        // The previous texts start empty and the current ones are non-empty here,
                        // so the first successful poll always triggers a build; identical later
                        // replies do not.
                        var isNew = previousJson != json || previousMappingJson != mappingJson;

                        if (isNew)
                        {
                            // RunAsync is not awaited, so the worker records the new texts and
                            // keeps polling while the build runs; uidoc and doc are the ones
                            // captured when sync was switched on.
                            RevitTask.RunAsync(() => BuildModelCommand.CreateModelByProjectId(uidoc, doc, id));
                            previousJson = json;
                            previousMappingJson = mappingJson;
                        }
                        Thread.Sleep(250);
                    }
                });
            }
        }


    }
}
