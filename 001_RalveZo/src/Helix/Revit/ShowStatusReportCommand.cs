using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.UI.Views;
using RalveZo.Revit;
using Revit.Async;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class ShowStatusReportCommand : EvolveRevitCommand
    {
        StatusReportView StatusReportView { get; set; }

        public override Result Execute(UIApplication uiapp)
        {
            // this will be true only once for the entire instance
            if (StatusReportView.Instance == null)
            {
                StatusReportView = new StatusReportView(uiapp);
                StatusReportView.Show();

                // IMPORTANT Needs to be invoked!
                RevitTask.Initialize( uiapp );
            }
            return Result.Succeeded;
        }
    }
}
