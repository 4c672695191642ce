using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace RalveZo.Revit
{
    /// <summary>
    /// Builds ribbon buttons for commands. The tab and panel are made the first time they are named
    /// and found again afterwards, so several groups of buttons can share them.
    /// </summary>
    public static class RibbonHelper
    {
        public abstract class RibbonButton
        {
            private string iconName;

            public string Text { get; set; }
            public string Tooltip { get; set; }
            public string HelpUrl { get; set; }

            /// <summary>
            /// The embedded image resource, matched by the end of its name. Setting it on a button
            /// already on the ribbon changes the button's image.
            /// </summary>
            public string IconName
            {
                get => iconName;
                set
                {
                    iconName = value;
                    if (PushButton != null)
                    {
                        UpdateImage();
                    }
                }
            }

            public abstract Type CommandType { get; }

            /// <summary>
            /// The ribbon button made from this one, once AddButtons has run.
            /// </summary>
            public PushButton PushButton { get; internal set; }

            internal void UpdateImage()
            {
                // Where the image can't be made (no such resource, or no WPF to decode it), the
                // button keeps the image it has.
                try
                {
                    SetLargeImage();
                }
                catch (Exception)
                {
                }
            }

            private void SetLargeImage()
            {
                var assembly = CommandType.Assembly;
                var resourceName = assembly.GetManifestResourceNames().First(n => n.EndsWith(IconName));
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    PushButton.LargeImage = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
        }

        public class RibbonButton<T> : RibbonButton where T : IExternalCommand
        {
            public override Type CommandType => typeof(T);
        }

        public static void AddButtons(UIControlledApplication app, List<RibbonButton> buttons, string tabName, string panelName)
        {
            var panel = GetOrCreatePanel(app, tabName, panelName);
            foreach (var button in buttons)
            {
                var data = new PushButtonData(button.CommandType.Name, button.Text, button.CommandType.Assembly.Location, button.CommandType.FullName)
                {
                    ToolTip = button.Tooltip
                };
                var pushButton = (PushButton)panel.AddItem(data);
                pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, button.HelpUrl));
                button.PushButton = pushButton;
                button.UpdateImage();
            }
        }

        public static void AddPanelSeparator(UIControlledApplication app, string tabName, string panelName)
        {
            GetOrCreatePanel(app, tabName, panelName).AddSeparator();
        }

        private static RibbonPanel GetOrCreatePanel(UIControlledApplication app, string tabName, string panelName)
        {
            try
            {
                app.CreateRibbonTab(tabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // The tab was made by an earlier call.
            }

            return app.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName)
                ?? app.CreateRibbonPanel(tabName, panelName);
        }
    }
}
