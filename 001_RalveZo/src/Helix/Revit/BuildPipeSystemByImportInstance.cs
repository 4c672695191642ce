/*
 * Turns the lines of one DWG layer into Revit pipes. The lines are merged where nearby and
 * collinear, moved into model coordinates by the import instance's transform, and wrapped as
 * HelixPipe objects that carry the layer's mapped pipe type and size; ModelBuilder.SyncModel then
 * creates them. A trial conversion to placeholders, run in a transaction group that is rolled
 * back, decides which pipes count as backwards. Those pipes are recreated with their ends swapped
 * before the final conversion. The method returns the elements it built and a status for each
 * pipe.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RalveZo.BIM;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;
using Level = Autodesk.Revit.DB.Level;
using Element = Autodesk.Revit.DB.Element;
using RalveZo.Helix.Revit.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Helix.Revit

{
    public static class BuildPipeSystemByImportInstance
    {
        /// <summary>
        /// Nothing thrown inside the try leaves this method: it is recorded as a failed status, and
        /// the lists gathered so far are still returned.
        /// </summary>
        public static (IList<Element> helixElements, IList<HelixElementStatus> helixElementStatuses) Execute(Document doc, UIDocument? uidoc, ImportInstance? selectedImportInstance,
            MappableDWGLayer mappableLayer, IList<Line>? linesFromLayer, Action<double, string>? updateProgressBar)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Build Pipe System (DWG) Events", "Build System - Started", true);
            IList<Element> helixElements = new List<Element>();
            IList<HelixElementStatus> helixElementStatuses = new List<HelixElementStatus>();

            try
            {
                //Get the level
                var levelId = doc.ActiveView.LevelId;
                // Views with no associated level, such as 3D views, report InvalidElementId, so
                // the import instance's level is used instead.
                if (levelId == ElementId.InvalidElementId)
                {
                    levelId = selectedImportInstance.LevelId;
                }
                // The cast yields null when the id does not name a Level.
                Level? revitLevel = doc.GetElement(levelId) as Level;
                HelixLevel projectLevel = new HelixLevel()
                {
                    RevitLevel = revitLevel
                };

                // 1.5 is passed as the joining tolerance, so a run drawn as several touching
                // collinear segments becomes one pipe.
                var joinedLines = HelixUtilities.JoinNearbyCollinearLines(linesFromLayer, 1.5);

                HelixModel model = HelixPipesByMapping(doc, projectLevel,
                    selectedImportInstance.GetTotalTransform(),
                    joinedLines, mappableLayer);

                // The outer group holds the sync and every later step, so Assimilate merges them
                // into one undo item.
                using (TransactionGroup transGroupCreatePipes = new TransactionGroup(doc))
                {
                    transGroupCreatePipes.Start("Create Pipes from DWG and Mapping");
                    ModelBuilder.SyncModel(doc, uidoc, model);

                    // This relies on SyncModel having set RevitPipe on every HelixPipe in the
                    // model.
                    ICollection<ElementId> pipeElementIds = model.Pipes.Select(p => p.RevitPipe.Id).ToList();

                    // This group is used twice: first for a trial that is rolled back, then
                    // restarted for the edits that are kept.
                    TransactionGroup transGroupRollback = new TransactionGroup(doc);
                    try
                    {
                        transGroupRollback.Start("Bake Pipes First Time");
                        var activeView = doc.ActiveView;
                        using (Transaction t2 = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                        {
                            t2.Start("Isolate Placeholder Pipes in View");
                            // Isolating limits the view to the new pipes, so the active-view
                            // collector below sees only what came from them.
                            activeView.IsolateElementsTemporary(pipeElementIds);
                            t2.Commit();
                        }

                        using (Transaction t3 = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                        {
                            t3.Start("Convert Pipes to Placeholders First Time");
                            // The ids returned by this trial conversion are ignored; only the
                            // resulting view contents are read.
                            PlumbingUtils.ConvertPipePlaceholders(doc, pipeElementIds);
                            t3.Commit();
                        }

                        FilteredElementCollector collectorInactive = new FilteredElementCollector(doc, activeView.Id);
                        // These ids are read before the rollback, because the rollback undoes the
                        // isolation and the conversion they reflect.
                        ICollection<ElementId> inactiveElementIds = collectorInactive.OfCategory(BuiltInCategory.OST_PipeSegments).ToElementIds();

                        // The rollback restores the pipes exactly as SyncModel made them.
                        transGroupRollback.RollBack();

                        transGroupRollback.Start("Flip Backwards Placeholder Pipes");
                        var finalPlaceholderPipeIds = new List<ElementId>();
                        foreach (var pipeElementId in pipeElementIds)
                        {
                            // Pipes not found in the collected set are kept unchanged; only those
                            // found in it are rebuilt.
                            if (!inactiveElementIds.Contains(pipeElementId))
                            {
                                finalPlaceholderPipeIds.Add(pipeElementId);
                                continue;
                            }

                            // The replacement runs from end point 1 to end point 0 of the old
                            // curve, so a run from A to B becomes B to A. It keeps the old
                            // diameter but takes its system, type and level from the first model
                            // pipe.
                            var pipeToFlip = doc.GetElement(pipeElementId) as Pipe;
                            var diameter = pipeToFlip.Diameter;
                            ElementId flippedPipeId;

                            using (Transaction t3 = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                            {
                                t3.Start("Create flipped pipe placeholder");
                                var flippedPipePlaceHolder = Pipe.CreatePlaceholder(doc, model.Pipes.First().RevitPipeSystemId,
                                    model.Pipes.First().RevitPipeType.Id,
                                    model.Pipes.First().Level.RevitLevel.Id, (pipeToFlip.Location as LocationCurve).Curve.GetEndPoint(1),
                                    (pipeToFlip.Location as LocationCurve).Curve.GetEndPoint(0));
                                flippedPipePlaceHolder.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);
                                t3.Commit();

                                // The old pipe is deleted in a separate commit, after its diameter
                                // and end points have been read and the copy exists.
                                t3.Start("Delete Backwards Placeholder");
                                doc.Delete(pipeElementId);
                                t3.Commit();

                                flippedPipeId = flippedPipePlaceHolder.Id;
                            }

                            finalPlaceholderPipeIds.Add(flippedPipeId);
                        }

                        ICollection<ElementId> finalBakedPipes = new List<ElementId>();
                        using (Transaction t3 = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                        {
                            t3.Start("Convert Pipes to Placeholders Second Time");
                            // Statuses are built from the ids this conversion returns, not from
                            // finalPlaceholderPipeIds.
                            finalBakedPipes = PlumbingUtils.ConvertPipePlaceholders(doc, finalPlaceholderPipeIds);
                            t3.Commit();
                        }

                        foreach (var pipeId in finalBakedPipes)
                        {
                            var status = new HelixElementStatus()
                            {
                                Category = "Pipes"
                            };

                            var pipeElement = doc.GetElement(pipeId);

                            // An id that no longer resolves to an element is reported as failed
                            // and left out of helixElements.
                            if (pipeElement == null)
                            {
                                status.Status = HelixCreationStatus.Failed;
                                status.Message = "Error with pipe.";
                            }
                            else
                            {
                                status.Status = HelixCreationStatus.Success;
                                status.RevitElementId = pipeId.ToString();
                                helixElements.Add(pipeElement);
                            }

                            helixElementStatuses.Add(status);
                        }
                        // Assimilate folds these edits into the outer group rather than leaving a
                        // separate undo entry.
                        transGroupRollback.Assimilate();
                    }
                    finally
                    {
                        transGroupRollback?.Dispose();
                    }
                    // Disposing the groups during an exception, through the using and finally
                    // blocks, rolls back any group Revit still holds open.
                    transGroupCreatePipes.Assimilate();
                }
                Analytics.TriggerEvent(HelixApp.Instance, "Build Pipe System (DWG) Events", "Build System - Completed", true, "Pipe Systems", model.HelixElements.Count);
            }
            catch
            {
                // Every exception from the level lookup through the final conversion lands here.
                Analytics.TriggerEvent(HelixApp.Instance, "Build Pipe System (DWG) Events", "Build System - Issue Occurred", true, "Pipe Systems");
                // The report shows that the layer's pipes were not all built.
                helixElementStatuses.Add(new HelixElementStatus { Category = "Pipes", Status = HelixCreationStatus.Failed, Message = "Error with pipe." });
            }

            return (helixElements, helixElementStatuses);
        }

        /// <summary>
        /// Builds one HelixPipe for each joined line without changing the document. It returns an
        /// empty model when the document has no PipingSystemType at all, and otherwise uses the
        /// first one found.
        /// </summary>
        private static HelixModel HelixPipesByMapping(Document doc, HelixLevel helixLevel, Transform transform, IList<Line> joinedLines,
            MappableDWGLayer mappableDWGLayer)
        {
            HelixModel model = new HelixModel() { Pipes = new List<HelixPipe>() };
            var pipeTypes = new FilteredElementCollector(doc).OfClass(typeof(PipeType))
                .Cast<PipeType>();

            var unassignedPipingSystemType = new FilteredElementCollector(doc).OfClass(typeof(PipingSystemType)).FirstOrDefault() as PipingSystemType;
            if (unassignedPipingSystemType == null)
                return model;

            foreach (var l in joinedLines)
            {
                // The curve is moved from the import instance's coordinates into model coordinates
                // before its end points are read.
                var c = l.CreateTransformed(transform);
                // Revit's internal lengths are in feet, and each coordinate is multiplied by 12,
                // so an end point X of 2.5 becomes 30. RevitPipeType is null when no pipe type has
                // the layer's selected UniqueId.
                var pipe = new HelixPipe()
                {
                    Category = BimType.Pipes,
                    StartPoint = new Vector3()
                    {
                        X = c.GetEndPoint(0).X * 12,
                        Y = c.GetEndPoint(0).Y * 12,
                        Z = c.GetEndPoint(0).Z * 12
                    },
                    EndPoint = new Vector3()
                    {
                        X = c.GetEndPoint(1).X * 12,
                        Y = c.GetEndPoint(1).Y * 12,
                        Z = c.GetEndPoint(1).Z * 12
                    },
                    Level = helixLevel,
                    RevitPipeType = pipeTypes.FirstOrDefault(t => t.UniqueId == mappableDWGLayer.SelectedFamilyTypeUniqueId),
                    RevitPipeSystemId = unassignedPipingSystemType.Id,
                    PipeSize = RalveZo.Revit.UnitUtil.FormatFractionalInches(mappableDWGLayer.SelectedWidth)
                };
                model.Pipes.Add(pipe);
            }
            return model;
        }
    }
}
