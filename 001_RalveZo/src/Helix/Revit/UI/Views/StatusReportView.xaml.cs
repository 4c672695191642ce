/*
 * Creates the status report window on the shared StatusReportViewModel instance and passes it the
 * Revit application. It parents the window to Revit's main window and records itself in a static
 * Instance, which the closing handler resets to null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.UI.ViewModels;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;

namespace RalveZo.Helix.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for StatusReportView.xaml
    /// </summary>
    public partial class StatusReportView
    {
        public static StatusReportView Instance { get; set; }

        public StatusReportView(UIApplication uiapp)
        {
            Instance = this;
            this.DataContext = StatusReportViewModel.Instance;
            StatusReportViewModel.Instance.UIApplication = uiapp;
            WindowInteropHelper helper = new WindowInteropHelper(this)
            {
                Owner = uiapp.MainWindowHandle
            };

            this.InitializeMaterialDesign();
            this.InitializeComponent();
        }

        private void InitializeMaterialDesign()
        {
            // Discarded objects whose type references load the Material Design libraries before
            // InitializeComponent.
            Card                        materialDesignCard = new Card();
            Hue                         materialDesignHue = new Hue("Dummy", Colors.Black, Colors.White);
        }

        private void statusReportWindow_Closing(object sender, CancelEventArgs e)
        {
            // Clearing this lets callers check Instance for null to learn whether a window is
            // open.
            Instance = null;
        }

    }
}
