/*
 * Turns an imported model of categorized elements into a HelixModel that is ready to be built in a
 * Revit document. Load runs a fixed pipeline over the same element objects. It first removes
 * outer-loop vertices that lie between parallel edges, then sorts elements into typed lists by
 * category and attaches each element to the nearest level at or below it. Next it picks Revit
 * types from the user's mapping, or from starter types it finds or creates, gives each door and
 * window a host wall, and drops wall openings near doors and windows. Type assignment is the only
 * step that writes to the document, inside transaction groups, and it may also delete exported OBJ
 * files on disk. Most steps swallow their own exceptions, so a failure leaves some elements
 * without a level, host or type rather than stopping the load.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.HelperClasses;
using RalveZo.Helix.Revit.Models;
using g3;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Element = RalveZo.BIM.Element;
using HelixModel = RalveZo.Helix.Revit.Models.HelixModel;
using Vector3 = RalveZo.BIM.Vector3;
using Vector3d = g3.Vector3d;

namespace RalveZo.Helix.Revit
{
    /// <summary>
    /// Keeps no state of its own; outside its arguments it reads only
    /// State.DefaultHelixPipeSystemType and sends analytics events.
    /// </summary>
    public static class ModelLoader
    {
        /// <summary>
        /// Returns the new HelixModel once every step has run. The first step changes the input
        /// model's face elements in place, so a caller that reuses model afterwards sees the
        /// simplified outer loops. mapping is filtered into a new list inside AssignTypes, so the
        /// caller's list is left as it was passed.
        /// </summary>
        public static HelixModel Load(Document doc, Model model, List<MappableSketchupEntity> mapping)
        {
            // Must run before CreateHelixModel, because the roof, ceiling and floor filters there
            // read OuterLoop on these same objects and so judge the simplified loops.
            SimplifyFaceElementLoops(model);

            // From here on the pipeline works only on the Helix lists, so elements in categories
            // that CreateHelixModel does not pick up take no further part.
            HelixModel helixModel = CreateHelixModel(model);
            AssignLevels(helixModel);
            AssignTypes(helixModel, doc, mapping);
            // Doors and windows go through one host search, and only the entries of
            // helixModel.Walls are candidates; curtain walls are not passed in.
            List<HelixComponentElement> doorsAndWindows = helixModel.Doors.Concat<HelixComponentElement>(helixModel.Windows).ToList();
            MapComponentsToHosts(helixModel.Walls, doorsAndWindows);
            RemoveUnneededInnerLoops(helixModel);
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "HelixModel load - Completed", false, "Generic Elements", helixModel.GenericElements.Count);
            // Every model element outside the generic category is counted as non-generic,
            // including levels, pipes and elements that were dropped by the planarity filters.
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "HelixModel load - Completed", false, "Non-Generic Elements", model.Elements.Count - helixModel.GenericElements.Count);
            return helixModel;
        }

        /// <summary>
        /// Applies SimplifyOuterLoop to every FaceElement in model.Elements. The Select is lazy, so
        /// it is the list constructor that actually runs it, and the list itself is not kept.
        /// SimplifyOuterLoop replaces OuterLoop on the element object, so the change lands in the
        /// model. Any exception, such as one from an empty or null outer loop, ends the pass:
        /// elements already reached keep their new loops and the rest keep their old ones.
        /// </summary>
        private static void SimplifyFaceElementLoops(this Model model)
        {
            try
            {
                var elements = new List<FaceElement>(model.Elements.Where(element => element is FaceElement).Cast<FaceElement>().Select(faceElement =>
                    SimplifyOuterLoop(faceElement)));
            }
            catch { }
        }

        /// <summary>
        /// Sorts model.Elements by Category into the HelixModel lists and converts each element
        /// through its Helix type's factory. Cast throws if an element of a category is not of the
        /// expected class, and nothing here catches that, so Load fails. Roofs must pass
        /// IsValidPlanarFace, and ceilings and floors must pass IsValidPlanarFaceZAxis; elements
        /// that fail are dropped. Walls, curtain walls, component categories and pipes are taken
        /// without any geometry check.
        /// </summary>
        private static HelixModel CreateHelixModel(this Model model)
        {
            return new HelixModel
            {
                Levels = new List<HelixLevel>(from e in model.Elements.Where(e => e.Category == BimType.Levels).Cast<HelixComponentElement>()
                                              select HelixLevel.ByHelixComponentElement(e)),
                Roofs = new List<HelixRoof>(from e in model.Elements.Where(e => e.Category == BimType.Roofs).Cast<HelixFaceElement>()
                                            where IsValidPlanarFace(e)
                                            select HelixRoof.ByHelixFaceElement(e)),
                Ceilings = new List<HelixCeiling>(from e in model.Elements.Where(e => e.Category == BimType.Ceilings).Cast<HelixFaceElement>()
                                                  where IsValidPlanarFaceZAxis(e)
                                                  select HelixCeiling.ByHelixFaceElement(e)),
                Floors = new List<HelixFloor>(from e in model.Elements.Where(e => e.Category == BimType.Floors).Cast<HelixFaceElement>()
                                              where IsValidPlanarFaceZAxis(e)
                                              select HelixFloor.ByHelixFaceElement(e)),
                Walls = new List<HelixWall>(from e in model.Elements.Where(e => e.Category == BimType.Walls).Cast<HelixFaceElement>()
                                            select HelixWall.ByHelixFaceElement(e)),
                Doors = new List<HelixDoor>(from e in model.Elements.Where(e => e.Category == BimType.Doors).Cast<HelixComponentElement>()
                                            select HelixDoor.ByHelixComponentElement(e)),
                Windows = new List<HelixWindow>(from e in model.Elements.Where(e => e.Category == BimType.Windows).Cast<HelixComponentElement>()
                                                select HelixWindow.ByHelixComponentElement(e)),
                CurtainWalls = new List<HelixCurtainWall>(from e in model.Elements.Where(e => e.Category == BimType.CurtainWalls).Cast<HelixFaceElement>()
                                                          select HelixCurtainWall.ByHelixFaceElement(e)),
                GenericElements = new List<HelixGenericElement>(from e in model.Elements.Where(e => e.Category == BimType.GenericElements).Cast<HelixComponentElement>()
                                                                select HelixGenericElement.ByHelixComponentElement(e)),
                TopographyElements = new List<HelixTopographyElement>(from e in model.Elements.Where(e => e.Category == BimType.Topography).Cast<HelixComponentElement>()
                                                                      select HelixTopographyElement.ByHelixComponentElement(e)),
                Pipes = new List<HelixPipe>(from e in model.Elements.Where(e => e.Category == BimType.Pipes).Cast<LineElement>().Cast<HelixLineElement>()
                                            select HelixPipe.ByHelixLineElement(e))
            };
        }

        /// <summary>
        /// Returns State.DefaultHelixPipeSystemType when it is set. Otherwise it returns the first
        /// PipingSystemType the collector finds in doc, or null if the document has none.
        /// AssignTypes calls it once for each pipe.
        /// </summary>
        public static PipingSystemType GetDefaultHelixMEPSystemType(this Document doc)
        {
            return State.DefaultHelixPipeSystemType ?? new FilteredElementCollector(doc)
            .OfClass(typeof(PipingSystemType))
            .FirstOrDefault() as PipingSystemType;
        }

        /// <summary>
        /// Attaches elements to levels through GetLevelBelow. Walls, roofs, ceilings and floors use
        /// their profile Z range, doors, windows and generic elements use their location Z, and
        /// pipes use their start point Z. An element with a null or empty profile is skipped and
        /// keeps whatever level it had. Doors, windows, pipes and generic elements each have their
        /// own try, so a bad location leaves only that element unassigned; an exception anywhere
        /// else silently ends the whole pass.
        /// </summary>
        private static void AssignLevels(this HelixModel helixModel)
        {
            try
            {
                // With no level elements, a single level at elevation 0 is made, so every
                // base-level lookup below has at least one candidate and never returns null.
                if (!helixModel.Levels.Any())
                {
                    helixModel.Levels = new List<HelixLevel>
                {
                    new HelixLevel
                    {
                        Elevation = 0.0
                    }
                };
                }
                foreach (HelixWall helixWall in helixModel.Walls)
                {
                    if (helixWall.Profile == null || !helixWall.Profile.Any())
                    {
                        continue;
                    }
                    double min = helixWall.Profile.Min(vertex => vertex.Z);
                    double max = helixWall.Profile.Max(vertex => vertex.Z);
                    HelixLevel baseLevel = helixModel.Levels.GetLevelBelow(min);
                    // The top level is chosen from every level except the base, so a wall never
                    // gets the same level twice. Example with levels 0 and 10: a profile from Z 0
                    // to 10 gets base 0 and top 10. A profile from 0 to 8 also gets top 10,
                    // because no other level lies below 8 and GetLevelBelow falls back to the
                    // nearest one. With only one level the filtered set is empty and TopLevel
                    // becomes null.
                    HelixLevel topLevel = helixModel.Levels.Where(level => level != baseLevel).GetLevelBelow(max);
                    helixWall.BaseLevel = baseLevel;
                    helixWall.TopLevel = topLevel;
                }
                foreach (HelixCurtainWall helixCurtainWall in helixModel.CurtainWalls)
                {
                    if (helixCurtainWall.Profile == null || !helixCurtainWall.Profile.Any())
                    {
                        continue;
                    }
                    double min = helixCurtainWall.Profile.Min(vertex => vertex.Z);
                    double max = helixCurtainWall.Profile.Max(vertex => vertex.Z);
                    HelixLevel baseLevel = helixModel.Levels.GetLevelBelow(min);
                    // Curtain walls follow the same base and top rule as walls, including a null
                    // TopLevel when the model has only one level.
                    HelixLevel topLevel = helixModel.Levels.Where(level => level != baseLevel).GetLevelBelow(max);
                    helixCurtainWall.BaseLevel = baseLevel;
                    helixCurtainWall.TopLevel = topLevel;
                }
                foreach (HelixRoof helixRoof in helixModel.Roofs)
                {
                    if (helixRoof.RoofProfile == null || !helixRoof.RoofProfile.Any())
                    {
                        continue;
                    }
                    double min = helixRoof.RoofProfile.Min(vertex => vertex.Z);
                    double max = helixRoof.RoofProfile.Max(vertex => vertex.Z);
                    // Roofs, and the ceilings and floors below, get only a base level, taken from
                    // the lowest vertex of their profile.
                    HelixLevel baseLevel = helixModel.Levels.GetLevelBelow(min);
                    helixRoof.BaseLevel = baseLevel;
                }
                foreach (HelixCeiling helixCeiling in helixModel.Ceilings)
                {
                    if (helixCeiling.CeilingProfile == null || !helixCeiling.CeilingProfile.Any())
                    {
                        continue;
                    }
                    double min = helixCeiling.CeilingProfile.Min(vertex => vertex.Z);
                    double max = helixCeiling.CeilingProfile.Max(vertex => vertex.Z);
                    HelixLevel baseLevel = helixModel.Levels.GetLevelBelow(min);
                    helixCeiling.BaseLevel = baseLevel;
                }
                foreach (HelixFloor helixFloor in helixModel.Floors)
                {
                    if (helixFloor.FloorProfile == null || !helixFloor.FloorProfile.Any())
                    {
                        continue;
                    }
                    double min = helixFloor.FloorProfile.Min(vertex => vertex.Z);
                    double max = helixFloor.FloorProfile.Max(vertex => vertex.Z);
                    HelixLevel baseLevel = helixModel.Levels.GetLevelBelow(min);
                    helixFloor.BaseLevel = baseLevel;
                }
                foreach (HelixDoor helixDoor in helixModel.Doors)
                {
                    try
                    {
                        // GetLocation can throw for a door; the catch leaves that door's Level as
                        // it was, and the loop moves on to the next door.
                        HelixLevel level = helixModel.Levels.GetLevelBelow(helixDoor.GetLocation().Z);
                        helixDoor.Level = level;
                    }
                    catch
                    {
                    }
                }
                foreach (HelixWindow helixWindow in helixModel.Windows)
                {
                    try
                    {
                        HelixLevel level = helixModel.Levels.GetLevelBelow(helixWindow.GetLocation().Z);
                        helixWindow.Level = level;
                    }
                    catch
                    {
                    }
                }
                foreach (HelixPipe helixPipe in helixModel.Pipes)
                {
                    try
                    {
                        // Pipes are leveled by their start point only, so a sloped or vertical
                        // pipe takes the level below the point where it begins.
                        HelixLevel level = helixModel.Levels.GetLevelBelow(helixPipe.StartPoint.Z);
                        helixPipe.Level = level;
                    }
                    catch
                    {
                    }
                }
                foreach (HelixGenericElement helixGenericElement in helixModel.GenericElements)
                {
                    try
                    {
                        HelixLevel level = helixModel.Levels.GetLevelBelow(helixGenericElement.GetLocation().Z);
                        helixGenericElement.Level = level;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the levels whose elevation is at most elevation plus tolerance and returns the one
        /// closest to elevation. If no level is low enough, it falls back to all levels and returns
        /// the closest, which lies above. Example with levels 0 and 10: 9.9998 plus the tolerance
        /// exceeds 10, so 10 is returned; 9.9 gives 0; -5 finds no level below and falls back to 0.
        /// An empty sequence gives null. On a tie the first level in sequence order wins, because
        /// OrderBy is stable.
        /// </summary>
        private static HelixLevel GetLevelBelow(this IEnumerable<HelixLevel> levels, double elevation, double tolerance = 0.0003255208333333333)
        {
            IEnumerable<HelixLevel> source = from l in levels
                                             where l.Elevation <= elevation + tolerance
                                             select l;
            return ((!source.Any()) ? levels : source).OrderBy(l => Math.Abs(l.Elevation - elevation)).FirstOrDefault();
        }

        /// <summary>
        /// Sets the Revit type on every typed element. It first finds or creates the starter types
        /// inside one transaction group. Then, for each element, it looks up the mapping entry
        /// whose PersistentId string equals the element's MappedToPersistentId, and uses the mapped
        /// type only if it is of the right kind; otherwise it uses the starter type. Generic
        /// elements with an export option then get families built or reused in a second group, and
        /// leftover OBJ files are deleted afterwards.
        /// </summary>
        private static void AssignTypes(this HelixModel helixModel, Document doc, List<MappableSketchupEntity> mapping)
        {
            // Only basic walls are candidates for walls and only curtain walls for curtain walls,
            // so a mapping that points at a type of the other kind falls back to the starter type.
            IEnumerable<WallType> wallTypes = from x in new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>()
                                              where x.Kind == WallKind.Basic
                                              select x;
            IEnumerable<WallType> curtainWallTypes = from x in new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>()
                                                     where x.Kind == WallKind.Curtain
                                                     select x;
            // Roof types without a compound structure are excluded both as the starter template
            // and as mapping targets.
            IEnumerable<RoofType> roofTypes = from x in new FilteredElementCollector(doc).OfClass(typeof(RoofType)).Cast<RoofType>()
                                              where x.GetCompoundStructure() != null
                                              select x;
            IEnumerable<CeilingType> ceilingTypes = new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>();
            IEnumerable<FloorType> floorTypes = new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>();
            IEnumerable<Family> doorFamilies = from e in new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>()
                                               where e.FamilyCategory != null && e.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_Doors
                                               select e;
            IEnumerable<Family> windowFamilies = from e in new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>()
                                                 where e.FamilyCategory != null && e.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_Windows
                                                 select e;
            // Fallback types for elements that have no usable mapping; all seven are filled from
            // the tuple in one block below.
            WallType helixWallType = null;
            WallType curtainWallType = null;
            RoofType helixRoofType = null;
            FloorType helixFloorType = null;
            CeilingType helixCeilingType = null;
            FamilySymbol helixDoorFamilySymbol = null;
            FamilySymbol helixWindowFamilySymbol = null;

            using (TransactionGroup transactionGroup = new TransactionGroup(doc, "Helix Model Loader - Assign Types"))
            {
                try
                {
                    // Starting the group before CreateStarterFamilies and assimilating it
                    // afterwards merges whatever transactions the creation uses into a single undo
                    // step.
                    transactionGroup.Start();
                    // The tuple order is wall, curtain wall, roof, floor, ceiling, door symbol,
                    // window symbol, and it must match the Item1 to Item7 reads that follow.
                    var starterFamilies = ModelLoader.CreateStarterFamilies(doc, wallTypes, curtainWallTypes, roofTypes, floorTypes, ceilingTypes, doorFamilies, windowFamilies);
                    helixWallType = starterFamilies.Item1;
                    curtainWallType = starterFamilies.Item2;
                    helixRoofType = starterFamilies.Item3;
                    helixFloorType = starterFamilies.Item4;
                    helixCeilingType = starterFamilies.Item5;
                    helixDoorFamilySymbol = starterFamilies.Item6;
                    helixWindowFamilySymbol = starterFamilies.Item7;
                    transactionGroup.Assimilate();
                }
                catch
                {
                    // The locals are set only after CreateStarterFamilies returns, so after a
                    // failure all seven stay null, and every unmapped element then receives a null
                    // type.
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Unexpected issue when loading starter families", false, null, 0);
                }
            }

            // Filter out all non persistent id'ed entities
            mapping = mapping.Where(m => m.PersistentId != null && m.MappedTo?.ElementId != null).ToList();

            // After the filter above, every remaining entry has a non-null PersistentId, MappedTo
            // and ElementId, so the lookups below can dereference them. When several entries share
            // a persistent id, FirstOrDefault takes the first.
            foreach (HelixWall helixWall in helixModel.Walls)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixWall.MappedToPersistentId);
                if (mappingEntity == null)
                {
                    helixWall.RevitWallType = helixWallType;
                }
                else
                {
                    // Example: a mapping to the id of a curtain wall type finds nothing in
                    // wallTypes, so the wall gets the starter basic wall type.
                    WallType wallType = wallTypes.FirstOrDefault(x => x.Id.IntegerValue == mappingEntity.MappedTo.ElementId);
                    if (wallType == null)
                    {
                        helixWall.RevitWallType = helixWallType;
                    }
                    else
                    {
                        helixWall.RevitWallType = wallType;
                    }
                }
            }
            foreach (HelixCurtainWall helixCurtainWall in helixModel.CurtainWalls)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixCurtainWall.MappedToPersistentId);
                if (mappingEntity == null)
                {
                    helixCurtainWall.RevitWallType = curtainWallType;
                }
                else
                {
                    WallType wallType = curtainWallTypes.FirstOrDefault(x => x.Id.IntegerValue == mappingEntity.MappedTo.ElementId);
                    if (wallType == null)
                    {
                        helixCurtainWall.RevitWallType = curtainWallType;
                    }
                    else
                    {
                        helixCurtainWall.RevitWallType = wallType;
                    }
                }
            }
            foreach (HelixRoof helixRoof in helixModel.Roofs)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixRoof.MappedToPersistentId);
                if (mappingEntity == null)
                {
                    helixRoof.RevitRoofType = helixRoofType;
                }
                else
                {
                    RoofType roofType = roofTypes.FirstOrDefault(x => x.Id.IntegerValue == mappingEntity.MappedTo.ElementId);
                    if (roofType == null)
                    {
                        helixRoof.RevitRoofType = helixRoofType;
                    }
                    else
                    {
                        helixRoof.RevitRoofType = roofType;
                    }
                }
            }
            foreach (HelixCeiling helixCeiling in helixModel.Ceilings)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixCeiling.MappedToPersistentId);
                if (mappingEntity == null)
                {
                    helixCeiling.RevitCeilingType = helixCeilingType;
                }
                else
                {
                    // Ceiling and floor lookups accept any type of their class, with no extra
                    // filter on kind or structure.
                    CeilingType ceilingType = ceilingTypes.FirstOrDefault(x => x.Id.IntegerValue == mappingEntity.MappedTo.ElementId);
                    if (ceilingType == null)
                    {
                        helixCeiling.RevitCeilingType = helixCeilingType;
                    }
                    else
                    {
                        helixCeiling.RevitCeilingType = ceilingType;
                    }
                }
            }
            foreach (HelixFloor helixFloor in helixModel.Floors)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixFloor.MappedToPersistentId);
                if (mappingEntity == null)
                {
                    helixFloor.RevitFloorType = helixFloorType;
                }
                else
                {
                    FloorType floorType = floorTypes.FirstOrDefault(x => x.Id.IntegerValue == mappingEntity.MappedTo.ElementId);
                    if (floorType == null)
                    {
                        helixFloor.RevitFloorType = helixFloorType;
                    }
                    else
                    {
                        helixFloor.RevitFloorType = floorType;
                    }
                }
            }
            foreach (HelixDoor helixDoor in helixModel.Doors)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixDoor.MappedToPersistentId);
                // For doors and windows the invalid element id counts as no mapping. A mapped id
                // is accepted whenever it resolves to any FamilySymbol; its category is not
                // checked here.
                if (mappingEntity == null || mappingEntity.MappedTo.ElementId == ElementId.InvalidElementId.IntegerValue)
                {
                    helixDoor.RevitFamilySymbol = helixDoorFamilySymbol;
                }
                else
                {
                    if (doc.GetElement(new ElementId(mappingEntity.MappedTo.ElementId)) is FamilySymbol familySymbol)
                    {
                        helixDoor.RevitFamilySymbol = familySymbol;
                    }
                    else
                    {
                        helixDoor.RevitFamilySymbol = helixDoorFamilySymbol;
                    }
                }
            }
            foreach (HelixWindow helixWindow in helixModel.Windows)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixWindow.MappedToPersistentId);
                if (mappingEntity == null || mappingEntity.MappedTo.ElementId == ElementId.InvalidElementId.IntegerValue)
                {
                    helixWindow.RevitFamilySymbol = helixWindowFamilySymbol;
                }
                else
                {
                    if (doc.GetElement(new ElementId(mappingEntity.MappedTo.ElementId)) is FamilySymbol familySymbol)
                    {
                        helixWindow.RevitFamilySymbol = familySymbol;
                    }
                    else
                    {
                        helixWindow.RevitFamilySymbol = helixWindowFamilySymbol;
                    }
                }
            }
            foreach (HelixPipe helixPipe in helixModel.Pipes)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == helixPipe.MappedToPersistentId);
                PipeType pipeType = null;
                if (mappingEntity != null)
                {
                    // If the mapped id does not resolve to a PipeType, the as cast yields null and
                    // the fallback below applies.
                    pipeType = doc.GetElement(new ElementId(mappingEntity.MappedTo.ElementId)) as PipeType;
                }
                if (pipeType == null)
                {
                    // With no pipe types in the document the pipe keeps none, and building it
                    // reports the failure. This collector runs once per pipe.
                    pipeType = new FilteredElementCollector(doc)
                    .OfClass(typeof(PipeType))
                    .FirstOrDefault() as PipeType;
                }
                helixPipe.RevitPipeType = pipeType;
                // Without a piping system type the pipe keeps no system, and building it reports
                // the failure.
                helixPipe.RevitPipeSystemId = doc.GetDefaultHelixMEPSystemType()?.Id;
            }
            foreach (HelixGenericElement genericElement in helixModel.GenericElements)
            {
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == genericElement.MappedToPersistentId);
                if (mappingEntity == null || mappingEntity.MappedTo.ElementId == ElementId.InvalidElementId.IntegerValue)
                {
                    // Generic elements store a category id rather than a type: the mapped
                    // ElementId is used as that category id as it stands, and the generic model
                    // category is used when the element is unmapped or the id is invalid.
                    genericElement.RevitBuiltInCategoryId = (int)BuiltInCategory.OST_GenericModel;
                }
                else
                {
                    genericElement.RevitBuiltInCategoryId = mappingEntity.MappedTo.ElementId;
                }
            }
            // Handle 3d export families
            var genericElementsToExport = helixModel.GenericElements.Where(e => e.ExportOption != ExportOption.None);
            // genericElementsToExport is a lazy query, so it runs again at Any, inside
            // Assign3dExportTypes and at the OBJ search below.
            if (genericElementsToExport.Any())
            {
                using (TransactionGroup transactionGroup = new TransactionGroup(doc, "Helix Model Loader - Create Families"))
                {
                    try
                    {
                        // Families built from DXF or OBJ exports are created inside this group and
                        // merged into one undo step. A failure only sends an analytics event, and
                        // the OBJ cleanup below still runs.
                        transactionGroup.Start();
                        Assign3dExportTypes(doc, genericElementsToExport, mapping);
                        transactionGroup.Assimilate();
                    }
                    catch
                    {
                        Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Unexpected issue when creating dxf families", false, null, 0);
                    }
                }
                try
                {
                    // Only the first OBJ element's FilePath is used; its folder is the only one
                    // cleaned.
                    HelixGenericElement objHelixGenericElement = genericElementsToExport.FirstOrDefault(x => x.ExportOption == ExportOption.Obj);
                    if (objHelixGenericElement == null)
                    {
                        // Returning here ends AssignTypes, which has no work left after this
                        // block.
                        return;
                    }
                    var directory = Path.GetDirectoryName(objHelixGenericElement.FilePath);
                    var files = Directory.GetFiles(directory);
                    // Every matching file in that folder is deleted, not only those belonging to
                    // this model. GetFiles lists only the top folder and EndsWith is
                    // case-sensitive, so a file in a subfolder or one ending in .OBJ is kept.
                    // Example: for exports/chair.obj, the files exports/chair.obj and
                    // exports/chair.mtl are removed, along with the folder exports/chair and its
                    // contents.
                    var objFiles = files.Where(s => s.EndsWith(".obj"));
                    foreach (var file in objFiles)
                    {
                        if (file != string.Empty)
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);

                                string mtlFileName = Path.ChangeExtension(file, "mtl");
                                if (mtlFileName != string.Empty)
                                {
                                    if (File.Exists(mtlFileName))
                                    {
                                        File.Delete(mtlFileName);
                                    }
                                }

                                string convertedFolderName = Path.GetFileNameWithoutExtension(file);
                                string convertedFolder = Path.Combine(Path.GetDirectoryName(file), convertedFolderName);
                                if (Directory.Exists(convertedFolder))
                                {
                                    Directory.Delete(convertedFolder, true);
                                }
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    // Any IO failure is rethrown as a HelixException carrying only the inner
                    // message, so it escapes AssignTypes and Load; deletions already made stay
                    // made.
                    throw new HelixException("Error while deleting remnant obj files", e.Message);
                }
            }
        }

        /// <summary>
        /// Returns one fallback type per kind. For walls, curtain walls, roofs, floors and ceilings
        /// it reuses a type with the fixed Helix name; otherwise it calls
        /// HelixStarterFamilyUtilities with the first existing type of that kind, which is null
        /// when the document has none. For doors and windows it takes the first symbol of the
        /// family with the fixed name, or else loads one. Name matches are exact and
        /// case-sensitive.
        /// </summary>
        private static Tuple<WallType, WallType, RoofType, FloorType, CeilingType, FamilySymbol, FamilySymbol> CreateStarterFamilies(Document doc,
            IEnumerable<WallType> wallTypes, IEnumerable<WallType> curtainWallTypes, IEnumerable<RoofType> roofTypes,
            IEnumerable<FloorType> floorTypes, IEnumerable<CeilingType> ceilingTypes, IEnumerable<Family> doorFamilies,
            IEnumerable<Family> windowFamilies)
        {
            var helixWallType = wallTypes.FirstOrDefault(wt => wt.Name == "Helix Wall") ??
                                HelixStarterFamilyUtilities.CreateHelixWallFamily(doc, wallTypes.FirstOrDefault());
            var curtainWallType = curtainWallTypes.FirstOrDefault(wt => wt.Name == "Helix Curtain Wall") ??
                                    HelixStarterFamilyUtilities.CreateHelixCurtainWall(doc, curtainWallTypes.FirstOrDefault());
            var helixRoofType = roofTypes.FirstOrDefault(wt => wt.Name == "Helix Roof") ??
                                HelixStarterFamilyUtilities.CreateHelixRoofFamily(doc, roofTypes.FirstOrDefault());
            var helixFloorType = floorTypes.FirstOrDefault(wt => wt.Name == "Helix Floor") ??
                                HelixStarterFamilyUtilities.CreateHelixFloorFamily(doc, floorTypes.FirstOrDefault());
            var helixCeilingType = ceilingTypes.FirstOrDefault(wt => wt.Name == "Helix Ceiling") ??
                                   HelixStarterFamilyUtilities.CreateHelixCeilingFamily(doc, ceilingTypes.FirstOrDefault());
            var helixDoorFamily = doorFamilies.FirstOrDefault(df => df.Name == "Helix Door");
            // A family with the right name but no symbols gives a null symbol here, which sends it
            // to the load branch as well.
            var helixDoorFamilySymbol = helixDoorFamily != null && helixDoorFamily.GetFamilySymbolIds().FirstOrDefault() != null ? doc.GetElement(helixDoorFamily.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol : null;
            if (helixDoorFamilySymbol == null)
            {
                helixDoorFamilySymbol = HelixStarterFamilyUtilities.LoadHelixDoorFamily(doc);
            }
            var helixWindowFamily = windowFamilies.FirstOrDefault(df => df.Name == "Helix Window");
            var helixWindowFamilySymbol = helixWindowFamily != null && helixWindowFamily.GetFamilySymbolIds().FirstOrDefault() != null ? doc.GetElement(helixWindowFamily.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol : null;
            if (helixWindowFamilySymbol == null)
            {
                helixWindowFamilySymbol = HelixStarterFamilyUtilities.LoadHelixWindowFamily(doc);
            }
            return new Tuple<WallType, WallType, RoofType, FloorType, CeilingType, FamilySymbol, FamilySymbol>(helixWallType, curtainWallType, helixRoofType, helixFloorType, helixCeilingType, helixDoorFamilySymbol, helixWindowFamilySymbol);
        }

        /// <summary>
        /// Gives generic export elements a FamilySymbol, reusing a tracked family when one exists
        /// and creating one otherwise. Elements are grouped by Name, and a group whose first
        /// element has no mapping entry is skipped entirely. Each name group is split by transform
        /// string, and one family serves every element of a sub-group. genericElements must not be
        /// empty, because the first element supplies the project id and FirstOrDefault().ProjectId
        /// would throw on an empty sequence.
        /// </summary>
        private static void Assign3dExportTypes(Document doc, IEnumerable<HelixGenericElement> genericElements, List<MappableSketchupEntity> mapping)
        {
            // This dictionary will hold families already found in the Revit doc,
            // with the tracked ExtensbileStorage string as the key
            Dictionary<string, Autodesk.Revit.DB.Element> trackedFamilies = GetTrackedFamiliesByRevitDocument(doc, genericElements.FirstOrDefault().ProjectId);
            var genericElementGrouping = genericElements.GroupBy(element => element.Name);
            foreach (IGrouping<string, HelixGenericElement> grouping in genericElementGrouping)
            {
                IEnumerable<HelixGenericElement> componentElements = grouping.ToList();
                MappableSketchupEntity mappingEntity = mapping.FirstOrDefault(m => m.PersistentId.ToString() == componentElements.First().MappedToPersistentId);
                if (mappingEntity == null)
                {
                    continue;
                }
                // The grouping key uses the transform string with argument -1, while the
                // family-name suffix below uses argument 2; elements whose keys match share one
                // family.
                var transformGrouping = componentElements.GroupBy(e => HelixUtilities.GetTransformationString(e.Transform, -1));
                foreach (IGrouping<string, HelixGenericElement> group in transformGrouping)
                {
                    IEnumerable<HelixGenericElement> elements = group.ToList();
                    HelixGenericElement element = elements.First();
                    string transformString = HelixUtilities.GetTransformationString(element.Transform, 2);
                    try
                    {
                        // When the two-place transform string equals this fixed value, the family
                        // name gets no suffix; any other string becomes the suffix.
                        string familyNameSuffix = transformString == "s-1-1-1_r-0-0-0" ? "" : transformString;

                        string extensibleStorageRepresentation = element.FamilyExtensibleStorageRepresentation;
                        // Lookup uses the first element's storage representation. A tracked family
                        // is reused as it is, and the suffix affects only families created here.
                        var family = trackedFamilies.ContainsKey(extensibleStorageRepresentation) ?
                                    trackedFamilies[extensibleStorageRepresentation] as Family :
                                    MakeFamilyFrom3dExport(doc, familyNameSuffix, element);
                        // The family's first symbol id is used. If MakeFamilyFrom3dExport returned
                        // null or the family has no symbols, the exception is swallowed by the
                        // catch below, and this sub-group keeps its earlier RevitFamilySymbol.
                        FamilySymbol familySymbol = doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                        // Assign matching type for all elements
                        foreach (HelixGenericElement groupElement in elements)
                        {
                            groupElement.RevitFamilySymbol = familySymbol;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Dispatches on ExportOption to the DXF or OBJ builder on the element; any other option
        /// returns null.
        /// </summary>
        private static Family MakeFamilyFrom3dExport(Document doc, string familyNameSuffix, HelixGenericElement genericElement)
        {
            Family family = null;
            switch (genericElement.ExportOption)
            {
                case ExportOption.Dxf:
                    family = genericElement.CreateFamilyFromDXF(doc, familyNameSuffix);
                    break;
                case ExportOption.Obj:
                    family = genericElement.CreateFamilyFromOBJ(doc, familyNameSuffix);
                    break;
            }
            return family;
        }

        /// <summary>
        /// Reaches families through their FamilySymbols, so a family with no symbol is never found.
        /// It keeps only families marked as tracked whose stored project id equals projectId, and
        /// hands them to HelixUtilities.LookupByTrackedElements.
        /// </summary>
        private static Dictionary<string, Autodesk.Revit.DB.Element> GetTrackedFamiliesByRevitDocument(Document doc, string projectId)
        {
            List<Autodesk.Revit.DB.Element> revitElements = (from f in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).ToElements().Cast<FamilySymbol>().Select(s => s.Family).Distinct()
                                                             where f.IsTrackedByHelix()
                                                             where f.GetSketchupProjectIdSchemaField() == projectId
                                                             select f).Cast<Autodesk.Revit.DB.Element>().ToList();
            return HelixUtilities.LookupByTrackedElements(revitElements);
        }

        /// <summary>
        /// A face with fewer than three vertices is never valid, and one with exactly three always
        /// is, since three points lie in one plane. With more vertices, a plane is built through
        /// the first three, and every vertex must lie at a distance that Revit's IsAlmostZero
        /// accepts. Example: a 1 by 1 square at Z 0 passes, while lifting one corner to Z 1 makes
        /// it fail.
        /// </summary>
        private static bool IsValidPlanarFace(this HelixFaceElement faceElement)
        {
            if (faceElement.OuterLoop == null)
            {
                return false;
            }
            switch (faceElement.OuterLoop.Count)
            {
                case 0:
                    return false;
                case 1:
                    return false;
                case 2:
                    return false;
                case 3:
                    return true;
                default:
                    {
                        List<Vector3d> faceVectors = faceElement.OuterLoop.Select(v => v.ToVector3d()).ToList();
                        Plane3d p = new Plane3d(faceVectors[0], faceVectors[1], faceVectors[2]);
                        return faceVectors.All(v => Autodesk.Revit.DB.MathComparisonUtils.IsAlmostZero(p.DistanceTo(v)));
                    }
            }
        }

        /// <summary>
        /// Unlike IsValidPlanarFace, this also tests a three-vertex face. It checks only the spread
        /// in Z, so a flat but tilted face fails, and the 0.01 limit is absolute rather than scaled
        /// to the size of the face.
        /// </summary>
        private static bool IsValidPlanarFaceZAxis(this HelixFaceElement faceElement)
        {
            if (faceElement.OuterLoop == null)
            {
                return false;
            }
            switch (faceElement.OuterLoop.Count)
            {
                case 0:
                    return false;
                case 1:
                    return false;
                case 2:
                    return false;
                default:
                    {
                        // Every vertex's Z must be within 0.01 of the first vertex's Z. Example: Z
                        // values 3.000 and 3.005 pass, while 3.000 and 3.02, or 3 and -3, fail.
                        var firstVertex = faceElement.OuterLoop.First();
                        foreach (var v in faceElement.OuterLoop)
                        {
                            var distance = Math.Abs(firstVertex.Z - v.Z);
                            if (distance > 0.01)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
            }
        }

        /// <summary>
        /// Keeps only the vertices where the edge direction changes, walking once around the loop
        /// from edge 0. Example with A(0,0), B(1,0), C(2,0), D(2,2), E(0,2): edges 0 and 1 are
        /// parallel, so B is skipped; C, D and E are added, and the wrap from edge 4 back to edge 0
        /// adds A. The loop becomes C, D, E, A and now starts at a different vertex. Opposite edges
        /// also count as parallel, so a vertex where the loop doubles back is dropped.
        /// </summary>
        private static FaceElement SimplifyOuterLoop(this FaceElement faceElement)
        {
            List<Vector3d> edgeDirections = CalculateAllEdgeDirections(faceElement);
            List<Vector3> filteredVertices = new List<Vector3>();
            int index = 0;
            int next = index + 1;
            while (true)
            {
                if (next == edgeDirections.Count)
                {
                    next = 0;
                }
                // Each edge is compared with the last edge at which a corner was kept, not with
                // its neighbour, so several small turns add up until one comparison exceeds the
                // tolerance. If every edge is parallel to edge 0, nothing is added and the loop
                // becomes empty; a one-vertex loop becomes empty the same way, and an empty loop
                // throws here.
                if (!ParallelTo(edgeDirections[index], edgeDirections[next]))
                {
                    // Edge next starts at the corner where the direction changes.
                    filteredVertices.Add(faceElement.OuterLoop[next]);
                    index = next;
                }
                // The walk stops after the wrap-around pair that compares the last kept edge with
                // edge 0, so vertex 0 is added only if that pair is not parallel.
                if (next == 0)
                {
                    break;
                }
                next++;
            }
            faceElement.OuterLoop = filteredVertices;
            return faceElement;
        }

        /// <summary>
        /// Edge i runs from vertex i to vertex i+1, and the last edge closes the loop back to
        /// vertex 0, so there are as many edges as vertices. Example: a triangle P0, P1, P2 gives
        /// P1-P0, P2-P1 and P0-P2.
        /// </summary>
        private static List<Vector3d> CalculateAllEdgeDirections(FaceElement faceElement)
        {
            List<Vector3d> edgeVectors = new List<Vector3d>();
            for (int i = 0; i < faceElement.OuterLoop.Count; i++)
            {
                Vector3d start, end;
                if (i < faceElement.OuterLoop.Count - 1)
                {
                    start = faceElement.OuterLoop[i].ToVector3d();
                    end = faceElement.OuterLoop[i + 1].ToVector3d();
                }
                else
                {
                    start = faceElement.OuterLoop[i].ToVector3d();
                    end = faceElement.OuterLoop[0].ToVector3d();
                }
                edgeVectors.Add(end - start);
            }
            return edgeVectors;
        }

        /// <summary>
        /// Two directions count as parallel when every component of their cross product is within
        /// 0.01 of zero. The cross product grows with both edge lengths, so the angle that passes
        /// depends on size. For edges in the XY plane: two edges of length 10 whose angle has sine
        /// 0.001 give 0.1 and count as a corner, while two edges of length 0.05 at a right angle
        /// give 0.0025 and count as parallel.
        /// </summary>
        private static bool ParallelTo(this Vector3d vector1, Vector3d vector2)
        {
            Vector3d crossProduct = vector1.Cross(vector2);
            return crossProduct.EpsilonEqual(new Vector3d(0, 0, 0), 0.01);
        }

        /// <summary>
        /// Chooses a host wall for each door or window from the walls whose expanded outer-loop
        /// bounding box contains its location. A single candidate is used directly. With several,
        /// the wall whose path line lies closest in plan wins, and on a tie the earlier wall is
        /// kept. With no candidate, Host is left untouched.
        /// </summary>
        private static void MapComponentsToHosts(List<HelixWall> walls, List<HelixComponentElement> doorsOrWindows)
        {
            foreach (HelixComponentElement element in doorsOrWindows)
            {
                try
                {
                    Vector3 location = element.GetLocation();
                    List<HelixWall> bestHostWalls = new List<HelixWall>();
                    foreach (HelixWall wall in walls)
                    {
                        BoundingBox wallBoundingBox = HelixUtilities.GetBoundingBox(wall.OuterLoop);
                        // Until we handle windows and doors
                        // in revit as actual objects we need a tolerance.
                        // Currently a wall use the outer loops as it's boundaries,
                        // and if the windows or doors are grazing the outer surface of wall
                        // the algo will not consider them as possible hosting walls.
                        // This tolerance means to include as interior if the door or window is
                        // within x amount from the surface. 12 inches is probably a bit much.
                        double wallBoundingBoxExpansionAmount = 12;
                        // ExpandBy moves each bound outward by 12 on all three axes, so the box
                        // grows by 24 along each axis.
                        wallBoundingBox.ExpandBy(wallBoundingBoxExpansionAmount);
                        bool isInside = wallBoundingBox.Contains(location);
                        if (isInside)
                        {
                            bestHostWalls.Add(wall);
                        }
                    }
                    if (bestHostWalls.Count == 1)
                    {
                        element.Host = bestHostWalls.First();
                    }
                    else if (bestHostWalls.Count > 1)
                    {
                        double shortestDistance = double.PositiveInfinity;
                        HelixWall bestWall = null;
                        foreach (HelixWall wall in bestHostWalls)
                        {
                            LinearPath path = wall.GetLocation().WallPath;
                            BoundingBox wallBoundingBox = HelixUtilities.GetBoundingBox(wall.OuterLoop);
                            // Path coordinates are multiplied by 12 before they are compared with
                            // the location's X and Y, and the distance is measured to the infinite
                            // line through the path ends, not to the segment. A path whose start
                            // equals its end gives 0 over 0, which is NaN; NaN never compares as
                            // less, so such a wall is never picked, and if every candidate is like
                            // that, Host becomes null.
                            double currentDistance = DistanceFrom2DPointTo2DLine(location.X, location.Y, path.Start.X * 12, path.Start.Y * 12, path.End.X * 12, path.End.Y * 12);
                            if (currentDistance < shortestDistance)
                            {
                                shortestDistance = currentDistance;
                                bestWall = wall;
                            }
                        }
                        element.Host = bestWall;
                    }
                }
                catch (Exception e)
                {
                    // An exception leaves only this door or window without a host; the others are
                    // still matched.
                    Debug.WriteLine("Error while trying to associated doors and/or windows to best host wall: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive on every axis, so a location lying exactly on a face of the box
        /// counts as inside.
        /// </summary>
        private static bool Contains(this BoundingBox boundingBox, Vector3 vector3)
        {
            bool sectionX = vector3.X >= boundingBox.Min.X && vector3.X <= boundingBox.Max.X;
            bool sectionY = vector3.Y >= boundingBox.Min.Y && vector3.Y <= boundingBox.Max.Y;
            bool sectionZ = vector3.Z >= boundingBox.Min.Z && vector3.Z <= boundingBox.Max.Z;
            return sectionX && sectionY && sectionZ;
        }

        /// <summary>
        /// Uses the cross-product form of point-to-line distance: twice the triangle area divided
        /// by the base length. Example: the point (0,5) with the line from (0,0) to (10,0) gives 50
        /// over 10, which is 5. Identical endpoints make lineLength 0.
        /// </summary>
        public static double DistanceFrom2DPointTo2DLine(double px, double py, double ax, double ay, double bx, double by)
        {
            double numerator = Math.Abs((by - ay) * px - (bx - ax) * py + bx * ay - by * ax);
            double lineLength = Math.Sqrt(Math.Pow(by - ay, 2) + Math.Pow(bx - ax, 2));
            return numerator / lineLength;
        }

        /// <summary>
        /// Drops every wall inner loop whose bounding box, grown by 12 on each axis, contains the
        /// location of any door or window in the model, whether or not that element is hosted by
        /// this wall. An exception, such as one from a wall with null InnerLoops or an unreadable
        /// location, ends the pass for this wall and every later one.
        /// </summary>
        private static void RemoveUnneededInnerLoops(this HelixModel model)
        {
            try
            {
                List<HelixWall> walls = model.Walls;
                List<HelixDoor> doors = model.Doors;
                List<HelixWindow> windows = model.Windows;
                foreach (HelixWall wall in walls)
                {
                    List<int> innerLoopsThatNeedsToBeRemoved = new List<int>();
                    for (int i = 0; i < wall.InnerLoops.Count; i++)
                    {
                        List<Vector3> innerLoop = wall.InnerLoops[i];
                        var innerLoopBoundingBox = HelixUtilities.GetBoundingBox(innerLoop);
                        var innerLoopBoundingBoxExpansionAmount = 12;
                        innerLoopBoundingBox.ExpandBy(innerLoopBoundingBoxExpansionAmount);
                        var doorInInnerLoopCheck = doors.Any((door) => innerLoopBoundingBox.Contains(door.GetLocation()));
                        var windowInInnerLoopCheck = windows.Any((window) => innerLoopBoundingBox.Contains(window.GetLocation()));
                        // A door and a window in the same loop still add the index only once,
                        // because the window test sits in the else branch.
                        if (doorInInnerLoopCheck)
                        {
                            innerLoopsThatNeedsToBeRemoved.Add(i); 
                        }
                        else
                        {
                            if (windowInInnerLoopCheck)
                            {
                                innerLoopsThatNeedsToBeRemoved.Add(i);
                            }
                        }
                    }

                    // Indices are removed from highest to lowest so that each RemoveAt leaves the
                    // remaining lower indices valid. Example: removing 1 and then 3 in ascending
                    // order would delete the loop that was at index 4; descending order removes 3
                    // first and then 1.
                    var reversedIndexes = innerLoopsThatNeedsToBeRemoved.OrderByDescending((i) => i);

                    foreach (var i in reversedIndexes)
                    {
                        wall.InnerLoops.RemoveAt(i);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Changes the box in place through its Min and Max; a negative amount shrinks it instead.
        /// </summary>
        private static void ExpandBy(this BoundingBox boundingBox, double amount)
        {
            boundingBox.Min.X -= amount;
            boundingBox.Min.Y -= amount;
            boundingBox.Min.Z -= amount;
            boundingBox.Max.X += amount;
            boundingBox.Max.Y += amount;
            boundingBox.Max.Z += amount;
        }
    }
}
