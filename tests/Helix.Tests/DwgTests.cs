/*
 * Checks how an imported drawing's layers become Revit elements, from the window's mapping rows
 * down to the geometry helpers. The end-to-end tests build a project with plan.dxf imported and
 * set the window view model's static UIApplication before building rows. Each row's option list is
 * waited for with Revit.PumpUntil. The rows are turned into a DWGMapping through the non-public
 * MakeDwgMapping, and ElementsByImportInstanceLayerCommand is run on it. The other tests feed
 * small hand-made lines, vertices and blocks to the joining, center-line, juncture and gap-closing
 * helpers, and round-trip a mapping through the hub and a JSON file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit;
using RalveZo.Helix.Revit.Commands;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.Models.DWG;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using RalveZo.Helix.Revit.UI.ViewModels;
using Xunit;

namespace Helix.Tests
{
    public class DwgTests
    {
        /// <summary>
        /// Wall thicknesses in feet, the unit the asserts compare in: 8/12 ≈ 0.6667 and 4/12 ≈
        /// 0.3333.
        /// </summary>
        private const double Wall8 = 8.0 / 12, Wall4 = 4.0 / 12;

        /// <summary>A project with door, column and a 4" wall type, its plan active and the drawing imported and selected.</summary>
        private static Document ProjectWithDrawing()
        {
            var doc = Revit.NewProject();
            using (var t = new Transaction(doc, "types"))
            {
                t.Start();
                doc.LoadFamilySymbol(@"C:\Families\Single Door.rfa", "36\" x 84\"", out _);
                doc.LoadFamilySymbol(@"C:\Families\Square Column.rfa", "12\" x 12\"", out _);
                // The first wall type is duplicated and given a single structural layer 4 inches
                // thick, so the wall row can later pick it by the name ending Interior - 4".
                var interior = (WallType)Revit.All<WallType>(doc).First().Duplicate("Interior - 4\"");
                interior.SetCompoundStructure(CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, Wall4, ElementId.InvalidElementId));
                t.Commit();
            }
            Revit.Host.Activate(Revit.All<ViewPlan>(doc).Single());
            Revit.Host.ImportDxf(Path.Combine(Revit.Folder, "Data", "plan.dxf"));
            return doc;
        }

        /// <summary>A mapped row as the window makes it: its options listed for its category, then chosen.</summary>
        private static MappableDWGLayerViewModel Row(string layer, string category, Action<MappableDWGLayerViewModel> choose = null)
        {
            // The category is matched by its exact CategoryName among PossibleCategories, and
            // Single throws if none or several match.
            var row = new MappableDWGLayerViewModel(new DWGLayerViewModel(layer),
                DwgToRevitWindowViewModel.PossibleCategories.Single(c => c.CategoryName == category));
            // The option listing runs as a task, and the test pumps until it completes, so
            // FamilyTypes is filled before choose picks from it.
            var listing = row.UpdateOptionsOnCategoryChanged();
            Assert.True(Revit.PumpUntil(() => listing.IsCompleted));
            choose?.Invoke(row);
            return row;
        }

        /// <summary>
        /// Invokes the non-public instance method MakeDwgMapping on a new window view model, passes
        /// the rows as a List and casts the result to DWGMapping.
        /// </summary>
        private static DWGMapping Mapping(params MappableDWGLayerViewModel[] rows) =>
            (DWGMapping)typeof(DwgToRevitWindowViewModel).GetMethod("MakeDwgMapping", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new DwgToRevitWindowViewModel(), new object[] { rows.ToList() });

        private static ElementViewModel Type(MappableDWGLayerViewModel row, string name) => row.FamilyTypes.Single(f => f.Name.EndsWith(name));

        [Fact]
        public void DrawingLayersBecomeWallsDoorsColumnsAndPipes()
        {
            var doc = ProjectWithDrawing();
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var walls = Row("A-WALL", "Walls", row =>
            {
                // With several types per row, the first mapper gives the 4-inch type to values
                // below 0.5, and an added GreaterThan mapper gives the 8-inch type. 0.5 lies
                // between Wall4 (0.3333) and Wall8 (0.6667), so below the partition is 4-inch and
                // the bottom wall 8-inch. mappers refers to the set's list, so the added mapper is
                // read back at index 1.
                row.DisplayedSelectionFamilyTypeMode = FamilyTypeSelectionMode.MultipleFamilyTypeSelection;
                var mappers = row.FamilyMapperSet.FamilyMapperOrFamilyMapperSets;
                mappers[0].SelectedFamilyType = Type(row, "Interior - 4\"");
                mappers[0].CurrentFilterEval = MapperEvaluator.LessThan;
                mappers[0].CurrentUserInput = 0.5;
                row.FamilyMapperSet.AddFamilyMapper(MapperEvaluator.GreaterThan);
                mappers[1].SelectedFamilyType = Type(row, "Generic - 8\"");
            });
            var doors = Row("A-DOOR", "Doors");
            var columns = Row("S-COLS", "Columns");
            // Pipes use the type named exactly Default - 2", and its diameter is checked below as
            // 2/12 ft.
            var pipes = Row("P-PIPE", "Pipes", row => row.SelectedFamilyType = row.FamilyTypes.Single(f => f.Name == "Default - 2\""));
            // The shared status list is emptied, so the Success check at the end covers only this
            // run.
            StatusReportViewModel.Instance.ClearStatuses();

            var result = new ElementsByImportInstanceLayerCommand().Execute(Revit.Host.UIApplication, Mapping(walls, doors, columns, pipes), (_, __) => { });

            Assert.Equal(Result.Succeeded, result);
            var builtWalls = Revit.All<Wall>(doc);
            Assert.Equal(5, builtWalls.Count);
            // The bottom wall is the one with both ends at y = Wall8 / 2 ≈ 0.3333. Its ends are
            // expected at x 0.3333 and 19.6667, half a wall width in from 0 and 20, compared after
            // rounding to six places.
            var bottom = builtWalls.Single(w => Ends(w).All(p => Math.Abs(p.Y - Wall8 / 2) < 1e-6));
            Assert.Equal(new[] { Math.Round(Wall8 / 2, 6), Math.Round(20 - Wall8 / 2, 6) }, Ends(bottom).Select(p => Math.Round(p.X, 6)).OrderBy(x => x));
            Assert.Equal("Generic - 8\"", bottom.WallType.Name);
            // The partition is the wall whose ends both lie at x = 15.
            var partition = builtWalls.Single(w => Ends(w).All(p => Math.Abs(p.X - 15) < 1e-6));
            Assert.Equal("Interior - 4\"", partition.WallType.Name);

            var door = Revit.All<FamilyInstance>(doc).Single(f => f.Category.BuiltInCategory == BuiltInCategory.OST_Doors);
            // The door must be hosted by that same bottom wall and sit at x 10 on its center line.
            Assert.Same(bottom, door.Host);
            Assert.True(((LocationPoint)door.Location).Point.IsAlmostEqualTo(new XYZ(10, Wall8 / 2, 0), 1e-6));

            // Columns are sorted by y, so index 0 is the one at (5, 5) and index 1 the one at (5,
            // 15), whose rotation in radians is expected to be 45 degrees.
            var placedColumns = Revit.All<FamilyInstance>(doc).Where(f => f.Category.BuiltInCategory == BuiltInCategory.OST_Columns)
                .Select(f => (LocationPoint)f.Location).OrderBy(l => l.Point.Y).ToList();
            Assert.Equal(2, placedColumns.Count);
            Assert.True(placedColumns[0].Point.IsAlmostEqualTo(new XYZ(5, 5, 0), 1e-6));
            Assert.True(placedColumns[1].Point.IsAlmostEqualTo(new XYZ(5, 15, 0), 1e-6));
            Assert.Equal(45, placedColumns[1].Rotation * 180 / Math.PI, 6);

            var builtPipes = Revit.All<Pipe>(doc);
            Assert.Equal(2, builtPipes.Count);
            // Diameter is in feet: 2 inches is 2/12 ≈ 0.1667.
            Assert.All(builtPipes, p => Assert.Equal(2.0 / 12, p.Diameter, 6));

            // Assert.All passes on an empty list, so NotEmpty first makes sure statuses were
            // reported.
            Assert.NotEmpty(StatusReportViewModel.Instance.Statuses);
            Assert.All(StatusReportViewModel.Instance.Statuses, s => Assert.Equal(HelixCreationStatus.Success, s.Status));
        }

        [Fact]
        public void AnEmptyLayerKeepsTheLayersBeforeIt()
        {
            var doc = ProjectWithDrawing();
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var walls = Row("A-WALL", "Walls", row => row.SelectedFamilyType = Type(row, "Generic - 8\""));
            // The room separator row follows the wall row, and with one wall type for the whole
            // layer, six walls are expected to remain after both rows run.
            var separators = Row("S-COLS", "Room Separators");

            new ElementsByImportInstanceLayerCommand().Execute(Revit.Host.UIApplication, Mapping(walls, separators), (_, __) => { });

            Assert.Equal(6, Revit.All<Wall>(doc).Count);
        }

        [Fact]
        public void ATurnedDrawingStillHostsItsDoors()
        {
            var doc = ProjectWithDrawing();
            using (var t = new Transaction(doc, "turn"))
            {
                t.Start();
                // A quarter turn about the z axis through the origin maps (x, y) to (-y, x). So
                // the door at (10, Wall8 / 2) in the unturned drawing is expected at (-Wall8 / 2,
                // 10).
                ElementTransformUtils.RotateElement(doc, Revit.All<ImportInstance>(doc).Single().Id, Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
                t.Commit();
            }
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var walls = Row("A-WALL", "Walls", row => row.SelectedFamilyType = Type(row, "Generic - 8\""));

            new ElementsByImportInstanceLayerCommand().Execute(Revit.Host.UIApplication, Mapping(walls, Row("A-DOOR", "Doors")), (_, __) => { });

            var door = Revit.All<FamilyInstance>(doc).Single(f => f.Category.BuiltInCategory == BuiltInCategory.OST_Doors);
            Assert.True(((LocationPoint)door.Location).Point.IsAlmostEqualTo(new XYZ(-Wall8 / 2, 10, 0), 1e-6));
            Assert.NotNull(door.Host);
        }

        [Fact]
        public void ChangingARowsCategoryListsItsFamilyTypes()
        {
            ProjectWithDrawing();
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            // The row starts under Walls. Switching SelectedCategory to Doors lists its types
            // again without blocking, hence the pump until the one loaded door type appears.
            var row = Row("A-DOOR", "Walls");

            row.SelectedCategory = DwgToRevitWindowViewModel.PossibleCategories.Single(c => c.CategoryName == "Doors");

            Assert.True(Revit.PumpUntil(() => row.FamilyTypes.Count == 1));
            Assert.Equal("36\" x 84\"", row.FamilyTypes.Single().Name);
        }

        [Fact]
        public void AWallRowListsTheParametersOfAPlacedWall()
        {
            var doc = ProjectWithDrawing();
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var row = Row("A-WALL", "Walls");
            using (var t = new Transaction(doc, "wall"))
            {
                t.Start();
                // A wall of the row's selected type is placed first, and options are then listed
                // again for that type's UniqueId. Unconnected Height is a Revit wall instance
                // parameter.
                Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), row.SelectedFamilyType.ElementId, Revit.All<Level>(doc).First().Id, 10, 0, false, false);
                t.Commit();
            }

            var listing = row.UpdateOptionsOnCategoryChanged(row.SelectedFamilyType.UniqueId);

            Assert.True(Revit.PumpUntil(() => listing.IsCompleted));
            Assert.Contains(row.AvailableParameters, p => p.Name == "Unconnected Height");
        }

        [Fact]
        public void CenterLinesPairParallelLinesWithinTheJunctureWidths()
        {
            var doc = Revit.NewProject();
            // Center lines are wanted only for parallel lines between 0.25 and 1 apart. Pair
            // builds two 10-long lines along x, spacing apart in y.
            var layer = new MappableDWGLayer("A-WALL", (int)BuiltInCategory.OST_Walls) { FindCenterLine = true, MinimumJunctureWidth = 0.25, MaximumJunctureWidth = 1 };
            GeometryObject[] Pair(double spacing) => new GeometryObject[] { Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), Line.CreateBound(new XYZ(0, spacing, 0), new XYZ(10, spacing, 0)) };

            // A spacing of 0.5 is in range and gives one center line halfway, at y 0.25, with
            // width 0.5. A spacing of 0.1 is below the minimum and 3 is above the maximum, so both
            // give none.
            var (inside, width) = HelixDWGUtilities.CreateLinesFromLayerGeometry(doc, Pair(0.5), BuiltInCategory.OST_Walls, 0.035, layer, (_, __) => { });
            var (tooNarrow, _) = HelixDWGUtilities.CreateLinesFromLayerGeometry(doc, Pair(0.1), BuiltInCategory.OST_Walls, 0.035, layer, (_, __) => { });
            var (tooWide, _) = HelixDWGUtilities.CreateLinesFromLayerGeometry(doc, Pair(3), BuiltInCategory.OST_Walls, 0.035, layer, (_, __) => { });

            var center = Assert.Single(inside);
            Assert.Equal(0.5, center.ParentWidth, 6);
            Assert.Equal(0.5, width, 6);
            Assert.True(center.RevitLine.GetEndPoint(0).IsAlmostEqualTo(new XYZ(0, 0.25, 0)) && center.RevitLine.GetEndPoint(1).IsAlmostEqualTo(new XYZ(10, 0.25, 0)));
            Assert.Empty(tooNarrow);
            Assert.Empty(tooWide);
        }

        [Fact]
        public void CollinearLinesJoinOverTheirWholeSpan()
        {
            Line L(double x0, double y0, double x1, double y1) => Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0));

            // The 3-7 segment overlaps both 0-4 and 6-10, so the three chain into one line from 0
            // to 10, even though the outer two never touch.
            var overTwo = HelixUtilities.JoinCollinearLinesFromUnorderedList(new List<Line> { L(0, 0, 4, 0), L(6, 0, 10, 0), L(3, 0, 7, 0) }, 0.035, (_, __) => { });
            // Both lines lie on x + y = 10, and the gap between (4, 6) and (5, 5) is √2 ≈ 1.414,
            // under the distance 2, so they join into one line spanning x 0 to 10.
            var downToTheRight = HelixUtilities.JoinNearbyCollinearLines(new List<Line> { L(0, 10, 4, 6), L(5, 5, 10, 0) }, 2);

            var joined = Assert.Single(overTwo);
            Assert.True(joined.GetEndPoint(0).IsAlmostEqualTo(XYZ.Zero) && joined.GetEndPoint(1).IsAlmostEqualTo(new XYZ(10, 0, 0)));
            var diagonal = Assert.Single(downToTheRight);
            Assert.Equal(new[] { 0.0, 10.0 }, diagonal.Tessellate().Select(p => Math.Round(p.X, 6)).OrderBy(x => x));
        }

        [Fact]
        public void AJunctureNeverPairsALineWithItself()
        {
            var (a, b, c) = (new DWGVertex(XYZ.Zero), new DWGVertex(new XYZ(0, 0.5, 0)), new DWGVertex(new XYZ(0.5, 0, 0)));
            var stub = new DWGLine(Line.CreateBound(XYZ.Zero, new XYZ(0.5, 0, 0)), 0.5);
            // Only one line exists, listed at both a and c and with none at b, so any pair
            // returned could only be that line with itself.
            var linesAtVertices = new Dictionary<DWGVertex, IList<DWGLine>> { [a] = new List<DWGLine> { stub }, [b] = new List<DWGLine>(), [c] = new List<DWGLine> { stub } };

            var pairs = new DWGJuncture(a, b, 0.5).GetParallelLinePairsAtJuncture(linesAtVertices, 0.035, 0.25, 1);

            Assert.DoesNotContain(pairs, p => p.line1.Equals(p.line2));
        }

        [Fact]
        public void GapsCloseOnlyWhereABlockSits()
        {
            var lines = new List<DWGLine>
            {
                new DWGLine(Line.CreateBound(XYZ.Zero, new XYZ(4, 0, 0)), 0.5),
                new DWGLine(Line.CreateBound(new XYZ(7, 0, 0), new XYZ(12, 0, 0)), 0.5),
            };
            var layer = new MappableDWGLayer("A-DOOR", (int)BuiltInCategory.OST_Doors);
            // Block makes a 3 by 0.5 outline centred on (x, y). At (5.5, 0) it covers x 4 to 7,
            // exactly the gap between the two lines, while the one at y 6 lies away from them.
            DWGBlock Block(double x, double y) => new DWGBlock(new Outline(new XYZ(x - 1.5, y - 0.25, 0), new XYZ(x + 1.5, y + 0.25, 0)));
            var inGap = Block(5.5, 0);
            var aside = Block(5.5, 6);

            // Only the block in the gap is expected back, with the two lines joined into one from
            // 0 to 12 and its placement point at the outline's centre.
            var (closed, found) = HelixDWGUtilities.CloseGapsWhereBlocksAreFound(lines, new DWGBlockLayer(layer, new[] { inGap, aside }, new List<ParameterSetting>()), 0.035, 0.5);

            var wall = Assert.Single(closed);
            Assert.True(wall.RevitLine.GetEndPoint(0).IsAlmostEqualTo(XYZ.Zero) && wall.RevitLine.GetEndPoint(1).IsAlmostEqualTo(new XYZ(12, 0, 0)));
            Assert.Same(inGap, Assert.Single(found));
            Assert.True(inGap.PlacementPoint.IsAlmostEqualTo(new XYZ(5.5, 0, 0)));
        }

        [Fact]
        public void MappingRoundTripsThroughTheHubAndAFile()
        {
            var mapping = new DWGMapping { MapName = "In Hub", LayerMappings = { new MappableDWGLayer("A-WALL", (int)BuiltInCategory.OST_Walls) { FindCenterLine = true, SelectedFamilyTypeUniqueId = "wall-type" } } };
            var file = Path.Combine(Path.GetTempPath(), "helix-mapping-" + Guid.NewGuid().ToString("N") + ".json");

            Hub.EnsureStarted();
            // The stored mapping is forgotten, so the first read is empty and the later count of 1
            // can only come from this post.
            Hub.Forget("dwgmapping");
            Assert.Empty(HelixDWGUtilities.GetCurrentMappingFromHub().LayerMappings);
            RalveZo.Helix.Revit.HubService.DWGMappingToHub(mapping);
            // The hub is polled for the mapping. fromHub stays null if the mapping never appears,
            // and the loop below then fails.
            var fromHub = Revit.PumpUntil(() => HelixDWGUtilities.GetCurrentMappingFromHub().LayerMappings.Count == 1) ? HelixDWGUtilities.GetCurrentMappingFromHub() : null;
            Assert.True(new RalveZo.Helix.Revit.HelperClasses.DwgMappingIo(file).Export(mapping));
            var fromFile = new RalveZo.Helix.Revit.HelperClasses.DwgMappingIo(file).Import();

            foreach (var copy in new[] { fromHub, fromFile })
            {
                var layer = Assert.Single(copy.LayerMappings);
                Assert.Equal(("A-WALL", (int)BuiltInCategory.OST_Walls, true, "wall-type"), (layer.LayerName, layer.SelectedCategory, layer.FindCenterLine, layer.SelectedFamilyTypeUniqueId));
            }

            var hub = RalveZo.Helix.Revit.HubService.HubURI;
            // With HubURI pointing at another local port, posting is expected to throw, and the
            // finally puts the address back for later tests.
            RalveZo.Helix.Revit.HubService.HubURI = "http://localhost:5999";
            try
            {
                Assert.ThrowsAny<Exception>(() => RalveZo.Helix.Revit.HubService.DWGMappingToHub(mapping));
            }
            finally
            {
                RalveZo.Helix.Revit.HubService.HubURI = hub;
            }
        }

        [Fact]
        public void SavedRowsComeBackWithTheirChoices()
        {
            ProjectWithDrawing();
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var pipes = Row("P-PIPE", "Pipes", row => row.SelectedFamilyType = row.FamilyTypes.Single(f => f.Name == "Default - 2\""));
            var window = new DwgToRevitWindowViewModel();
            // The P-PIPE layer is offered by the window before the mapping is applied through the
            // non-public UpdateMappingInView.
            window.PossibleDWGLayers.Add(new DWGLayerViewModel("P-PIPE"));

            typeof(DwgToRevitWindowViewModel).GetMethod("UpdateMappingInView", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { Mapping(pipes) });
            // A mapper set over an empty type list, saved with nothing chosen, must give one
            // mapper with a null FamilyTypeUniqueId.
            var unchosen = new FamilyMapperSetViewModel(new ObservableCollection<ElementViewModel>()).SaveFamilyMapperSet();

            Assert.Equal("Default - 2\"", window.MappedDWGLayers.Single().SelectedFamilyType.Name);
            Assert.Null(Assert.Single(unchosen.HelixMappers).FamilyTypeUniqueId);
        }

        /// <summary>
        /// Tessellate of a straight location curve gives its two end points.
        /// </summary>
        private static IEnumerable<XYZ> Ends(Wall wall) => ((LocationCurve)wall.Location).Curve.Tessellate();
    }
}
