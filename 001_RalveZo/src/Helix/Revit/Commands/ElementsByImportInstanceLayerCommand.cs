/*
 * Builds Revit elements from the geometry of a selected DWG import instance, layer by layer,
 * following a mapping that assigns each layer a category. Door and window layers are set aside as
 * parent layers. Every other mapped layer is built either as column families placed at block
 * centres, or as lines turned into walls, railings, room or space separators or pipes. Wall lines
 * are gap-closed against the parent layers, and the blocks found there are hosted after the walls
 * exist. Each element gets its own transaction inside one transaction group, and per-element
 * statuses feed the status report and a progress callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.HelperClasses;
using RalveZo.Helix.Revit.HelperClasses.DWG;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.Models.DWG;
using RalveZo.Helix.Revit.UI.ViewModels;
using RalveZo.Revit;

namespace RalveZo.Helix.Revit.Commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so every change here runs
    /// inside the Transaction and TransactionGroup objects the code starts itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ElementsByImportInstanceLayerCommand : EvolveRevitCommand
    {
        /// <summary>
        /// The angle is in radians (2π/180 ≈ 0.0349). It is passed as the parallel tolerance both
        /// to line extraction from layer geometry and to closing wall gaps at blocks.
        /// </summary>
        private const double parallelTolerance = 0.03490658503988659; // 2 degrees

        /// <summary>
        /// Compared directly with a layer's SelectedCategory integer in CreateLinearElements to
        /// pick the railing branch; the other categories are compared through BuiltInCategory
        /// casts.
        /// </summary>
        private const int RailingsCategoryId = -2000175;

        private static bool debug = false;
        /// <summary>
        /// Reads the current mapping from the hub and runs the full overload with a progress
        /// callback that does nothing.
        /// </summary>
        public override Result Execute(UIApplication uiapp)
        {
            var mapping = HelixDWGUtilities.GetCurrentMappingFromHub();
            return Execute(uiapp, mapping, (_,_) => { });
        }

        /// <summary>
        /// Returns Failed without touching the document when nothing is selected or when the first
        /// selected id is not an ImportInstance; any other selected ids are ignored. Otherwise,
        /// unless an exception escapes, it returns Succeeded even when individual elements failed,
        /// since those failures are only recorded as statuses.
        /// </summary>
        public Result Execute(UIApplication uiapp, DWGMapping mapping, Action<double, string> updateProgressBar)
        {
            var uidoc = uiapp.ActiveUIDocument;
            var doc = uidoc.Document;

            var selection = uidoc.Selection.GetElementIds();

            if (!selection.Any())
            {
                return Result.Failed;
            }

            var selectedElementId = selection.First();
            var selectedDwgImport = doc.GetElement(selectedElementId) as ImportInstance;

            if (selectedDwgImport == null)
            {
                return Result.Failed;
            }

            // Item2 holds the per-layer geometry keyed by DWG layer name, which is where each
            // mapping's LayerName is looked up below.
            var blocksAndLayers = HelixDWGUtilities.GetBlockAndLayerGeometryLookupsByImportInstance(doc, selectedDwgImport);
            var layerLineDictionary = blocksAndLayers.Item2;

            // loop through all the mappable layers and call the relevant geometry provider then create the element
            Dictionary<string, IList<DWGBlockLayer>> wallLineDict = null;
            // Set from each line layer's extraction result and used only for the wall gap closing
            // of that same layer.
            double junctureSize = 0;

            var shortCurveTolerance = doc.Application.ShortCurveTolerance;

            var layerMappings = mapping.LayerMappings;

            // Door and window layers are never built on their own; they only supply the
            // parent/child dictionary that wall layers use to close gaps and find blocks to host.
            var parentMappedLayers =
                layerMappings.Where(m => m.SelectedCategory == (int)BuiltInCategory.OST_Doors ||
                                         m.SelectedCategory == (int)BuiltInCategory.OST_Windows).ToList();

            // Enumerable.Except returns a distinct set difference, so a mapping that appears twice
            // in LayerMappings (by its equality) is processed only once.
            var mappedLayersExceptParents = layerMappings.Except(parentMappedLayers).ToList();

            if (parentMappedLayers != null && parentMappedLayers.Count > 0)
            {
                // Stays null when no door or window layer is mapped; the wall branch checks for
                // that before looking up the "Walls" entry.
                wallLineDict = HelixDWGUtilities.CreateParentChildMappingDictionary(parentMappedLayers,
                    layerLineDictionary, shortCurveTolerance);
            }

            // The group gathers the per-element transactions opened further down, and Assimilate
            // at the end merges them into a single undo step. If an exception escapes, Assimilate
            // is never reached and the unfinished group is rolled back on disposal.
            using (var tg = new TransactionGroup(doc))
            {
                tg.Start("Create Elements from DWG Mapping");

                foreach (var mappableDwgLayer in mappedLayersExceptParents)
                {
                    // Mapped layers that have no geometry in this import are skipped silently,
                    // with no status entry.
                    if (!layerLineDictionary.TryGetValue(mappableDwgLayer.LayerName, out var geometryObjects))
                    {
                        continue;
                    }

                    // The import's total transform maps DWG-local coordinates into model
                    // coordinates. Extraction works in DWG space, and the transform is applied
                    // only at placement or creation time.
                    var transform = selectedDwgImport.GetTotalTransform();

                    // if it's a mapping to blocks then process differently
                    if (mappableDwgLayer.SelectedCategory == (int)BuiltInCategory.OST_Columns ||
                        mappableDwgLayer.SelectedCategory == (int)BuiltInCategory.OST_StructuralColumns)
                    {
                        // Column layers are read as blocks rather than lines. Each block is placed
                        // at the centre of its outline and carries the layer's parameter settings
                        // into the free placement.
                        var blocks =
                            HelixDWGUtilities.ProcessDWGLayerGeometryToBlocks(layerLineDictionary[mappableDwgLayer.LayerName],
                                mappableDwgLayer, shortCurveTolerance);

                        foreach (var block in blocks)
                        {
                            var outline = block.BlockOutline;
                            block.PlacementPoint = HelixUtilities.GetOutlineCenter(outline);
                            block.ParameterSettings = mappableDwgLayer.SelectedParameterSettings;

                            // place the thing
                            var blockPlacement = new PlaceBlockFree(doc, transform);
                            blockPlacement.Place(block);
                        }
                    }
                    else
                    {
                        // Item1 is the list of DWGLine objects to build, and Item2 is the juncture
                        // size reused below for wall gap closing.
                        var linesAndJunctureSize = HelixDWGUtilities.CreateLinesFromLayerGeometry(doc, geometryObjects, (BuiltInCategory)mappableDwgLayer.SelectedCategory, parallelTolerance, mappableDwgLayer, updateProgressBar);
                        var finalLines = linesAndJunctureSize.Item1;
                        junctureSize = linesAndJunctureSize.Item2;

                        var blocksFound = new List<DWGBlock>();

                        // if categories are walls, let's see if we find corresponding ones and if so we'll combine the traces from the outline
                        if (mappableDwgLayer.SelectedCategory == (int)BuiltInCategory.OST_Walls)
                        {
                            if (wallLineDict != null)
                            {
                                // The parent dictionary is read only under the "Walls" key.
                                var foundWallKeyPair = wallLineDict.TryGetValue("Walls", out var wallLines);

                                if (foundWallKeyPair)
                                {
                                    foreach (var wallLayer in wallLines)
                                    {
                                        // Each parent layer's pass works on the lines left by the
                                        // previous pass, so gaps are closed cumulatively: with two
                                        // door/window layers, the second sees lines already
                                        // filtered by the first. Blocks found in every pass are
                                        // collected for hosting later.
                                        var linesAndBlocks = HelixDWGUtilities.CloseGapsWhereBlocksAreFound(finalLines, wallLayer,
                                            parallelTolerance, junctureSize);
                                        var filteredLines = linesAndBlocks.Item1;
                                        var blocksFoundInWallLayer = linesAndBlocks.Item2;

                                        blocksFound.AddRange(blocksFoundInWallLayer);

                                        finalLines = filteredLines;
                                    }
                                }
                            }
                        }

                        // A layer with no lines builds nothing; the layers before and after it
                        // are kept.
                        if (finalLines == null || finalLines.Count == 0)
                        {
                            // Skipping here also skips hosting any blocks found in this layer's
                            // gaps, as well as the analytics event and the status update.
                            continue;
                        }

                        // Dispatches on the layer's category; both lists come back empty for a
                        // category that no branch handles.
                        var (elements, statuses) = CreateLinearElements(doc, uidoc, finalLines, selectedDwgImport,
                            mappableDwgLayer, transform, updateProgressBar);

                        // populate any found parameters
                        if (mappableDwgLayer.SelectedParameterSettings.Count > 0)
                        {
                            // Elements that are no longer valid in the document are skipped. A
                            // failure to set parameters on one element is swallowed, so the
                            // remaining elements still get theirs.
                            foreach (var element in elements)
                            {
                                if (!element.IsValidObject)
                                {
                                    continue;
                                }

                                try
                                {
                                    HelixUtilities.SetElementParametersFromMapping(element,
                                        mappableDwgLayer.SelectedParameterSettings);
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }

                        if (blocksFound.Count > 0)
                        {
                            // Door and window blocks found in the wall gaps are placed only after
                            // this layer's walls have been created, using the same import
                            // transform.
                            foreach (var foundBlock in blocksFound)
                            {
                                // place the thing
                                var familyPlacement = new PlaceBlockInHost(doc, transform);
                                familyPlacement.Place(foundBlock);
                            }
                        }

                        // Reports one completion event per built layer, carrying the category name
                        // and the number of created elements.
                        Analytics.TriggerEvent(HelixApp.Instance,
                            "Build Elements (DWG) Events", "Build Elements - Completed", true,
                            $"{((BuiltInCategory)mappableDwgLayer.SelectedCategory).ToString()}, DWG", elements.Count);

                        // Statuses are pushed to the status report once per layer, after all its
                        // elements and hosted blocks.
                        StatusReportViewModel.Instance.UpdateStatuses(statuses);
                    }
                }

                // Merges every committed per-element transaction into the one named group.
                tg.Assimilate();
            }

            // Resets the progress bar to zero with an empty message once all layers are done.
            updateProgressBar.Invoke(0, "");   

            return Result.Succeeded;
        }

        /// <summary>
        /// Chooses a level and routes the lines to the builder for the layer's category. The
        /// branches are separate ifs, so the result is whatever the last matching branch returned;
        /// a category matching none yields two empty lists.
        /// </summary>
        private static (IList<Element>, IList<HelixElementStatus>) CreateLinearElements(Document doc,
            UIDocument uidoc, IList<DWGLine> finalLines, ImportInstance selectedDwgImport,
            MappableDWGLayer mappableLayer, Transform transform, Action<double, string> updateProgressBar)
        {
            IList<Element> createdElements = new List<Element>();
            IList<HelixElementStatus> statuses = new List<HelixElementStatus>();
            // Views not tied to a level, such as 3D views, report InvalidElementId here, which
            // triggers the fallback to the import's own level.
            var levelId = doc.ActiveView.LevelId;

            // fallback to the import instance's level
            if (levelId == null || levelId == ElementId.InvalidElementId)
            {
                levelId = selectedDwgImport.LevelId;
            }

            // make a wall instead
            if (mappableLayer.SelectedCategory == (int) BuiltInCategory.OST_Walls)
            {
                (createdElements, statuses) =
                    MakeWallsFromLines(doc, finalLines, mappableLayer, levelId, transform, updateProgressBar);
            }

            if (mappableLayer.SelectedCategory == RailingsCategoryId)
            {
                // Railings need curve loops, so the single lines are first chained end to end, and
                // each resulting loop becomes one railing.
                var loops = MakeLoopsFromSingleLinesForRailings(finalLines.Select(x => x.RevitLine).ToList(),
                    updateProgressBar);
                
                (createdElements, statuses) = MakeRailingsFromLines(doc, loops, mappableLayer,
                    levelId, transform, updateProgressBar);
            }

            // also allow geometry to be turned into boundary lines
            if (mappableLayer.SelectedCategory == (int) BuiltInCategory.OST_RoomSeparationLines)
            {
                (createdElements, statuses) = MakeBoundariesFromLines(doc,
                    finalLines.Select(x => x.RevitLine).ToList(),
                    levelId, transform, updateProgressBar, false);
            }

            // Uses the same builder as room separators, with the flag set so that space separation
            // lines are made instead.
            if (mappableLayer.SelectedCategory == (int) BuiltInCategory.OST_MEPSpaceSeparationLines)
            {
                (createdElements, statuses) = MakeBoundariesFromLines(doc,
                    finalLines.Select(x => x.RevitLine).ToList(),
                    levelId, transform, updateProgressBar, true);
            }

            // pipe models
            if (mappableLayer.SelectedCategory == (int) BuiltInCategory.OST_PipeCurves)
            {
                (createdElements, statuses) = BuildPipeSystemByImportInstance.Execute(
                    doc, uidoc, selectedDwgImport, mappableLayer,
                    finalLines.Select(x => x.RevitLine).ToList(), updateProgressBar);
            }

            return (createdElements, statuses);
        }

        /// <summary>
        /// Creates one non-structural wall per line, each in its own transaction with the shared
        /// failure handling, so a failing line rolls back alone and the rest continue. Every line
        /// yields exactly one status: Success when the mapped wall type is applied, PartialSuccess
        /// when the wall keeps its default type, and Failed otherwise.
        /// </summary>
        private static (IList<Element>, IList<HelixElementStatus>) MakeWallsFromLines(Document doc, IList<DWGLine> lines,
            MappableDWGLayer mappableDWGLayer, ElementId levelId, Transform transform, Action<double, string> progressBarUpdate)
        {
            IList<Element> createdElements = new List<Element>();
            IList<HelixElementStatus> statuses = new List<HelixElementStatus>();

            double progressTotal = 1;
            // progressIncrement equals the line count. With 5 lines, the modulo test below holds
            // only when increment is 0, so the bar is updated once, to 1, after the first wall.
            // With no lines it is 0, but the loop never runs.
            int progressIncrement = (int)Math.Round(lines.Count / progressTotal);
            double progressValue = 0;

            progressBarUpdate.Invoke(progressValue, "(7/7) Drawing Walls...");
            int increment = 0;

            foreach (var line in lines)
            {
                using (var trans = new Transaction(doc))
                {
                    HelixUtilities.SetFailureHandling(trans);

                    trans.Start("Draw Wall");

                    var status = new HelixElementStatus();
                    status.Category = "Walls";

                    try
                    {
                        // Moves the DWG-space line into model space; the cast holds because
                        // transforming a Line yields a Line.
                        var dwgLine = (Line) line.RevitLine.CreateTransformed(transform);
                        // Passing false creates a non-structural wall on the chosen level; it uses
                        // the document's default wall type until the type parameter is changed
                        // below.
                        var wall = Wall.Create(doc, dwgLine, levelId, false);

                        if (wall != null)
                        {
                            status.RevitElementId = wall.Id.ToString();

                            // try to set the wall type
                            try
                            {
                                var wallTypeParam = wall.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
                                // The mapped type can depend on the ParentWidth recorded for this
                                // line. An empty string, "-1", or a unique id not found in the
                                // document all mean no type is set.
                                var uniqueId = mappableDWGLayer.GetSelectedFamilyTypeUniqueId(line.ParentWidth);

                                if (uniqueId != String.Empty && uniqueId != "-1" &&
                                    doc.GetElement(uniqueId) != null)
                                {
                                    var desiredFamily = doc.GetElement(uniqueId);
                                    ElementId desiredFamilyId = desiredFamily.Id;

                                    wallTypeParam.Set(desiredFamilyId);
                                    status.Status = HelixCreationStatus.Success;
                                }
                                else
                                {
                                    status.Message =
                                        "Wall created successfully but couldn't set wall type.";
                                    status.Status = HelixCreationStatus.PartialSuccess;
                                }
                            }
                            catch
                            {
                                status.Message = "Wall created successfully but couldn't set wall type.";
                                status.Status = HelixCreationStatus.PartialSuccess;
                            }

                            createdElements.Add(wall);
                            // The wall is kept even when setting the type failed; only the type
                            // change is lost.
                            trans.Commit();
                        }
                        else
                        {
                            // A null result is rolled back and reported with the model-space
                            // endpoints of the line.
                            trans.RollBack();

                            var start = dwgLine.GetEndPoint(0);
                            var end = dwgLine.GetEndPoint(1);

                            status.Message =
                                $"Can't make wall spanning line between ({start.X}, {start.Y}) and ({end.X}, {end.Y})";
                            status.Status = HelixCreationStatus.Failed;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from transforming, creating or committing rolls back only
                        // this line's transaction, and the stack trace goes into the status
                        // message.
                        trans.RollBack();

                        status.Message = "Error generating wall. \r\n Stack Trace: " + e.StackTrace;
                        status.Status = HelixCreationStatus.Failed;
                    }

                    statuses.Add(status);

                    progressValue = progressValue + progressTotal;

                    if (increment % progressIncrement == 0)
                    {
                        progressBarUpdate.Invoke(progressValue, "(7/7) drawing walls...");
                    }

                    // fallback in case the first condition isn't hit. this seems to be possible when only one line specified.
                    if (progressValue > 100)
                    {
                        progressValue = 100;
                        progressBarUpdate.Invoke(progressValue, "(7/7) drawing walls...");
                    }

                    increment++;
                }
            }

            return (createdElements, statuses);
        }

        /// <summary>
        /// Creates one railing per curve loop with the layer's selected railing type. If that type
        /// is not in the document, it returns two empty lists before any transaction, so no status
        /// is reported for those loops.
        /// </summary>
        private static (IList<Element>, IList<HelixElementStatus>) MakeRailingsFromLines(Document doc, IList<CurveLoop> loops,
            MappableDWGLayer mappableDwgLayer, ElementId levelId, Transform transform, Action<double, string> progressBarUpdate)
        {
            var progressTotal = 100d / loops.Count;
            double progressValue = 0;

            progressBarUpdate.Invoke(progressValue, "Drawing railngs...");
            IList<Element> createdElements = new List<Element>();
            IList<HelixElementStatus> statuses = new List<HelixElementStatus>();

            var selectedRailingType = doc.GetElement(mappableDwgLayer.SelectedFamilyTypeUniqueId);

            if (selectedRailingType == null)
            {
                return (createdElements, statuses);
            }

            var railingIdToMake = selectedRailingType.Id;

            foreach (var loop in loops)
            {
                var status = new HelixElementStatus {Category = "Railings"};

                using (var trans = new Transaction(doc))
                {
                    HelixUtilities.SetFailureHandling(trans);

                    trans.Start("Draw Railing");

                    try
                    {
                        // The loop is moved from DWG space into model space before the railing is
                        // created on the chosen level.
                        var dwgLoop = CurveLoop.CreateViaTransform(loop, transform);
                        var railing = Railing.Create(doc, dwgLoop, railingIdToMake, levelId);

                        // Commit comes before the id and status are recorded, so a commit that
                        // throws lands in the catch and the railing is not listed.
                        trans.Commit();

                        status.RevitElementId = railing.Id.ToString();
                        status.Status = RalveZo.Helix.Revit.Models.HelixCreationStatus.Success;

                        createdElements.Add(railing);
                    }
                    catch (Exception e)
                    {
                        trans.RollBack();

                        status.Message = "Error generating railing. \r\n Stack Trace: " + e.StackTrace;
                        status.Status = HelixCreationStatus.Failed;
                    }
                }

                statuses.Add(status);

                // The compound assignment runs before the call, so with 4 loops the bar receives
                // 25, 50, 75 and 100.
                progressBarUpdate.Invoke(progressValue += progressTotal, "Drawing railngs...");
            }

            return (createdElements, statuses);
        }

        /// <summary>
        /// Chains single lines into open or closed curve loops by matching endpoints through
        /// DWGVertex keys. loopsByFreeEnd maps each open end of a chain to that chain, and
        /// curveLoops holds every chain. Each line starts a chain, extends one at a matching end,
        /// or joins two chains (or closes one) when both of its ends match.
        /// </summary>
        private static IList<CurveLoop> MakeLoopsFromSingleLinesForRailings(IList<Line> lines,
            Action<double, string> progressBarUpdate)
        {
            var progressTotal = 100d / lines.Count;
            double progressValue = 0;

            progressBarUpdate.Invoke(progressValue, "Making polylines from curves...");

            Dictionary<DWGVertex, CurveLoop> loopsByFreeEnd = new Dictionary<DWGVertex, CurveLoop>();
            IList<CurveLoop> curveLoops = new List<CurveLoop>();

            foreach (var line in lines)
            {
                var start = line.GetEndPoint(0);
                var end = line.GetEndPoint(1);

                var dwgStart = new DWGVertex(start);
                var dwgEnd = new DWGVertex(end);

                // A hit means an existing chain has a free end at that point, by DWGVertex
                // equality.
                bool foundStart = loopsByFreeEnd.TryGetValue(dwgStart, out var startLoop);
                bool foundEnd = loopsByFreeEnd.TryGetValue(dwgEnd, out var endLoop);

                // Both ends touch chain ends, so the chains are taken out of the list and the
                // dictionary and rebuilt as one loop.
                if (foundStart && foundEnd)
                {
                    curveLoops.Remove(startLoop);
                    curveLoops.Remove(endLoop);

                    var startLoopStart = HelixUtilities.GetEndPoint(startLoop, 0);
                    var startLoopEnd = HelixUtilities.GetEndPoint(startLoop, 1);
                    var endLoopStart = HelixUtilities.GetEndPoint(endLoop, 0);
                    var endLoopEnd = HelixUtilities.GetEndPoint(endLoop, 1);

                    loopsByFreeEnd.Remove(new DWGVertex(startLoopStart));
                    loopsByFreeEnd.Remove(new DWGVertex(startLoopEnd));
                    loopsByFreeEnd.Remove(new DWGVertex(endLoopStart));
                    loopsByFreeEnd.Remove(new DWGVertex(endLoopEnd));

                    // The copy is flipped when needed so that it ends at the line's start, and
                    // endLoop is flipped so that it begins at the line's end. The connecting
                    // segment appended between them stands in for the line itself.
                    var joinedLoop = CurveLoop.CreateViaCopy(startLoop);

                    if (HelixUtilities.GetEndPoint(joinedLoop, 0).IsAlmostEqualTo(start))
                    {
                        joinedLoop.Flip();
                    }

                    // let's reverse the loops so they connect head-to-tail
                    if (endLoopEnd.IsAlmostEqualTo(end))
                    {
                        endLoop.Flip();
                    }

                    if (!HelixUtilities.GetEndPoint(joinedLoop, 1)
                        .IsAlmostEqualTo(HelixUtilities.GetEndPoint(endLoop, 0)))
                    {
                        // append a line connecting the two
                        joinedLoop.Append(Line.CreateBound(HelixUtilities.GetEndPoint(joinedLoop, 1),
                            HelixUtilities.GetEndPoint(endLoop, 0)));
                    }

                    // When both ends hit the same chain, the line closes it. Example: for a chain
                    // from S to E and a line from E to S, the copy ends at E, a segment from E to
                    // S is appended, endLoop's curves are not added again, and the closed loop is
                    // not put back in the dictionary.
                    if (startLoop != endLoop)
                    {
                        foreach (var c in endLoop)
                        {
                            joinedLoop.Append(c);
                        }
                    }

                    // Only an open result still has free ends, so only then are its two ends
                    // registered again.
                    if (joinedLoop.IsOpen())
                    {
                        loopsByFreeEnd.Add(new DWGVertex(HelixUtilities.GetEndPoint(joinedLoop, 0)), joinedLoop);
                        loopsByFreeEnd.Add(new DWGVertex(HelixUtilities.GetEndPoint(joinedLoop, 1)), joinedLoop);
                    }

                    // add the new thing
                    curveLoops.Add(joinedLoop);
                }
                else if (foundStart)
                {
                    // The matched end is no longer free. The chain is flipped if needed so its end
                    // is the one nearer the line's start, and a segment from there to the line's
                    // end extends it. The line's end becomes the chain's new free end.
                    loopsByFreeEnd.Remove(dwgStart);

                    var loopStart = HelixUtilities.GetEndPoint(startLoop, 0);
                    var loopEnd = HelixUtilities.GetEndPoint(startLoop, 1);

                    if (loopStart.DistanceTo(start) < loopEnd.DistanceTo(start))
                    {
                        startLoop.Flip();
                    }

                    startLoop.Append(Line.CreateBound(HelixUtilities.GetEndPoint(startLoop, 1), end));
                    loopsByFreeEnd.Add(new DWGVertex(end), startLoop);
                }
                else if (foundEnd)
                {
                    // This mirrors the previous case: the chain is extended from its end nearest
                    // the line's end to the line's start.
                    loopsByFreeEnd.Remove(dwgEnd);

                    var loopStart = HelixUtilities.GetEndPoint(endLoop, 0);
                    var loopEnd = HelixUtilities.GetEndPoint(endLoop, 1);

                    if (loopStart.DistanceTo(end) < loopEnd.DistanceTo(end))
                    {
                        endLoop.Flip();
                    }

                    endLoop.Append(Line.CreateBound(HelixUtilities.GetEndPoint(endLoop, 1), start));
                    loopsByFreeEnd.Add(new DWGVertex(start), endLoop);
                }

                // core scenario
                else
                {
                    // Neither end matches, so the line starts a new one-line chain with both ends
                    // free.
                    var newLoop = CurveLoop.Create(new Line[] {line});
                    curveLoops.Add(newLoop);

                    // Both keys were just found absent, so Add can only throw when the two
                    // endpoints give equal DWGVertex keys. The exception is swallowed and the
                    // first mapping is kept.
                    try
                    {
                        loopsByFreeEnd.Add(dwgStart, newLoop);
                        loopsByFreeEnd.Add(dwgEnd, newLoop);
                    }
                    catch (Exception)
                    {
                    }
                }

                progressBarUpdate.Invoke(progressValue += progressTotal, "Making polylines from curves...");
            }

            return curveLoops;
        }

        /// <summary>
        /// Draws room separation lines, or space separation lines when useSpaceBoundaries is true,
        /// one per input line in the active view, on a sketch plane at the given level. A non-plan
        /// active view raises a dialog exception before anything is created.
        /// </summary>
        private static (IList<Element>, IList<HelixElementStatus>) MakeBoundariesFromLines(Document doc, IList<Line> lines,
            ElementId levelId, Transform transform, Action<double, string> progressBarUpdate, bool useSpaceBoundaries)
        {
            var progressTotal = 100d / lines.Count;
            double progressValue = 0;

            progressBarUpdate.Invoke(progressValue, "Making boundaries from curves...");

            var activeView = doc.ActiveView;

            // Matches any view type whose name ends in Plan, such as FloorPlan or CeilingPlan. The
            // exception leaves this method and the command, so the surrounding group is never
            // assimilated.
            if (!activeView.ViewType.ToString().EndsWith("Plan"))
            {
                // active view is not a plan, we can't perform this operation
                throw new HelixExceptionWithDialog(
                    "Can't perform boundary drawing operations if the active view is not a plan view. " +
                    "\r\n\r\n" +
                    "Switch to a plan, ceiling plan, or other before running command again.");
            }

            IList<Element> createdElements = new List<Element>();
            IList<HelixElementStatus> statuses = new List<HelixElementStatus>();

            // One Transaction object serves the sketch plane and then every line; after each
            // Commit or RollBack it is started again for the next line.
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Create Sketch Plane");

                // A single sketch plane at the level is shared by every separator created below.
                SketchPlane plane = SketchPlane.Create(doc, levelId);

                trans.Commit();

                foreach (var line in lines)
                {
                    HelixElementStatus status = new HelixElementStatus();

                    // The length test uses the DWG-space line before transforming. Lines below
                    // tolerance get a Failed status and skip the progress update.
                    if (line.Length < doc.Application.ShortCurveTolerance)
                    {
                        status.Category = "Boundary lines";
                        status.Message = "Line too short, length is below Revit's tolerance.";
                        status.Status = RalveZo.Helix.Revit.Models.HelixCreationStatus.Failed;
                        statuses.Add(status);

                        continue;
                    }

                    var dwgLine = (Line) line.CreateTransformed(transform);

                    CurveArray curveArray = new CurveArray();
                    curveArray.Append(dwgLine);


                    try
                    {
                        // Failure handling is set before each Start, so every per-line transaction
                        // uses it.
                        HelixUtilities.SetFailureHandling(trans);

                        trans.Start("Draw Separation Boundary");

                        ModelCurveArray modelCurves;

                        if (useSpaceBoundaries)
                        {
                            status.Category = "Space Separators";
                            modelCurves = doc.Create.NewSpaceBoundaryLines(plane, curveArray, activeView);
                        }
                        else
                        {
                            status.Category = "Room Separators";
                            modelCurves = doc.Create.NewRoomBoundaryLines(plane, curveArray, activeView);
                        }

                        trans.Commit();

                        foreach (ModelCurve modelCurve in modelCurves)
                        {
                            createdElements.Add(modelCurve);
                        }

                        // Only the first created curve's id is recorded, while every returned
                        // curve is added to the created elements.
                        status.RevitElementId = modelCurves[0].Id.ToString();
                        status.Status = RalveZo.Helix.Revit.Models.HelixCreationStatus.Success;
                    }
                    catch (Exception e)
                    {
                        // A failure rolls back only this line's separator, and the stack trace is
                        // kept in the message.
                        trans.RollBack();

                        status.Message = "Error generating boundary line. \r\n\r\nStack Trace: " + e.StackTrace;
                    }

                    statuses.Add(status);

                    progressBarUpdate.Invoke(progressValue += progressTotal, "Making boundaries from curves...");
                }
            }

            return (createdElements, statuses);
        }
    }
}
