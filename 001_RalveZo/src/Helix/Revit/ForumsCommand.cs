/*
 * Opens a fixed forum web address through Process.Start, logs an analytics event and returns
 * Succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.Diagnostics;
using RalveZo.Revit;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class ForumsCommand : EvolveRevitCommand
    {
        public override Result Execute(UIApplication uiapp)
        {
            Process.Start("https://forum.vendor.example/c/helix/5");
            Analytics.TriggerEvent(HelixApp.Instance, "Helix Action - Open Forums", "Open Forums", true);
            return Result.Succeeded;
        }
    }
}
