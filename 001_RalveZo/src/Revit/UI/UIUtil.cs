/*
 * Static helpers for Revit task dialogs, UI-thread dispatch and dockable pane registration. Each
 * dialog helper builds a TaskDialog and shows it modally. Where the user has a choice, the helper
 * turns the dialog's result back into a value for the caller.
 */
using System;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Threading;

namespace RalveZo.Revit.UI
{
    public static class UIUtil
    {
        public static void ShowRevitDialogMessage(string title, string message)
        {
            // With TitleAutoPrefix off, the title is shown exactly as given.
            TaskDialog dlg = new TaskDialog(title)
            {
                MainInstruction = message,
                TitleAutoPrefix = false
            };
            dlg.Show();
        }

        public static void ShowRevitDialogMessage(string title, string message, string details)
        {
            TaskDialog dlg = new TaskDialog(title)
            {
                MainInstruction = message,
                TitleAutoPrefix = false,
                ExpandedContent = details
            };
            dlg.Show();
        }

        public static TaskDialogResult ShowRevitDialogMessageYesNo(string title, string message, string details = null, TaskDialogResult defaultChoice = TaskDialogResult.Yes)
        {
            // The constructor title is replaced by the title argument below. Cancellation is
            // disabled, so the dialog closes only through Yes or No.
            var td = new TaskDialog("Yes / No Popup");
            td.Title = title;
            td.MainInstruction = message;
            td.AllowCancellation = false;
            // A null or empty details string leaves out the expandable section.
            if (details != null && details != "")
                td.ExpandedContent = details;

            td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            td.DefaultButton = defaultChoice;
            return td.Show();
        }

        public static string ShowRevitDialogMessageWithChoices(string title, string message, System.Collections.Generic.List<string> choices, string seeDetailsText = null)
        {
            var tdChoices = new TaskDialog("Popup with Choices");
            tdChoices.Title = title;
            tdChoices.MainInstruction = message;
            
            if (seeDetailsText != null)
                tdChoices.ExpandedContent = seeDetailsText;


            //this reflects the button IDs available in ND_TaskDialogResult
            //its easyier to pull the buttons off as an index incremental count
            for (int i = 0; i < choices.Count && i < 4; i++)
            {
                // Choice i gets command link id 1001 + i, so the first choice is link 1001. At
                // most four choices are shown, and any extra ones are ignored.
                tdChoices.AddCommandLink((TaskDialogCommandLinkId)(1001 + i), choices[i]);

            }


            TaskDialogResult tResult = tdChoices.Show();


            // The result is mapped back by the same offset: clicking the third link returns 1003,
            // which gives choices[2]. Any result that is not one of the links gives null.
            for (int i = 0; i < 4; i++)
            {
                if (tResult == (TaskDialogResult)(1001 + i))
                    return choices[i];

            }

            return null;
        }

        /// <summary>
        /// Always returns false, so callers can return its result right after the report. The
        /// details name the parameter's storage type and the input's runtime type, which is blank
        /// when the input is null.
        /// </summary>
        public static bool ShowRevitParameterError(Parameter newParam, Object oldParameter)
        {

            var paramName = newParam.Definition.Name;
            var type = oldParameter?.GetType();
            var debugMsg = $"Parameter {paramName} needs input of {newParam.StorageType}. Input value was {oldParameter} of type {type}.";
            UIUtil.ShowRevitDialogMessage("Parameter Not Set", "The input value to the parameter was not valid.", debugMsg);
            return false;
        }

        public static void ShowRevitDialogExceptionError(Exception e)
        {
            // The exception message and its stack trace go into the main content, with the title
            // shown unprefixed.
            TaskDialog errorDialog = new TaskDialog("Error!")
            {
                TitleAutoPrefix = false,
                MainContent = e.Message + Environment.NewLine + "Stack trace:" + Environment.NewLine + e.StackTrace
            };

            errorDialog.Show();
        }

        public static void DispatcherInvoke(Action action)
        {
            // Takes the Revit ribbon's dispatcher as the UI thread's dispatcher.
            var uiDispatcher = Autodesk.Windows.ComponentManager.Ribbon.Dispatcher;

            // On the UI thread the action runs inline. Otherwise Invoke blocks until the UI thread
            // has run it, and if there is no ribbon dispatcher, nothing runs.
            if (uiDispatcher?.CheckAccess() ?? false)
            {
                action?.Invoke();
                return;
            }

            uiDispatcher?.Invoke(action);
        }

        public static void RegisterDockablePane(DockablePaneId id,string title, IDockablePaneProvider viewWindow)
        {
            // Relies on the static UiControlledApplication held by EvolveExternalApplication.
            EvolveExternalApplication.UiControlledApplication.RegisterDockablePane(id, title, viewWindow);
        }
    }
}
