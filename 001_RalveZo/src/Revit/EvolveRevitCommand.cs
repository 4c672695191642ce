/*
 * Base for Revit external commands that need only the UIApplication. The interface's Execute
 * forwards to the abstract overload and ignores the message and element arguments.
 */
using Autodesk.Revit.UI;

using Autodesk.Revit.DB;

namespace RalveZo.Revit
{
    public abstract class EvolveRevitCommand : IExternalCommand
    {
        public abstract Result Execute(UIApplication uiapp);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Execute(commandData.Application);
        }
    }
}
