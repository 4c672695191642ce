/*
 * Creates the DWG-to-Revit window and passes the Revit application to its view model. It also
 * makes Revit's main window the owner, so this window stays above Revit.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.UI.ViewModels;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using WpfAnimatedGif;

namespace RalveZo.Helix.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for MainDwgToRevitWindow.xaml
    /// </summary>
    public partial class DwgToRevitWindow : Window
    {
        public DwgToRevitWindow(UIApplication uiapp)
        {
            var vm = new DwgToRevitWindowViewModel();
            // Set on the view model type rather than on vm, so the value is shared by every
            // instance.
            DwgToRevitWindowViewModel.UIApplication = uiapp;
            this.DataContext = vm;

            WindowInteropHelper interopHelper = new WindowInteropHelper(this)
            {
                Owner = uiapp.MainWindowHandle
            };

            this.InitializeMaterialDesign();
            this.InitializeComponent();
        }

        private void InitializeMaterialDesign()
        {
            // These objects are discarded. Referencing their types loads their libraries before
            // InitializeComponent parses the XAML that uses them.
            Card                        materialDesignCard = new Card();
            Hue                         materialDesignHue = new Hue("Dummy", Colors.Black, Colors.White);
            DependencyProperty          animatedSourceProperty = ImageBehavior.AnimatedSourceProperty;
        }
    }
}
