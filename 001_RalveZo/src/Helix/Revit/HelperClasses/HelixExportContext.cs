/*
 * The exporter calls this context in pairs: OnElementBegin resets the per-element state,
 * OnMaterial and OnPolymesh add to the current geometry, and OnElementEnd adds that geometry and
 * its Mesh child to the container only if it has points and no step failed. Instance and link
 * begin and end calls push and pop a running transform, so the stack follows the nesting.
 * Materials are shared across the whole export by key, while each geometry lists the ones it uses.
 * Finish turns the container into ModelString, which stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace RalveZo.Helix.Revit.HelperClasses
{
    /// <summary>
    /// Fills a HelixExportContainer as the exporter walks a view: one Mesh object under the scene
    /// object per element, whose geometry holds the element's triangles (vertices in inches, as the
    /// hub's models are, three numbers a point; faces three point indices a triangle; normals one
    /// per triangle) and whose materials are those the element is drawn with. Instances and links
    /// hand their meshes in their own coordinates, so each point and normal is placed by the
    /// transforms of the instances and links it lies in. An element that
    /// fails adds a line to ExportModelToHubCommand.ExportErrors and is left out.
    /// </summary>
    public class HelixExportContext : IExportContext
    {
        /// <summary>
        /// Revit lengths are in feet, so points are multiplied by 12 on the way out: a point at X =
        /// 2.5 is written as 30.
        /// </summary>
        private const double InchesPerFoot = 12;

        private readonly Document doc;
        private readonly HelixExportContainer container;
        /// <summary>
        /// Kept for the whole export, so a material drawn by many elements is made once and added
        /// to container.materials once.
        /// </summary>
        private readonly Dictionary<string, HelixExportContainer.HelixExportMaterial> materialsByUuid =
            new Dictionary<string, HelixExportContainer.HelixExportMaterial>();

        /// <summary>
        /// Seeded with the identity so Peek always has a value outside any instance. Each entry is
        /// the product of all enclosing transforms, not only the innermost, and begin and end calls
        /// must pair up or later points are placed by a stale transform.
        /// </summary>
        private readonly Stack<Transform> transforms = new Stack<Transform>(new[] { Transform.Identity });

        private Element currentElement;
        private HelixExportContainer.HelixExportGeometry currentGeometry;
        private HelixExportContainer.HelixExportMaterial currentMaterial;
        /// <summary>
        /// Once set, Guard skips every further step of this element and OnElementEnd leaves it out.
        /// </summary>
        private bool currentElementFailed;

        public HelixExportContext(Document doc)
        {
            this.doc = doc;
            // The scene object is the root: each kept element becomes one of its children, while
            // its geometry and materials go into the top-level lists and are referred to by uuid.
            container = new HelixExportContainer
            {
                metadata = new HelixExportContainer.Metadata { type = "Object", version = 4.3, generator = "RalveZo Helix Revit Exporter" },
                geometries = new List<HelixExportContainer.HelixExportGeometry>(),
                materials = new List<HelixExportContainer.HelixExportMaterial>(),
                obj = new HelixExportContainer.HelixExportObject
                {
                    uuid = Guid.NewGuid().ToString(),
                    type = "Scene",
                    name = doc.Title,
                    matrix = IdentityMatrix(),
                    children = new List<HelixExportContainer.HelixExportObject>()
                }
            };
        }

        /// <summary>
        /// The container as JSON, set when the export finishes.
        /// </summary>
        public string ModelString { get; private set; }

        /// <summary>
        /// Start lets the export run, and IsCanceled returning false means it is never stopped
        /// early.
        /// </summary>
        public bool Start() => true;

        public bool IsCanceled() => false;

        public RenderNodeAction OnViewBegin(ViewNode node) => RenderNodeAction.Proceed;

        public void OnViewEnd(ElementId elementId) { }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            currentElement = doc.GetElement(elementId);
            currentElementFailed = false;
            currentMaterial = null;
            // A new geometry with its own Guid; it reaches the container only if OnElementEnd
            // keeps it.
            currentGeometry = new HelixExportContainer.HelixExportGeometry
            {
                uuid = Guid.NewGuid().ToString(),
                type = "BufferGeometry",
                materials = new List<HelixExportContainer.HelixExportMaterial>(),
                data = new HelixExportContainer.HelixExportGeometryData
                {
                    vertices = new List<double>(),
                    normals = new List<double>(),
                    uvs = new List<double>(),
                    faces = new List<int>(),
                    scale = 1,
                    visible = true,
                    castShadow = true,
                    receiveShadow = true,
                    doubleSided = false
                }
            };
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// The instance's transform is combined with the enclosing one so its points land in model
        /// coordinates.
        /// </summary>
        public RenderNodeAction OnInstanceBegin(InstanceNode node) => PushTransform(node.GetTransform());

        /// <summary>
        /// Pop undoes the push of the matching begin call.
        /// </summary>
        public void OnInstanceEnd(InstanceNode node) => transforms.Pop();

        public RenderNodeAction OnLinkBegin(LinkNode node) => PushTransform(node.GetTransform());

        public void OnLinkEnd(LinkNode node) => transforms.Pop();

        public RenderNodeAction OnFaceBegin(FaceNode node) => RenderNodeAction.Proceed;

        public void OnFaceEnd(FaceNode node) { }

        public void OnRPC(RPCNode node) { }

        public void OnLight(LightNode node) { }

        private RenderNodeAction PushTransform(Transform transform)
        {
            // The inner transform is applied first, then the outer. Example: a link moved by
            // (10,0,0) holding an instance moved by (0,5,0) leaves a top entry that moves points
            // by (10,5,0).
            transforms.Push(transforms.Peek().Multiply(transform));
            return RenderNodeAction.Proceed;
        }

        public void OnMaterial(MaterialNode node)
        {
            Guard(() =>
            {
                var revitMaterial = doc.GetElement(node.MaterialId) as Material;
                // The key is the material's UniqueId when there is a Material element; otherwise
                // it is built from colour and transparency, so two such nodes with the same colour
                // and transparency share one material.
                string uuid = revitMaterial?.UniqueId ?? $"color-{node.Color.Red}-{node.Color.Green}-{node.Color.Blue}-{node.Transparency}";
                if (!materialsByUuid.TryGetValue(uuid, out currentMaterial))
                {
                    currentMaterial = MakeMaterial(uuid, revitMaterial, node);
                    materialsByUuid.Add(uuid, currentMaterial);
                    container.materials.Add(currentMaterial);
                }
                // A geometry lists each material once, in the order first drawn; OnElementEnd uses
                // the first one as the mesh's material.
                if (!currentGeometry.materials.Contains(currentMaterial))
                {
                    currentGeometry.materials.Add(currentMaterial);
                }
            });
        }

        public void OnPolymesh(PolymeshTopology node)
        {
            Guard(() =>
            {
                var data = currentGeometry.data;
                // Vertices hold three numbers a point, so this is the count of points already in
                // the element's geometry. Facet indices are local to each polymesh and are shifted
                // by it: after a first polymesh of 4 points, a facet (0,1,2) of the second is
                // written as (4,5,6).
                int offset = data.vertices.Count / 3;
                var transform = transforms.Peek();
                foreach (XYZ point in node.GetPoints().Select(transform.OfPoint))
                {
                    data.vertices.Add(point.X * InchesPerFoot);
                    data.vertices.Add(point.Y * InchesPerFoot);
                    data.vertices.Add(point.Z * InchesPerFoot);
                }
                foreach (PolymeshFacet facet in node.GetFacets())
                {
                    data.faces.Add(offset + facet.V1);
                    data.faces.Add(offset + facet.V2);
                    data.faces.Add(offset + facet.V3);
                }
                // OfVector applies the rotation but not the translation, and normals are not
                // scaled since they are directions.
                foreach (XYZ normal in node.GetNormals().Select(transform.OfVector))
                {
                    data.normals.Add(normal.X);
                    data.normals.Add(normal.Y);
                    data.normals.Add(normal.Z);
                }
            });
        }

        public void OnElementEnd(ElementId elementId)
        {
            // Both the geometry and its Mesh object are dropped, so the container never refers to
            // a geometry it lacks.
            if (currentElementFailed || currentGeometry.data.vertices.Count == 0)
            {
                return;
            }

            // When the element has no type this is null and typeName is written as empty.
            var type = doc.GetElement(currentElement.GetTypeId());
            container.geometries.Add(currentGeometry);
            // The matrix is the identity because the points were already placed in model
            // coordinates in OnPolymesh.
            container.obj.children.Add(new HelixExportContainer.HelixExportObject
            {
                uuid = currentElement.UniqueId,
                type = "Mesh",
                name = currentElement.Name,
                categoryName = currentElement.Category?.Name ?? "",
                matrix = IdentityMatrix(),
                geometry = currentGeometry.uuid,
                material = currentGeometry.materials.FirstOrDefault()?.uuid,
                userData = new Dictionary<string, string>
                {
                    { "revitId", $"{currentElement.Id}" },
                    { "uniqueId", currentElement.UniqueId },
                    { "typeName", type?.Name ?? "" },
                    { "levelId", $"{currentElement.LevelId}" }
                }
            });
        }

        public void Finish()
        {
            // Until this runs ModelString is null.
            ModelString = JsonConvert.SerializeObject(container);
        }

        /// <summary>
        /// Runs one step of the current element; a failure is recorded once and the element is
        /// left out.
        /// </summary>
        private void Guard(Action step)
        {
            // Only the first error of an element is recorded, since later steps return here.
            if (currentElementFailed)
            {
                return;
            }
            try
            {
                step();
            }
            catch (Exception e)
            {
                currentElementFailed = true;
                // The null-conditional access still writes a line when currentElement is null.
                ExportModelToHubCommand.ExportErrors.Add($"{currentElement?.Name} ({currentElement?.Id}): {e.Message}");
            }
        }

        private HelixExportContainer.HelixExportMaterial MakeMaterial(string uuid, Material revitMaterial, MaterialNode node)
        {
            string texturePath = "";
            List<double> textureSize = new List<double> { 1, 1 };
            double textureRotation = 0;
            // Without an appearance asset the texture keeps its defaults: no path, size 1 by 1,
            // rotation 0.
            if (revitMaterial != null && revitMaterial.AppearanceAssetId != ElementId.InvalidElementId)
            {
                HelixUtilities.GetTextureDataFromMaterial(doc, revitMaterial, out texturePath, out textureSize, out textureRotation);
            }

            // Colour channels of 0 to 255 become 0 to 1: a red of 128 gives about 0.502.
            var color = new List<double> { node.Color.Red / 255d, node.Color.Green / 255d, node.Color.Blue / 255d };
            // Transparency becomes opacity: a transparency of 0.25 gives an opacity of 0.75 with
            // transparent set. The name falls back to the element's category name, then to
            // "Default".
            return new HelixExportContainer.HelixExportMaterial
            {
                uuid = uuid,
                name = revitMaterial?.Name ?? currentElement.Category?.Name ?? "Default",
                type = "MeshLambertMaterial",
                color = color,
                texturePath = texturePath,
                textureSize = textureSize,
                textureRotation = textureRotation,
                ambient = color,
                emissive = 0,
                specular = new List<double> { 0, 0, 0 },
                shininess = node.Smoothness,
                opacity = 1 - node.Transparency,
                transparent = node.Transparency > 0,
                wireframe = false
            };
        }

        /// <summary>
        /// Returns a new array each call, so no two objects share one.
        /// </summary>
        private static double[] IdentityMatrix() => new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
    }
}
