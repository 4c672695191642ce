/*
 * Runs the export and sync commands by their names through the test host. Each test builds a fresh
 * project, presses a command, collects the dialogs it raised and reads back what was posted to the
 * hub under projects/1. Hub keys are forgotten or seeded first, so a stale post can't satisfy the
 * asserts. ProjectWithWallsAndFloor gives two 10-ft walls meeting at (20, 0) and a 20 by 20 floor
 * on the single level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Helix.Tests
{
    public class ExportTests
    {
        private static Document ProjectWithWallsAndFloor()
        {
            var doc = Revit.NewProject();
            var level = Revit.All<Level>(doc).Single();
            // The first basic wall type is used, so stacked and curtain kinds are skipped.
            var wallType = Revit.All<WallType>(doc).First(t => t.Kind == WallKind.Basic);
            var floorType = Revit.All<FloorType>(doc).Single();
            using (var t = new Transaction(doc, "model"))
            {
                t.Start();
                Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), wallType.Id, level.Id, 10, 0, false, false);
                Wall.Create(doc, Line.CreateBound(new XYZ(20, 0, 0), new XYZ(20, 20, 0)), wallType.Id, level.Id, 10, 0, false, false);
                var corners = new[] { XYZ.Zero, new XYZ(20, 0, 0), new XYZ(20, 20, 0), new XYZ(0, 20, 0) };
                // Each corner joins the next, and (i + 1) % 4 closes the loop back to the origin.
                var loop = CurveLoop.Create(corners.Select((p, i) => (Curve)Line.CreateBound(p, corners[(i + 1) % 4])).ToList());
                Floor.Create(doc, new List<CurveLoop> { loop }, floorType.Id, level.Id);
                t.Commit();
            }
            return doc;
        }

        [Fact]
        public void ExportActiveViewPostsEachElementWithItsGeometryAndTheTypes()
        {
            // Both keys are forgotten, so what is read below was posted by this run.
            Hub.Forget("revitexport");
            Hub.Forget("revittypes");
            var doc = ProjectWithWallsAndFloor();
            // The wall starting at x 20 is the one running from (20, 0) to (20, 20).
            var wall = Revit.All<Wall>(doc).Single(w => ((LocationCurve)w.Location).Curve.GetEndPoint(0).X == 20);
            FamilyInstance door;
            using (var t = new Transaction(doc, "door"))
            {
                t.Start();
                doc.LoadFamilySymbol(@"C:\Families\Single Door.rfa", "36\" x 84\"", out var symbol);
                // Revit needs a family symbol activated before an instance of it is placed. The
                // door sits at (20, 10), midway along that wall.
                symbol.Activate();
                door = doc.Create.NewFamilyInstance(new XYZ(20, 10, 0), symbol, wall, Revit.All<Level>(doc).Single(), StructuralType.NonStructural);
                t.Commit();
            }

            var dialogs = Revit.DialogsDuring(() => Revit.Press("Export Active View"));

            Assert.Equal("Export Complete!", dialogs.Single().MainInstruction);
            var scene = JObject.Parse(Hub.Get("projects/1/model/revitexport"));
            var objects = (JArray)scene["object"]["children"];
            // Four objects are expected, the door, the floor and the two walls, compared in sorted
            // order.
            Assert.Equal(new[] { "Doors", "Floors", "Walls", "Walls" }, objects.Select(o => (string)o["categoryName"]).OrderBy(c => c));
            foreach (var o in objects)
            {
                var data = scene["geometries"].Single(g => (string)g["uuid"] == (string)o["geometry"])["data"];
                // Vertices are a flat x, y, z list. At least 8 points means at least a box's
                // corners, and faces must be whole index triples pointing at existing points.
                int points = ((JArray)data["vertices"]).Count / 3;
                Assert.True(points >= 8);
                Assert.Equal(0, ((JArray)data["faces"]).Count % 3);
                Assert.All(data["faces"], f => Assert.InRange((int)f, 0, points - 1));
                Assert.Contains(scene["materials"], m => (string)m["uuid"] == (string)o["material"]);
            }
            // The door's corner (-1.5, -0.25, 0) in its family, turned with the wall and moved to (20, 10, 0), in inches.
            var doorGeometry = (string)objects.Single(o => (string)o["uuid"] == door.UniqueId)["geometry"];
            var doorVertices = scene["geometries"].Single(g => (string)g["uuid"] == doorGeometry)["data"]["vertices"].Select(v => (double)v).ToList();
            // A quarter turn takes (-1.5, -0.25) to (0.25, -1.5), and adding (20, 10) gives
            // (20.25, 8.5) ft, which is 243 and 102 inches.
            Assert.Contains(Enumerable.Range(0, doorVertices.Count / 3), i =>
                Math.Abs(doorVertices[3 * i] - 243) < 1e-6 && Math.Abs(doorVertices[3 * i + 1] - 102) < 1e-6 && Math.Abs(doorVertices[3 * i + 2]) < 1e-6);
            // The export also posts the type list, read back under the mapping path.
            Assert.NotEmpty(JArray.Parse(Hub.Get("projects/1/mapping/revittypes")));
        }

        [Fact]
        public void ExportNeedsA3DView()
        {
            Hub.Forget("revitexport");
            var doc = ProjectWithWallsAndFloor();
            // With a plan active, the export must show the 3D-view message and post nothing. Get
            // gives an empty string for the forgotten key.
            Revit.Host.Activate(Revit.All<ViewPlan>(doc).Single());

            var dialogs = Revit.DialogsDuring(() => Revit.Press("Export Active View"));

            Assert.Contains(dialogs, d => d.MainContent == "To export your Revit model, your active view must be a 3D view.");
            Assert.Equal("", Hub.Get("projects/1/model/revitexport"));
        }

        [Fact]
        public void SyncFamilyTypesPostsTheDocumentsTypesAndThePlaceholders()
        {
            Hub.Forget("revittypes");
            var doc = Revit.NewProject();
            using (var t = new Transaction(doc, "families"))
            {
                t.Start();
                doc.LoadFamilySymbol(@"C:\Families\Single Door.rfa", "36\" x 84\"", out _);
                doc.LoadFamilySymbol(@"C:\Families\Fixed Window.rfa", "24\" x 48\"", out _);
                t.Commit();
            }

            Revit.Press("Sync Family Types");

            var families = JArray.Parse(Hub.Get("projects/1/mapping/revittypes"));
            var counts = families.GroupBy(f => (string)f["MappableCategory"]).ToDictionary(g => g.Key, g => g.Count());
            // The whole dictionary is compared, so any added, missing or recounted category fails
            // the test.
            Assert.Equal(TypeCounts, counts);
            Assert.Contains(families, f => (string)f["FamilyName"] == "Single Door - 36\" x 84\"");
            Assert.Contains(families, f => (string)f["FamilyName"] == "Default" && (string)f["MappableCategory"] == "Materials");
        }

        /// <summary>
        /// Expected number of posted entries per MappableCategory for a new project with one door
        /// type and one window type loaded.
        /// </summary>
        private static readonly Dictionary<string, int> TypeCounts = new Dictionary<string, int>
        {
            { "Walls", 1 }, { "CurtainWalls", 1 }, { "Roofs", 1 }, { "Ceilings", 1 }, { "Floors", 1 },
            { "Windows", 1 }, { "Doors", 1 }, { "Materials", 1 },
            { "DirectShapes", 15 }, { "DXF", 12 }, { "OBJ", 12 }, { "Topography", 1 }
        };

        [Fact]
        public void ExportLevelsPostsTheLevelsOfThe3DView()
        {
            var doc = Revit.NewProject();
            using (var t = new Transaction(doc, "level"))
            {
                t.Start();
                // A level at elevation 12 joins the project's level at 0, hence 2 Levels Synced
                // and elevations 0 and 12.
                Level.Create(doc, 12);
                t.Commit();
            }

            var dialogs = Revit.DialogsDuring(() => Revit.Press("Export Levels"));

            Assert.Equal("2 Levels Synced", dialogs.Single().MainContent);
            var levels = JArray.Parse(Hub.Get("projects/1/model/levels"));
            Assert.Equal(new[] { 0.0, 12.0 }, levels.Select(l => (double)l["elevation"]).OrderBy(e => e));
            // Each level's bounding box must start at its own elevation, and revitId must carry
            // the level's UniqueId.
            Assert.All(levels, l => Assert.Equal((double)l["elevation"], (double)l["boundingBox"]["Min"]["Z"]));
            Assert.Equal(Revit.All<Level>(doc).Select(l => l.UniqueId).OrderBy(u => u), levels.Select(l => (string)l["revitId"]).OrderBy(u => u));
        }

        [Fact]
        public void ExportLevelsNeedsA3DViewWithLevels()
        {
            var doc = Revit.NewProject();
            // The key is seeded with [], so the last check shows that neither press posted over
            // it.
            Hub.Post("projects/1/model/levels", "[]");
            Revit.Host.Activate(Revit.All<ViewPlan>(doc).Single());
            var planDialogs = Revit.DialogsDuring(() => Revit.Press("Export Levels"));

            Revit.Host.Activate(Revit.All<View3D>(doc).Single());
            using (var t = new Transaction(doc, "no levels"))
            {
                t.Start();
                // Deleting the only level leaves the 3D view with no level to export.
                doc.Delete(Revit.All<Level>(doc).Single().Id);
                t.Commit();
            }
            var emptyDialogs = Revit.DialogsDuring(() => Revit.Press("Export Levels"));

            Assert.Equal("To export your Revit levels, your active view must be a 3D view.", planDialogs.Single().MainContent);
            Assert.Equal("No Levels to export!", emptyDialogs.Single().MainContent);
            Assert.Equal("[]", Hub.Get("projects/1/model/levels"));
        }
    }
}
