/*
 * Code-behind for a settings popup that exposes a bindable command, MappingChanged. The command
 * runs at once with no parameter whenever the mapping selection raises its change event. If no
 * command is bound, the event does nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RalveZo.Helix.UI.Views
{
    /// <summary>
    /// Interaction logic for DwgToRevitAdvancedSettingsPopup.xaml
    /// </summary>
    public partial class DwgToRevitAdvancedSettingsPopup : UserControl
    {
        public static readonly DependencyProperty MappingChangedProperty =
            DependencyProperty.Register(nameof(MappingChanged), typeof(ICommand), typeof(DwgToRevitAdvancedSettingsPopup));

        public ICommand MappingChanged
        {
            get => (ICommand)GetValue(MappingChangedProperty);
            set => SetValue(MappingChangedProperty, value);
        }

        public DwgToRevitAdvancedSettingsPopup()
        {
            InitializeComponent();
        }

        private void MappingSelection_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            MappingChanged?.Execute(null);
        }
    }
}
