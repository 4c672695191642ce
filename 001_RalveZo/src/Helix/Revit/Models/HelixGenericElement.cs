/*
 * Turns a generic Helix component into Revit geometry, either as a DirectShape built from its
 * tessellated mesh or as an instance of a generated family. For the family route,
 * CreateFamilyFromOBJ or CreateFamilyFromDXF starts a temporary family document from a fixed
 * template, imports the geometry, loads the family into the project, tags it with extensible
 * storage and activates its first type. BuildByDXF then places that type on the host level.
 * Coordinates on the component are in inches and are divided by 12 to get Revit's feet. Two cached
 * hash strings identify the element and its family, and the family one is what the tagging stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.HelperClasses;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using Line = Autodesk.Revit.DB.Line;
using Material = Autodesk.Revit.DB.Material;
using FamilyLoadOptions = RalveZo.Helix.Revit.HelperClasses.FamilyLoadOptions;
using MessageBox = System.Windows.Forms.MessageBox;
using Vector3 = RalveZo.BIM.Vector3;
using XYZ = Autodesk.Revit.DB.XYZ;


namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// Adds a raw Revit category id and a per-instance cache of DXF layers, keyed by material name,
    /// to the shared component data.
    /// </summary>
    public class HelixGenericElement : HelixComponentElement, IHelixElement
    {
        /// <summary>
        /// Raw integer of a Revit built-in category. It is passed to new ElementId both for the
        /// family category and for the DirectShape category, so it must hold a valid category id
        /// value.
        /// </summary>
        public int RevitBuiltInCategoryId { get; set; }
        /// <summary>
        /// Every generated family starts from this template, and both family builders read it, so a
        /// missing file makes them fail at NewFamilyDocument.
        /// </summary>
        private const string HELIX_FAMILY_TEMPLATE = @"C:\ProgramData\RalveZo\Helix\Revit\Families\HelixTemplate_Rvt24.rft";

        /// <summary>
        /// Material layers persist between calls to CreateDXFDocument on the same instance, so a
        /// later export reuses the existing Layer objects instead of adding duplicate keys.
        /// </summary>
        private Dictionary<string, Layer> DxfLayers { get; set; } = new Dictionary<string, Layer>();


        public override Autodesk.Revit.DB.Element ToRevit(UIDocument uidoc, Document doc)
        {
            // ByFittedMesh builds geometry directly in the project. The other two options place a
            // family symbol that must already be created and loaded. Any other value throws.
            switch (ExportOption)
            {
                case ExportOption.ByFittedMesh:
                    return BuildByDirectShape(uidoc, doc);
                case ExportOption.ByCircumscribedMesh:
                case ExportOption.ByPreciseMesh:
                    return BuildByDXF(uidoc, doc);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Element BuildByDXF(UIDocument uidoc, Document doc)
        {
            // Both checks run before any model change, so a missing family or host level fails
            // without creating an instance.
            if(RevitFamilySymbol == null) { throw new HelixException("The Family for this DXF Element either failed to be created or failed to correctly load."); }
            if(Level == null || Level.RevitLevel == null) { throw new HelixException("Helix Family must have a host level"); }

            try
            {
                Vector3 location = GetLocation();
                // Location is in inches, and dividing by 12 gives feet, so a point at (120, 60,
                // 240) becomes (10, 5, 20).
                var tx = new XYZ(location.X / 12, location.Y / 12, location.Z / 12);
                
                var fi = doc.Create.NewFamilyInstance(tx, RevitFamilySymbol, Level.RevitLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                
                HelixUtilities.TransformSplitIntoScaleAndRotation(Transform, out double[] scale, out double[] rotation);
                // Only the rotation about Z is applied to the instance; the X and Y rotations and
                // the scale are not.
                double angle = rotation[2];

                // The axis is a vertical line through the insertion point, so the instance turns
                // in place in plan by the Z angle.
                ElementTransformUtils.RotateElement(doc, fi.Id, Line.CreateBound(tx, tx + XYZ.BasisZ), angle);

                // Instance elevation is measured from the level, so the code writes the absolute
                // height minus the level's project elevation. With Z at 20 ft and a level at 8 ft,
                // the offset is 12 ft.
                var finalZofInstance = tx.Z - Level.RevitLevel.ProjectElevation;

                fi.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(finalZofInstance);

                return fi;
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception type and stack trace are not
                // passed on.
                throw new HelixException(e.Message);
            }
        }

        /// <summary>
        /// Builds a family from the OBJ file at FilePath, loads it into doc and returns it. The
        /// steps run in order: new family document from the template, save to a temporary .rfa, set
        /// the category, import and re-centre the OBJ, load into doc, then tag and activate in doc.
        /// The finally block closes the family document and deletes the temporary .rfa whether the
        /// method succeeds or fails.
        /// </summary>
        public Family CreateFamilyFromOBJ(Document doc, string familyNameSuffix)
        {
            string safeName = HelixUtilities.NameDxfSafe(Name);
            string objPath = FilePath;
            // A null or empty FilePath throws before any document is created.
            if ( string.IsNullOrEmpty(objPath) )
            {
                throw new HelixException("Unable to import OBJ into family document.");
            }

            // An empty suffix leaves the name as is. A suffix of "2" on a safe name "Box" gives
            // "Box-2" and the file "Box-2.rfa" in the temp folder. A null suffix still adds the
            // dash.
            string familyName = (familyNameSuffix != "") ? safeName + "-" + familyNameSuffix : safeName;
            string rfaFilePath = Path.GetTempPath() + familyName + ".rfa";
            Autodesk.Revit.DB.Document df = null;

            try
            {
                // Create Family Document
                //Create Temp Document for New Family
                try
                {
                    // Saving right away gives the family a file on disk. OverwriteExistingFile
                    // lets a leftover file with the same name be replaced.
                    df = doc.Application.NewFamilyDocument(HELIX_FAMILY_TEMPLATE);

                    //Save Temp Document as 
                    df.SaveAs(rfaFilePath, new SaveAsOptions { OverwriteExistingFile = true });

                    // Set Family Category
                    using (Transaction transaction = new Transaction(df))
                    {
                        transaction.Start("Setting family category");

                        // Changing the category of a family document needs an open transaction.
                        df.OwnerFamily.FamilyCategoryId = new ElementId(RevitBuiltInCategoryId);
                        transaction.Commit();
                    }   
                }
                catch (Exception e)
                {
                    // Any failure in this block is rethrown as a HelixException. df may already be
                    // open, and the finally block closes it.
                    throw new HelixException("Failed to save created family document.", e.Message);
                }
                
                // Import OBJ into family document
                using (Transaction trans = new Transaction(df))
                {
                    try
                    {
                        trans.Start("Helix - OBJ Family Loader - Import Update OBJ Document");

                        OBJImportOptions objImportOptions = new OBJImportOptions
                        {
                            AutoCorrectAlmostVHLines = false,
                            VisibleLayersOnly = false,
                            ThisViewOnly = false,
                            ReferencePoint = XYZ.Zero,
                            Placement = ImportPlacement.Origin,
                            ColorMode = ImportColorMode.Preserved,
                            CustomScale = 1,
                            Unit = ImportUnit.Foot
                        };

                        // The OBJ is read in feet at scale 1 at its own coordinates, where the
                        // element stands in the model; the steps below bring it to the family origin.
                        ElementId importID = df.Import(objPath, objImportOptions, null);

                        // Set the Pinned property of the ImportInstance to false
                        Autodesk.Revit.DB.Element element = df.GetElement(importID);
                        // The import is unpinned so that the rotate and move below can change it.
                        element.Pinned = false;

                        // Nested components keep the imported geometry where it landed. Only
                        // top-level ones are turned and moved to the family origin.
                        if (NestPath != null && NestPath.Count() > 0) { }
                        else
                        {
                            // Transform rotations in XY plane around axis z by -rotation z, then move all points by -translation

                            Vector3 temppoint = GetLocation();

                            HelixUtilities.TransformSplitIntoScaleAndRotation(Transform, out double[] scale, out double[] rotation);
                            // Undoing the Z rotation here pairs with BuildByDXF, which applies the
                            // same angle to the placed instance.
                            double angle = rotation[2];


                            // The rotation axis passes through the element's location in feet, so
                            // the geometry turns about that point by the negative angle before it
                            // is shifted.
                            var globalPoint = new XYZ(temppoint.X / 12, temppoint.Y / 12, temppoint.Z / 12);
                            //rotation in i j plane by -angle
                            ElementTransformUtils.RotateElement(df, importID, Line.CreateBound(globalPoint, globalPoint + XYZ.BasisZ), -angle);

                            //get xyz of translation and move to global origin
                            var transOrigin = new XYZ(temppoint.X / 12, temppoint.Y / 12, temppoint.Z / 12);

                            // Moving by the negated location takes that point to the family
                            // origin. A location of (10, 5, 20) ft moves the geometry by (-10, -5,
                            // -20).
                            ElementTransformUtils.MoveElement(df, importID, transOrigin.Negate());
                        }
                        trans.Commit();
                    }
                    catch (Exception e)
                    {
                        // The transaction is rolled back only if Start succeeded, and the error is
                        // then rewrapped with its message.
                        if (trans.HasStarted()) { trans.RollBack(); }
                        throw new HelixException("Unable to import OBJ into family document.", e.Message);
                    }
                }

                // Load family into target document
                Family family = null;
                try
                {
                    // Loading puts the family into doc. The returned Family belongs to doc, so the
                    // tagging transaction below runs on doc rather than df.
                    family = df.LoadFamily(doc, new FamilyLoadOptions(true));
                }
                catch (Exception e)
                {
                    throw new HelixException("Failed to load Family into target document.", e.Message);
                }

                // Set Helix Entity and Activate Family Symbol
                using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    trans.Start("Helix - OBJ Family Loader - Handle Family Activation");

                    // The family is tagged with three fields: the family-level hash, its own
                    // UniqueId and the project id.
                    List<(string, string)> fieldNameValuePairs = new List<(string, string)>() 
                    {
                        ( HelixExtensibleStorage.SketchupEntityFieldName, FamilyExtensibleStorageRepresentation),
                        ( HelixExtensibleStorage.RevitIdFieldName, family.UniqueId ),
                        ( HelixExtensibleStorage.SketchupProjectFieldName, ProjectId ) 
                    };

                    HelixExtensibleStorage.SetSchemaEntity(family, fieldNameValuePairs);

                    // A family type must be active before instances of it can be placed, so the
                    // first type found is activated.
                    ElementId id = family.GetFamilySymbolIds().FirstOrDefault();
                    FamilySymbol sym = doc.GetElement(id) as FamilySymbol;
                    sym.Activate();
                    
                    trans.Commit();
                }
                
                return family;
            }
            finally
            {
                if(df != null)
                {
                    // The family document is saved on close only if it is writable. The saved .rfa
                    // is deleted right after, so only the copy loaded into doc remains.
                    bool doSave = (!df.IsReadOnly && !df.IsReadOnlyFile);
                    df.Close(doSave);
                }
                if(rfaFilePath != string.Empty && File.Exists(rfaFilePath)) { File.Delete(rfaFilePath); }
            }
        }

        /// <summary>
        /// Follows the same steps as CreateFamilyFromOBJ, except that the geometry comes from a DXF
        /// that CreateDXFDocument writes to a temporary file. The imported DXF is not moved or
        /// rotated, and the finally block deletes both temporary files.
        /// </summary>
        public Family CreateFamilyFromDXF(Document doc, string familyNameSuffix)
        {
            var safeName = HelixUtilities.NameDxfSafe(Name);
            // The DXF file name uses the safe name without the suffix; only the .rfa name carries
            // it.
            var dxfFilepath = Path.GetTempPath() + safeName + ".dxf";
            var familyName = (familyNameSuffix != "") ? safeName + "-" + familyNameSuffix : safeName;
            string familyFilepath = Path.GetTempPath() + familyName + ".rfa";
            Autodesk.Revit.DB.Document dfsourced = null;
            Autodesk.Revit.DB.Family targetFamily = null;

            try
            {
                //Create Temp Document for New Family
                try
                {
                    dfsourced = doc.Application.NewFamilyDocument(HELIX_FAMILY_TEMPLATE);

                    //Save Temp Document as 
                    dfsourced.SaveAs(familyFilepath, new SaveAsOptions { OverwriteExistingFile = true });

                    // Set Family Category
                    using (Transaction transaction = new Transaction(dfsourced))
                    {
                        transaction.Start("Setting family category");

                        dfsourced.OwnerFamily.FamilyCategoryId = new ElementId(RevitBuiltInCategoryId);
                        transaction.Commit();
                    }   
                }
                catch (Exception e)
                {
                    throw new HelixException("Failed to save created family document.", e.Message);
                }

                // Make DXF
                try
                {
                    // The DXF is written after the family document exists, so a failure here still
                    // closes that document through finally.
                    CreateDXFDocument(dxfFilepath);
                }
                catch (Exception e)
                {
                    throw new HelixException("Failed to create DXF Document", e.Message);
                }

                // Import DXF into family document
                bool importStatus = false;
                using (Transaction trans = new Transaction(dfsourced))
                {
                    try
                    {
                        trans.Start("Helix - DXF Family Loader - Import Update DXF Document");

                        // The DXF is imported into the first View the collector returns in the
                        // family document.
                        var activeView = new FilteredElementCollector(dfsourced).OfClass(typeof(View)).First() as View;

                        importStatus = dfsourced.Import(dxfFilepath, new DWGImportOptions(), activeView, out ElementId dsi);

                        // Import reports failure by returning false instead of throwing, so that
                        // case is turned into an exception and the transaction is rolled back.
                        if (!importStatus)
                        {
                            throw new HelixException("Unable to import DXF into family document.");
                        }

                        trans.Commit();
                    }
                    catch (Exception e)
                    {
                        if (trans.HasStarted()) { trans.RollBack(); }
                        throw new HelixException("Unable to import DXF into family document.", e.Message);
                    }
                }

                // Load family into target document
                try
                {
                    targetFamily = dfsourced.LoadFamily(doc, new FamilyLoadOptions(true));
                }
                catch (Exception e)
                {
                    throw new HelixException("Failed to load Family into target document.", e.Message);
                }

                // Set Helix Entity and Activate Family Symbol
                using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    trans.Start("Helix - DXF Family Loader - Handle Family Activation");

                    List<(string, string)> fieldNameValuePairs = new List<(string, string)>() 
                    {
                        ( HelixExtensibleStorage.SketchupEntityFieldName, FamilyExtensibleStorageRepresentation),
                        ( HelixExtensibleStorage.RevitIdFieldName, targetFamily.UniqueId ),
                        ( HelixExtensibleStorage.SketchupProjectFieldName, ProjectId ) 
                    };

                    HelixExtensibleStorage.SetSchemaEntity(targetFamily, fieldNameValuePairs);

                    ElementId id = targetFamily.GetFamilySymbolIds().FirstOrDefault();
                    FamilySymbol sym = doc.GetElement(id) as FamilySymbol;
                    sym.Activate();
                    
                    trans.Commit();
                }

                return targetFamily;
            }
            finally
            {
                if(dfsourced != null) 
                {
                    var doSave = (!dfsourced.IsReadOnly && !dfsourced.IsReadOnlyFile);
                    dfsourced.Close(doSave);
                }
                if(dxfFilepath != string.Empty && File.Exists(dxfFilepath)) { File.Delete(dxfFilepath); }
                if(familyFilepath != string.Empty && File.Exists(familyFilepath)) { File.Delete(familyFilepath); }
            }
        }

        /// <summary>
        /// Writes the element's meshes and edges to a DXF file at dxfFilepath and returns the
        /// in-memory document. Meshes go into a block named Mesh and edge polylines into a block
        /// named Edges, and one insert of each block is added to the drawing.
        /// </summary>
        private netDxf.DxfDocument CreateDXFDocument(string dxfFilepath)
        {
            DxfDocument doc = new DxfDocument();

            //layers
            var name = HelixUtilities.NameDxfSafe(Name);
            Layer dxflayer = null;
            Layer dxfEdgeLayer = null;
            try
            {
                dxflayer = new Layer(name ?? "");
                dxfEdgeLayer = new Layer(name + " - Edges");
            }
            catch
            {
                // If a Layer cannot be made from the safe name, both layers are named after
                // PersistentId instead.
                dxflayer = new Layer($"{PersistentId}");
                dxfEdgeLayer = new Layer($"{PersistentId} - Edges");
            }

            //Define placeholder polyface meshes
            List<PolyfaceMesh> meshes = new List<PolyfaceMesh>();
            double lowestZ = 1000000;
            
            //Write polyface mesh to dxf
            foreach (var mesh in PolygonMesh)
            {
                //create polyface verts
                List<PolyfaceMeshVertex> verts = mesh.Vertices.Select(v => {
                    if (lowestZ > v.Position.Z) lowestZ = v.Position.Z;
                    return new PolyfaceMeshVertex(v.Position.X, v.Position.Y, v.Position.Z);
                }).ToList();

                //create polyfaces
                List<PolyfaceMeshFace> faces = new List<PolyfaceMeshFace>();

                foreach (var face in mesh.FaceIndices)
                {
                    List<short> faceindices = new List<short>();

                    foreach (var faceindice in face)
                    {
                        // DXF polyface faces use 1-based vertex numbers, and a negative number
                        // hides the edge that starts at that vertex. So zero-based index 2 becomes
                        // -3, and every face edge is hidden. The cast needs each index plus one to
                        // fit in a short.
                        faceindices.Add((short)-(faceindice + 1));
                    }

                    faces.Add(new PolyfaceMeshFace(faceindices));

                }

                //create polyface mesh geometry
                var polymesh = new PolyfaceMesh(verts, faces);

                //use the material layer if the mesh has a material, otherwise the element layer
                string layerName = null;
                
                // A mesh with a front-face material goes on a layer named after that material. The
                // layer is created once and then reused from DxfLayers.
                if(mesh.FrontFaceMaterial != null)
                {
                    layerName = HelixUtilities.NameDxfSafe(mesh.FrontFaceMaterial.Name);

                    if(!DxfLayers.ContainsKey(layerName))
                    {
                        DxfLayers.Add(layerName, new Layer(layerName ?? ""));
                    }
                }

                // Meshes without a material share the element layer.
                polymesh.Layer = (mesh.FrontFaceMaterial != null) ? DxfLayers[layerName] : dxflayer; 

                meshes.Add(polymesh);
            }

            // Every mesh in PolygonMesh goes into this one block, even when the meshes use several
            // materials.
            var block = new Block("Mesh", meshes);

            doc.Blocks.Add(block);

            Insert insert = new Insert(block);

            doc.AddEntity(insert);

            //polylines
            List<Polyline> polylines = new List<Polyline>();

            // Each edge is a list of points that becomes one polyline on the edges layer.
            foreach (var polyline in Edges)
            {
                var dxfface = new Polyline(polyline.Select(v => {
                    return new netDxf.Vector3(v.X, v.Y, v.Z);
                }));
                dxfface.Layer = dxfEdgeLayer;
                polylines.Add(dxfface);
            }

            var polyBlock = new Block("Edges", polylines);
            doc.Blocks.Add(polyBlock);
            var polyinsert = new Insert(polyBlock);
            doc.AddEntity(polyinsert);

            // A failed save throws, and CreateFamilyFromDXF wraps that as a DXF creation failure.
            if(!doc.Save(dxfFilepath)) throw new HelixException("Failed to save DXF document.");
            
            return doc;
        }

        /// <summary>
        /// Builds a DirectShape in the project from the mesh faces, without a family. Vertices are
        /// looked up by their Index and converted from inches to feet, and each face is added to
        /// one open face set.
        /// </summary>
        private Element BuildByDirectShape(UIDocument uidoc, Document doc)
        {
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            // false marks the face set as not required to enclose a solid.
            builder.OpenConnectedFaceSet(false);

            foreach (var mesh in PolygonMesh)
            {
                List<MeshVertex> pmVertices = mesh.Vertices;
                List<List<int>> fins = mesh.FaceIndices;

                foreach (var fin in fins)
                {
                    var faceVertices = new List<XYZ>();
                    foreach (var f in fin)
                    {
                        foreach(MeshVertex mv in pmVertices)
                        { 
                            // Face indices are matched against each vertex's Index, not its
                            // position in the list. A face index with no matching vertex adds no
                            // point.
                            if(mv.Index != f) { continue; }

                            double x = HelixUtilities.InchesToFeet(mv.Position.X);
                            double y = HelixUtilities.InchesToFeet(mv.Position.Y);
                            double z = HelixUtilities.InchesToFeet(mv.Position.Z);
                            var vert = new XYZ(x, y, z);
                            faceVertices.Add(vert);
                        }
                    }

                    // Every face gets the first Material element found in the document.
                    builder.AddFace(new TessellatedFace(faceVertices, (new FilteredElementCollector(doc).OfClass(typeof(Material)).First()).Id));
                }
            }

            builder.CloseConnectedFaceSet();

            builder.Target = TessellatedShapeBuilderTarget.AnyGeometry;
            // The builder accepts any geometry kind and falls back to a mesh if it cannot form a
            // valid shell or solid.
            builder.Fallback = TessellatedShapeBuilderFallback.Mesh;
            builder.Build();

            var result = builder.GetBuildResult();

            // The category comes from RevitBuiltInCategoryId, the same value the generated
            // families use.
            var dsMass = DirectShape.CreateElement(doc, new ElementId(RevitBuiltInCategoryId));
            dsMass.ApplicationId = "Application id";
            dsMass.ApplicationDataId = "Geometry object id";
            dsMass.SetShape(result.GetGeometricalObjects());
            

            // Regenerating and refreshing make the new shape show in the active view at once.
            doc.Regenerate();
            uidoc.RefreshActiveView();
            
            return dsMass;
        }

        /// <summary>
        /// Hash string for the element's content, computed once and then cached, so later changes
        /// to the mesh or transform do not change it. Mesh strings are joined with commas, and the
        /// values within each transform row and the rows themselves are joined with colons. The
        /// whole text is then hashed with GetHashCode, including the newlines and spaces of the
        /// verbatim template.
        /// </summary>
        public override string ExtensibleStorageRepresentation 
        { 
            get
            {
                if(_extensibleStorageRepresentation != null) { return _extensibleStorageRepresentation; }

                //Converting the Mesh to a string, comma seperated
                var meshStrings = PolygonMesh.Select(mesh => mesh.ToString()).ToList();
                var meshStringCommaSeparated = string.Join(",", meshStrings);
                var flattenedTransform = Transform.Select(t => string.Join(":", t));

                string flat = $@"
                    {PersistentId}-
                    {ExportOption}-
                    {RevitBuiltInCategoryId}-
                    {meshStringCommaSeparated}-
                    {string.Join(":",flattenedTransform)}";

                flat = flat.GetHashCode().ToString();

                _extensibleStorageRepresentation = flat;

                return _extensibleStorageRepresentation;
            } 
        }

        /// <summary>
        /// Cache for the family key. It is internal, so other code in the assembly can set it.
        /// </summary>
        internal string _familyExtensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Family key made of the element hash, a dash, and a hash of MappedToPersistentId, the
        /// three scale factors and the X and Y rotations. Rotation about Z is left out of this
        /// second part because BuildByDXF applies it to each instance.
        /// </summary>
        public string FamilyExtensibleStorageRepresentation
        {
            get
            {
                if(_familyExtensibleStorageRepresentation != null) { return _familyExtensibleStorageRepresentation; }

                HelixUtilities.TransformSplitIntoScaleAndRotation(Transform, out double[] scale, out double[] rotation);

                string scalestring = $"{scale[0]}:{scale[1]}:{scale[2]}";
                string rotationstring = $"{rotation[0]}:{rotation[1]}";
                //we do not map rotation dimension

                string flat = $@"
                    {MappedToPersistentId}-
                    {scalestring}-
                    {rotationstring}";

                flat = flat.GetHashCode().ToString();

                _familyExtensibleStorageRepresentation = ExtensibleStorageRepresentation + "-" + flat;

                return _familyExtensibleStorageRepresentation;
            }
        }

        /// <summary>
        /// Copies the shared component data into a new generic element with category
        /// GenericElements. RevitBuiltInCategoryId is not copied and keeps its default of 0.
        /// </summary>
        public static HelixGenericElement ByHelixComponentElement(HelixComponentElement componentElement)
        {
            return new HelixGenericElement()
            {
                PersistentId = componentElement.PersistentId,
                Edges = componentElement.Edges,
                Category = BimType.GenericElements,
                Transform = componentElement.Transform,
                ParentTransform = componentElement.ParentTransform,
                NestPath = componentElement.NestPath,
                PolygonMesh = componentElement.PolygonMesh,
                MappedToPersistentId = componentElement.MappedToPersistentId,
                ExportOption = componentElement.ExportOption,
                FilePath = componentElement.FilePath,
                Name = componentElement.Name,
                ProjectId = componentElement.ProjectId
            };
        }
    }
}
