namespace RalveZo.Helix.Revit.UI.Helpers.Enum
{
    /// <summary>
    /// A mapped DWG layer uses one family type, or several chosen by width.
    /// </summary>
    public enum FamilyTypeSelectionMode
    {
        SingleFamilyTypeSelection = 0,
        MultipleFamilyTypeSelection
    }
}
