/*
 * Revit command that hands the documentation web address to the shell to open, records an
 * analytics event for the action, and then always reports the command as succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using RalveZo.Revit;


namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class GoToDocsCommand : EvolveRevitCommand
    {

        public override Result Execute(UIApplication uiapp)
        {
            System.Diagnostics.Process.Start(@"https://docs.example/helix/#/");
            Analytics.TriggerEvent(
                HelixApp.Instance,
                "Helix Action - Open Docs",
                "Opening Docs",
                false,
                null,
                0
                );
            return Result.Succeeded;
        }

    }
}
