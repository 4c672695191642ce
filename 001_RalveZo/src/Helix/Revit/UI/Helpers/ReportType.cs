namespace RalveZo.Helix.Revit.UI.Helpers.Enum
{
    public enum ReportType
    {
        Success,
        Notification,
        Fail
    }
}
