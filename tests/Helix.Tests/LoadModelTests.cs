using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RalveZo.Helix.Revit;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.UI.ViewModels;
using Xunit;

namespace Helix.Tests
{
    public class LoadModelTests
    {
        private static void PostModel(JObject model)
        {
            Hub.Post("projects/1/model", model.ToString());
            Hub.Post("projects/1/mapping", Revit.Data("mapping.json"));
        }

        private static JObject SampleModel() => JObject.Parse(Revit.Data("model.json"));

        private static int[] Ids(Document doc) => new FilteredElementCollector(doc).WhereElementIsNotElementType().Select(e => e.Id.IntegerValue).ToArray();

        [Fact]
        public void LoadModelBuildsTheHubModelAndReportsEachElement()
        {
            Hub.Forget("revitimportstatus");
            PostModel(SampleModel());
            var doc = Revit.NewProject();

            Assert.Equal(Result.Succeeded, Revit.Press("Load Model"));

            Assert.Equal(new[] { 0.0, 10.0 }, Revit.All<Level>(doc).Where(l => l.Name != "Level 1").Select(l => l.Elevation).OrderBy(e => e));
            var walls = Revit.All<Wall>(doc);
            Assert.Equal(4, walls.Count);
            Assert.All(walls, w => Assert.Equal("Helix Wall", w.WallType.Name));
            Assert.Single(Revit.All<Floor>(doc));
            Assert.Single(Revit.All<FootPrintRoof>(doc));
            var door = Revit.All<FamilyInstance>(doc).Single(f => f.Symbol.Name == "Helix Door");
            Assert.Contains(door.Host, walls);
            Assert.True(((LocationPoint)door.Location).Point.IsAlmostEqualTo(new XYZ(10, 0, 0)));
            Assert.Single(Revit.All<FamilyInstance>(doc), f => f.Symbol.Name == "Helix Window" && walls.Contains(f.Host));
            Assert.Equal(BuiltInCategory.OST_Furniture, Assert.Single(Revit.All<DirectShape>(doc)).Category.BuiltInCategory);
            var cabinet = Revit.All<FamilyInstance>(doc).Single(f => f.Symbol.Family.Name.StartsWith("Cabinet"));
            Assert.Equal(BuiltInCategory.OST_Casework, cabinet.Category.BuiltInCategory);
            Assert.True(((LocationPoint)cabinet.Location).Point.IsAlmostEqualTo(new XYZ(11.5, 11.5, 0)));
            var family = cabinet.Symbol.Family;
            Assert.Equal("1", family.GetSketchupProjectIdSchemaField());
            Assert.Equal(family.UniqueId, family.GetRevitUniqueIdSchemaField());

            // one status per element (two levels, four walls, door, window, roof, floor, two generic) and one for the material
            var statuses = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            Assert.Equal(13, statuses.Count);
            Assert.All(statuses, s => Assert.Equal((int)HelixCreationStatus.Success, (int)s["Status"]));
            Assert.Equal(statuses.Select(s => (string)s["SketchupPersistentId"]), StatusReportViewModel.Instance.Statuses.Select(s => s.SketchupPersistentId));
        }

        [Fact]
        public void SyncKeepsWhatIsUnchangedAndRebuildsWhatChanged()
        {
            var model = SampleModel();
            PostModel(model);
            var doc = Revit.NewProject();
            Revit.Press("Load Model");
            var firstIds = Ids(doc);

            Revit.Press("Load Model");
            Assert.Equal(firstIds, Ids(doc));
            Assert.Single(Revit.All<Family>(doc), f => f.Name.StartsWith("Cabinet"));

            // the wall along x = 240 holds the window: the wall along y = 240 holds nothing
            var faces = (JArray)model["face_elements"];
            faces.Single(f => (int)f["persistentId"] == 13).Remove();
            var generic = ((JArray)model["component_elements"]).Single(c => (int)c["persistentId"] == 61);
            generic["export_option"] = (int)ExportOption.Ignore;
            PostModel(model);
            Revit.Press("Load Model");

            Assert.Equal(3, Revit.All<Wall>(doc).Count);
            Assert.DoesNotContain(Revit.All<Wall>(doc), w => ((LocationCurve)w.Location).Curve.Tessellate().All(p => p.Y > 19));
            Assert.Empty(Revit.All<DirectShape>(doc));
            var removed = firstIds.Except(Ids(doc)).ToList();
            Assert.Equal(2, removed.Count);
            var statuses = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            Assert.DoesNotContain(statuses, s => (string)s["SketchupPersistentId"] == "61" || (string)s["SketchupPersistentId"] == "13");
        }

        [Fact]
        public void AnEmptyModelShowsTheDialogAndBuildsNothing()
        {
            Hub.Post("projects/1/model", "");
            var doc = Revit.NewProject();
            var before = Ids(doc);

            var dialogs = Revit.DialogsDuring(() => Revit.Press("Load Model"));

            Assert.Contains(dialogs, d => d.MainContent != null && d.MainContent.Contains("Current model is empty"));
            Assert.Equal(before, Ids(doc));
        }
    }
}
