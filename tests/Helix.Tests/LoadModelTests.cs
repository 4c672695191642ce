/*
 * Loads hub models into fresh Revit projects through the Load Model button and checks the elements
 * built, the per-element statuses the hub stores, and what happens on a repeated load, changed
 * input, unusual geometry, a component given as an OBJ file and an empty model. Most tests post to
 * project 1, starting from the sample model and mapping files and altering the JSON before
 * posting. Two tests parse or serialize model types directly, without the hub or a document.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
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
        /// <summary>
        /// Posts the model first and then the mapping, both to project 1.
        /// </summary>
        private static void PostModel(JObject model)
        {
            Hub.Post("projects/1/model", model.ToString());
            Hub.Post("projects/1/mapping", Revit.Data("mapping.json"));
        }

        private static JObject SampleModel() => JObject.Parse(Revit.Data("model.json"));

        /// <summary>
        /// The ids of every non-type element; comparing two such arrays shows whether elements were
        /// kept or deleted and rebuilt.
        /// </summary>
        private static int[] Ids(Document doc) => new FilteredElementCollector(doc).WhereElementIsNotElementType().Select(e => e.Id.IntegerValue).ToArray();

        [Fact]
        public void LoadModelBuildsTheHubModelAndReportsEachElement()
        {
            Hub.Forget("revitimportstatus");
            PostModel(SampleModel());
            var doc = Revit.NewProject();

            Assert.Equal(Result.Succeeded, Revit.Press("Load Model"));

            // Level 1 comes with the new project; the model's own two levels stand at 0 and 10 ft.
            Assert.Equal(new[] { 0.0, 10.0 }, Revit.All<Level>(doc).Where(l => l.Name != "Level 1").Select(l => l.Elevation).OrderBy(e => e));
            var walls = Revit.All<Wall>(doc);
            Assert.Equal(4, walls.Count);
            Assert.All(walls, w => Assert.Equal("Helix Wall", w.WallType.Name));
            Assert.Single(Revit.All<Floor>(doc));
            Assert.Single(Revit.All<FootPrintRoof>(doc));
            var door = Revit.All<FamilyInstance>(doc).Single(f => f.Symbol.Name == "Helix Door");
            // The door and window must be hosted by the walls built from the same model.
            Assert.Contains(door.Host, walls);
            Assert.True(((LocationPoint)door.Location).Point.IsAlmostEqualTo(new XYZ(10, 0, 0)));
            Assert.Single(Revit.All<FamilyInstance>(doc), f => f.Symbol.Name == "Helix Window" && walls.Contains(f.Host));
            // The one generic component built as a DirectShape lands in the Furniture category.
            Assert.Equal(BuiltInCategory.OST_Furniture, Assert.Single(Revit.All<DirectShape>(doc)).Category.BuiltInCategory);
            var cabinet = Revit.All<FamilyInstance>(doc).Single(f => f.Symbol.Family.Name.StartsWith("Cabinet"));
            Assert.Equal(BuiltInCategory.OST_Casework, cabinet.Category.BuiltInCategory);
            Assert.True(((LocationPoint)cabinet.Location).Point.IsAlmostEqualTo(new XYZ(11.5, 11.5, 0)));
            var family = cabinet.Symbol.Family;
            // The cabinet's family carries the hub project id and its own UniqueId in its schema
            // fields; Level 1, not built from the hub, has an empty project id.
            Assert.Equal("1", family.GetSketchupProjectIdSchemaField());
            Assert.Equal(family.UniqueId, family.GetRevitUniqueIdSchemaField());
            Assert.Equal("", Revit.All<Level>(doc).Single(l => l.Name == "Level 1").GetSketchupProjectIdSchemaField());

            // one status per element (two levels, four walls, door, window, roof, floor, two generic) and one for the material
            var statuses = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            Assert.Equal(13, statuses.Count);
            Assert.All(statuses, s => Assert.Equal((int)HelixCreationStatus.Success, (int)s["Status"]));
            // The status report window lists the same entries as the hub, in the same order.
            Assert.Equal(statuses.Select(s => (string)s["SketchupPersistentId"]), StatusReportViewModel.Instance.Statuses.Select(s => s.SketchupPersistentId));
        }

        [Fact]
        public void SyncKeepsWhatIsUnchangedAndRebuildsWhatChanged()
        {
            var model = SampleModel();
            PostModel(model);
            var doc = Revit.NewProject();
            Revit.Press("Load Model");
            // A second load of an unchanged model keeps every element id and does not load the
            // cabinet family twice, so nothing is deleted and rebuilt.
            var firstIds = Ids(doc);

            Revit.Press("Load Model");
            Assert.Equal(firstIds, Ids(doc));
            Assert.Single(Revit.All<Family>(doc), f => f.Name.StartsWith("Cabinet"));

            // the wall along x = 240 holds the window: the wall along y = 240 holds nothing
            var faces = (JArray)model["face_elements"];
            // Dropping face 13 and marking component 61 Ignore must delete both on the next load.
            faces.Single(f => (int)f["persistentId"] == 13).Remove();
            var generic = ((JArray)model["component_elements"]).Single(c => (int)c["persistentId"] == 61);
            generic["export_option"] = (int)ExportOption.Ignore;
            PostModel(model);
            Revit.Press("Load Model");

            Assert.Equal(3, Revit.All<Wall>(doc).Count);
            // A wall whose whole curve lies beyond 19 ft in Y would be the one along y = 240 (20
            // ft); it must be gone.
            Assert.DoesNotContain(Revit.All<Wall>(doc), w => ((LocationCurve)w.Location).Curve.Tessellate().All(p => p.Y > 19));
            Assert.Empty(Revit.All<DirectShape>(doc));
            var removed = firstIds.Except(Ids(doc)).ToList();
            // Exactly two ids disappear, the wall and the DirectShape; the door and window
            // survive.
            Assert.Equal(2, removed.Count);
            var statuses = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            Assert.DoesNotContain(statuses, s => (string)s["SketchupPersistentId"] == "61" || (string)s["SketchupPersistentId"] == "13");
        }

        /// <summary>
        /// Builds the X/Y/Z point object that the model JSON uses.
        /// </summary>
        private static JObject Point(double x, double y, double z) => new JObject { ["X"] = x, ["Y"] = y, ["Z"] = z };

        [Fact]
        public void OddInputStillLoads()
        {
            var model = SampleModel();
            // A 4x4 identity transform; rows hold the axes, and the last row holds the
            // translation, as the OBJ test shows.
            var identity = JArray.Parse("[[1,0,0,0],[0,1,0,0],[0,0,1,0],[0,0,0,1]]");
            // the floor's loop starts halfway along an edge
            var floorFace = ((JArray)model["face_elements"]).Single(f => (int)f["persistentId"] == 21);
            // The loop starts at (120, 0), midway along the edge from (0, 0) to (240, 0), so it
            // has a collinear vertex; the floor must still come out as a six-faced box with a
            // corner at the origin.
            floorFace["outerLoop"] = new JArray(Point(120, 0, 0), Point(240, 0, 0), Point(240, 240, 0), Point(0, 240, 0), Point(0, 0, 0));
            // the cabinet's material differs from the table's only in case
            var components = (JArray)model["component_elements"];
            // The case-different material still gets its own status entry under its name, checked
            // below.
            components.Single(c => (int)c["persistentId"] == 62)["representation"][0]["frontFaceMaterial"] = new JObject { ["name"] = "oak", ["color"] = new JArray(150, 110, 60, 255) };
            // terrain with two heights at one plan position, the higher first
            var vertices = new[] { Point(0, 0, 120), Point(0, 0, 60), Point(240, 0, 0), Point(0, 240, 0) }
                .Select((p, i) => new JObject { ["index"] = i, ["position"] = p });
            // Category 9 builds a topography surface; vertices 0 and 1 share plan point (0, 0) at
            // heights 120 and 60.
            components.Add(new JObject { ["category"] = 9, ["persistentId"] = 81, ["projectId"] = "1", ["transform"] = identity,
                ["representation"] = new JArray(new JObject { ["meshVertices"] = new JArray(vertices), ["face"] = JArray.Parse("[[0,2,3]]") }) });
            // a pipe, in a document without piping system types
            model["line_elements"] = new JArray(new JObject { ["category"] = 10, ["persistentId"] = 71, ["projectId"] = "1", ["transform"] = identity,
                ["startPoint"] = Point(0, 120, 100), ["endPoint"] = Point(240, 120, 100) });
            Hub.Forget("revitimportstatus");
            PostModel(model);
            var doc = Revit.NewProject();
            // Deleting every piping system type leaves the pipe without a system, so its status
            // must be Failed while the rest still loads.
            using (var t = new Transaction(doc, "no piping systems"))
            {
                t.Start();
                foreach (var system in Revit.All<PipingSystemType>(doc)) doc.Delete(system.Id);
                t.Commit();
            }

            Revit.Press("Load Model");

            var statuses = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            Assert.Equal((int)HelixCreationStatus.Failed, (int)statuses.Single(s => (string)s["SketchupPersistentId"] == "71")["Status"]);
            Assert.Contains(statuses, s => (string)s["SketchupPersistentId"] == "oak");
            var floor = Assert.Single(Revit.All<Floor>(doc)).get_Geometry(new Options()).OfType<Solid>().Single();
            Assert.Equal(6, floor.Faces.Count());
            Assert.Contains(floor.Faces.SelectMany(f => f.Triangulate().Vertices), v => v.X == 0 && v.Y == 0);
            var terrain = Assert.Single(Revit.All<TopographySurface>(doc)).get_Geometry(new Options()).OfType<Mesh>().Single();
            // The highest vertex is 10 ft, which is height 120, so the higher of the two points at
            // (0, 0) is kept.
            Assert.Equal(10, terrain.Vertices.Max(v => v.Z), 6);
        }

        [Fact]
        public void AnObjElementStandsWhereItWasDrawn()
        {
            // a one-foot cube drawn at (10, 10, 0) ft, where the element stands
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "helix-obj-" + Guid.NewGuid().ToString("N"))).FullName;
            var obj = Path.Combine(folder, "Crate.obj");
            // Eight cube corners already at 10 to 11 ft, with twelve triangles, two per face.
            File.WriteAllText(obj, "v 10 10 0\nv 11 10 0\nv 11 11 0\nv 10 11 0\nv 10 10 1\nv 11 10 1\nv 11 11 1\nv 10 11 1\n" +
                "f 1 3 2\nf 1 4 3\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\nf 2 3 7\nf 2 7 6\nf 3 4 8\nf 3 8 7\nf 4 1 5\nf 4 5 8\n");
            var model = SampleModel();
            // The cabinet is deep-cloned so the original component stays in the model; the clone
            // gets id 63 and the OBJ export option.
            var crate = (JObject)((JArray)model["component_elements"]).Single(c => (int)c["persistentId"] == 62).DeepClone();
            crate["persistentId"] = 63;
            crate["name"] = "Crate";
            crate["export_option"] = (int)ExportOption.Obj;
            crate["file_path"] = obj;
            // A translation of 120 in the last row also means 10 ft; a bounding box of exactly
            // (10,10,0) to (11,11,1) shows the offset is not applied on top of the drawn
            // coordinates.
            crate["transform"] = JArray.Parse("[[1,0,0,0],[0,1,0,0],[0,0,1,0],[120,120,0,1]]");
            ((JArray)model["component_elements"]).Add(crate);
            PostModel(model);
            var doc = Revit.NewProject();

            Revit.Press("Load Model");

            var placed = Revit.All<FamilyInstance>(doc).Single(f => f.Symbol.Family.Name.StartsWith("Crate")).get_BoundingBox(null);
            Assert.True(placed.Min.IsAlmostEqualTo(new XYZ(10, 10, 0), 1e-6) && placed.Max.IsAlmostEqualTo(new XYZ(11, 11, 1), 1e-6));
        }

        [Fact]
        public void AWallOpeningIsOfferedInBothOrientations()
        {
            // A wall facing -Y, 240 by 120 in the XZ plane, with one 60 by 60 opening.
            var wall = new JObject { ["category"] = 1, ["persistentId"] = 15, ["projectId"] = "1", ["normal"] = Point(0, -1, 0),
                ["outerLoop"] = new JArray(Point(0, 0, 0), Point(240, 0, 0), Point(240, 0, 120), Point(0, 0, 120)),
                ["innerLoops"] = new JArray { new JArray(Point(60, 0, 30), Point(120, 0, 30), Point(120, 0, 90), Point(60, 0, 90)) } };
            // ParseModel turns the JSON straight into elements, with no hub or document involved.
            var face = (HelixFaceElement)HelixUtilities.ParseModel(new JObject { ["face_elements"] = new JArray(wall) }.ToString()).Elements.Single();

            // The last two parts of the profile each hold the one opening loop, and they must wind
            // in opposite directions about the face normal.
            var (_, first, second) = face.GetProfile();

            var normal = face.Normal.ToXYZ();
            Assert.NotEqual(first.Single().IsCounterclockwise(normal), second.Single().IsCounterclockwise(normal));
        }

        [Fact]
        public void ABoundaryRoundTripsThroughJson()
        {
            // Three points round-trip through Newtonsoft; their X values show that order is kept.
            var boundary = new RalveZo.BIM.ClosedPolyLinePath(new[] { new RalveZo.BIM.Vector3(0, 0, 0), new RalveZo.BIM.Vector3(240, 0, 0), new RalveZo.BIM.Vector3(240, 240, 0) });

            var copy = Newtonsoft.Json.JsonConvert.DeserializeObject<RalveZo.BIM.ClosedPolyLinePath>(Newtonsoft.Json.JsonConvert.SerializeObject(boundary));

            Assert.Equal(new[] { 0.0, 240, 240 }, copy.Points.Select(p => p.X));
        }

        [Fact]
        public void AnEmptyModelShowsTheDialogAndBuildsNothing()
        {
            // An empty body stands for an empty model.
            Hub.Post("projects/1/model", "");
            var doc = Revit.NewProject();
            var before = Ids(doc);

            // DialogsDuring gathers only the TaskDialogs shown while the button ran.
            var dialogs = Revit.DialogsDuring(() => Revit.Press("Load Model"));

            Assert.Contains(dialogs, d => d.MainContent != null && d.MainContent.Contains("Current model is empty"));
            // No element is added or removed when the model is empty.
            Assert.Equal(before, Ids(doc));
        }
    }
}
