namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// Values of MappableSketchupEntity.MappedBy.
    /// </summary>
    public static class HelixMappedBy
    {
        public const int Unmapped = 0;
    }
}
