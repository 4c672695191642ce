/*
 * Opens the DWG-to-Revit window, reusing it while it is visible, and starts a background loop that
 * checks the Revit selection every 250 ms for as long as the window stays visible. Each check is
 * queued onto Revit's thread through RevitTask. When the selection gains an element, the first
 * selected element decides the window's state: an import instance fills the view model's mappable
 * layer list and marks a link as selected, while any other element clears that state. An empty
 * selection clears both the cache and the link state.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Helix.Revit.UI.Views;
using System.Threading;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Helix.Revit.UI.ViewModels;
using Revit.Async;
using RalveZo.Revit;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class OpenDWGToRevitCommand : EvolveRevitCommand
    {

        // Public Variables
        public static DwgToRevitWindow? DwgToRevitWindow { get; set; }

        public override Result Execute(UIApplication uiapp)
        {
            // A new window is made only when none exists or the old one is hidden; a visible
            // window is kept.
            if(DwgToRevitWindow == null || !DwgToRevitWindow.IsVisible)
            {
                DwgToRevitWindow = new DwgToRevitWindow(uiapp);
                DwgToRevitWindow.Show();
            }

            // init RevitTask ASAP.
            RevitTask.Initialize(uiapp);

            ThreadPool.QueueUserWorkItem(_ =>
            {
                ICollection<ElementId> selectionCache = new List<ElementId>();
                while(DwgToRevitWindow.IsVisible)
                {
                    // RunAsync is not awaited, so the loop sleeps and queues the next check
                    // without waiting for this one.
                    RevitTask.RunAsync(() =>
                    {
                        var uidoc = uiapp.ActiveUIDocument;
                        if (uidoc == null || !uidoc.IsValidObject)
                            return;
                        ICollection<ElementId> newSelection = uidoc.Selection.GetElementIds();
                        if (newSelection.Any())
                        {
                            // Only a selection containing an id not in the cache counts as a
                            // change, so shrinking {A,B} to {A} changes nothing.
                            if(newSelection.Except(selectionCache).Any())
                            {
                                selectionCache = newSelection;
                                // Only the first id of the selection is examined.
                                Element? active = uidoc.Document.GetElement(newSelection.First());
                                if (active is ImportInstance importInstance)
                                {
                                    ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).SetDWGMappableListItems(uidoc.Document, importInstance);
                                    ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).SelectedLinkName = importInstance?.Category.Name;
                                    ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).LinkIsSelected = true;
                                }
                                else
                                {
                                    ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).SelectedLinkName = "";
                                    ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).LinkIsSelected = false;
                                }
                            }
                        }
                        else
                        {
                            // Clearing the cache lets the same element count as new when it is
                            // selected again.
                            selectionCache.Clear();
                            ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).SelectedLinkName = "";
                            ((DwgToRevitWindowViewModel)DwgToRevitWindow.DataContext).LinkIsSelected = false;
                        }
                    });
                    Thread.Sleep(250);
                }
            });

            return Result.Succeeded;
        }
    }
}
