namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// Values of MappableSketchupEntity.EntityType.
    /// </summary>
    public static class MappableSketchupEntityType
    {
        public const int Material = 1;
    }
}
