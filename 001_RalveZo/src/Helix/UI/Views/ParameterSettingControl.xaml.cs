using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RalveZo.Helix.UI.Views
{
    public partial class ParameterSettingControl : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so the command can be bound from XAML.
        /// </summary>
        public static readonly DependencyProperty MappingChangedProperty =
            DependencyProperty.Register(nameof(MappingChanged), typeof(ICommand), typeof(ParameterSettingControl));

        public ICommand MappingChanged
        {
            get => (ICommand)GetValue(MappingChangedProperty);
            set => SetValue(MappingChangedProperty, value);
        }

        public ParameterSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any selection change runs the bound command with no parameter. If nothing is bound,
        /// nothing happens. A button raises Click before it runs its own command, so the bound
        /// command is queued to run after it.
        /// </summary>
        private void ParameterValueSelection_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() => MappingChanged?.Execute(null)));
        }
    }
}
