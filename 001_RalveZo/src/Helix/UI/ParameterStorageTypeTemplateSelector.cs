/*
 * Picks a DataTemplate for a ParameterViewModel by its Revit storage type, using one template
 * property per supported type that XAML assigns. Any other item, or another storage type such as
 * None, gets null.
 */
using System.Windows;
using System.Windows.Controls;

using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.UI
{
    public class ParameterStorageTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IntegerParameterDataTemplate { get; set; }

        public DataTemplate DoubleParameterDataTemplate { get; set; }

        public DataTemplate StringParameterDataTemplate { get; set; }

        public DataTemplate ElementIdParameterDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The if statement governs only the switch, so an item that is not a
            // ParameterViewModel goes straight to returning null.
            if (item is ParameterViewModel parameterViewModel)
            switch (parameterViewModel.StorageType)
            {
                case Autodesk.Revit.DB.StorageType.Integer:
                    return IntegerParameterDataTemplate;

                case Autodesk.Revit.DB.StorageType.Double:
                    return DoubleParameterDataTemplate;

                case Autodesk.Revit.DB.StorageType.String:
                    return StringParameterDataTemplate;

                case Autodesk.Revit.DB.StorageType.ElementId:
                    return ElementIdParameterDataTemplate;
            }

            return null;
        }
    }
}
