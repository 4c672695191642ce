namespace RalveZo.Helix.Revit.UI.Helpers.Enum
{
    /// <summary>
    /// How a family mapper compares a width with its input.
    /// </summary>
    public enum MapperEvaluator
    {
        LessThan,
        GreaterThan
    }
}
