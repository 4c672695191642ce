/*
 * Hosts the layer-mapping view of the DWG-to-Revit window. It keeps the add-layer button width in
 * step with the layer column and forwards mapping selection changes to a bindable command. It also
 * exposes its snack bar through a static property, so other code can post status messages through
 * OpenSnackBar.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using RalveZo.Helix.Revit.UI.ViewModels;

namespace RalveZo.Helix.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for DwgToRevitControl.xaml
    /// </summary>
    public partial class DwgToRevitControl : UserControl
    {

        /// <summary>
        /// Each update sets this to the layer column's actual width minus 11.
        /// </summary>
        public double AddLayerButtonWidth
        {
            get => (double)GetValue(AddLayerButtonWidthProperty);
            set => SetValue(AddLayerButtonWidthProperty, value);
        }

        public static readonly DependencyProperty AddLayerButtonWidthProperty =
            DependencyProperty.Register("AddLayerButtonWidth", typeof(double), typeof(DwgToRevitControl),
                new PropertyMetadata(default(double)));

        public ICommand MappingChanged
        {
            get => (ICommand)GetValue(MappingChangedProperty);
            set => SetValue(MappingChangedProperty, value);
        }

        public static readonly DependencyProperty MappingChangedProperty =
            DependencyProperty.Register("MappingChanged", typeof(ICommand), typeof(DwgToRevitControl),
                new PropertyMetadata(null));


        public DwgToRevitControl()
        {
            this.InitializeComponent();
            // Fixed starting width, used until layout gives the column a real width.
            this.SetButtonWidth(130);
            // The last control constructed takes over the static snack bar, and earlier instances
            // stop receiving messages.
            StatusSnackBar = this.snackBar;
        }

        private void MappingSelection_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            this.SetButtonWidth(this.layerColumn.ActualWidth - 11);
            // Runs with a null parameter, and does nothing when no command is bound.
            this.MappingChanged?.Execute(null);
        }

        public override void OnApplyTemplate()
        {
            this.SetButtonWidth(this.layerColumn.ActualWidth - 11);
            base.OnApplyTemplate();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            this.AddLayerButtonWidth = this.layerColumn.ActualWidth - 11;
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void SetButtonWidth(double size)
        {
            this.AddLayerButtonWidth = size;
        }

        public static StatusSnackBar StatusSnackBar { get; set; }

        public static void OpenSnackBar(string message, ReportType reportType)
        {
            try
            {
                // With no control created yet the message is dropped. Any exception raised while
                // posting is swallowed, so posting a status message never fails the caller.
                if (StatusSnackBar == null)
                {
                    return;
                }

                StatusSnackBar.EnqueueSnackBarMessage(message, reportType);
            }
            catch
            {
                //Ignore
            }
        }
    }
}
