/*
 * Drives live sync end to end. It posts mapping and model data to the hub, toggles the Live Sync
 * Model button, then runs Revit's pending external events until the wall count in a project
 * matches the posted model. It checks that the sync follows the most recently opened project,
 * leaves the earlier one as it was, and stops once the button is pressed again.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using RalveZo.Helix.Revit;
using RalveZo.Helix.Revit.Settings;
using Xunit;

namespace Helix.Tests
{
    public class LiveSyncTests
    {
        /// <summary>
        /// Keeps only the first count walls (face elements of category 1) and the category 0
        /// components. With count 3, the fourth wall onward is removed; ToList lets the removal run
        /// without changing the list being walked.
        /// </summary>
        private static JObject ModelWithWalls(int count)
        {
            var model = JObject.Parse(Revit.Data("model.json"));
            var walls = ((JArray)model["face_elements"]).Where(f => (int)f["category"] == 1).ToList();
            foreach (var wall in walls.Skip(count)) wall.Remove();
            model["component_elements"] = new JArray(((JArray)model["component_elements"]).Where(c => (int)c["category"] == 0));
            return model;
        }

        private static int Walls(Document doc) => Revit.All<Wall>(doc).Count;

        [Fact]
        public void LiveSyncBuildsChangesFollowsTheActiveDocumentAndStops()
        {
            Hub.Post("projects/1/mapping", Revit.Data("mapping.json"));
            Hub.Post("projects/1/model", ModelWithWalls(4).ToString());
            var first = Revit.NewProject();
            try
            {
                Revit.Press("Live Sync Model");
                Assert.True(RunModes.LiveSyncModelEnabled);
                Assert.Equal("Resources.SyncModel-Blue_32x32px.png", HelixApp.Instance.SyncModelToHubPushButton.IconName);
                // PumpUntil runs raised events for up to 10 seconds, so the build happens only
                // while it pumps.
                Assert.True(Revit.PumpUntil(() => Walls(first) == 4));

                Hub.Post("projects/1/model", ModelWithWalls(3).ToString());
                Assert.True(Revit.PumpUntil(() => Walls(first) == 3));

                // A newly opened project becomes the sync target without pressing the button
                // again.
                var second = Revit.NewProject();
                Assert.True(RunModes.LiveSyncModelEnabled);
                Assert.True(Revit.PumpUntil(() => Walls(second) == 3));
                Hub.Post("projects/1/model", ModelWithWalls(2).ToString());
                Assert.True(Revit.PumpUntil(() => Walls(second) == 2));
                // A condition that is never true pumps for a full second, which gives any stray
                // update time to reach the first project; it must still have three walls.
                Revit.PumpUntil(() => false, 1);
                Assert.Equal(3, Walls(first));

                Revit.Press("Live Sync Model");
                Assert.False(RunModes.LiveSyncModelEnabled);
                Assert.Equal("Resources.SyncModel_32x32px.png", HelixApp.Instance.SyncModelToHubPushButton.IconName);
                // After live sync is switched off, a one-wall model must leave the second project
                // at two walls.
                Hub.Post("projects/1/model", ModelWithWalls(1).ToString());
                Revit.PumpUntil(() => false, 1);
                Assert.Equal(2, Walls(second));
            }
            finally
            {
                // Resets the static flag even when an assertion fails, so later tests do not start
                // with live sync on.
                RunModes.LiveSyncModelEnabled = false;
            }
        }
    }
}
