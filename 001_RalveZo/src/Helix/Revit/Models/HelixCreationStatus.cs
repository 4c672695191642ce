namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// Outcome of creating one element. A status that was never set reads as Failed.
    /// </summary>
    public enum HelixCreationStatus
    {
        Failed,
        Success,
        PartialSuccess
    }
}
