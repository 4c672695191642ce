namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// How a generic element comes into Revit: ByFittedMesh as a direct shape; ByCircumscribedMesh
    /// through a family built from the DXF the element writes, ByPreciseMesh through a family built
    /// from the OBJ SketchUp exported; Ignore not at all.
    /// </summary>
    public enum ExportOption
    {
        None,
        Ignore,
        ByFittedMesh,
        ByCircumscribedMesh,
        ByPreciseMesh,
        Dxf = ByCircumscribedMesh,
        Obj = ByPreciseMesh
    }
}
