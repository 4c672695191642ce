using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using RalveZo.Helix.Revit.UI.ViewModels;

namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// A type or instance parameter that a mapped layer can set, with the value the user chose.
    /// The value starts as the parameter's current one.
    /// </summary>
    public class ParameterViewModel : BaseViewModel
    {
        private object value;

        public string Name { get; private set; }
        public ElementId Id { get; private set; }
        public StorageType StorageType { get; private set; }
        public ForgeTypeId UnitTypeId { get; private set; }
        public bool IsTypeParameter { get; private set; }

        /// <summary>
        /// The values offered for an integer parameter that stands for an enum; empty otherwise.
        /// </summary>
        public ObservableCollection<object> EnumOptions { get; } = new ObservableCollection<object>();

        public object Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                OnPropertyChanged();
            }
        }

        public static ParameterViewModel CreateParameterViewModelFromParameter(Document doc, Parameter parameter, bool isTypeParameter)
        {
            object currentValue;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    currentValue = parameter.AsDouble();
                    break;
                case StorageType.Integer:
                    currentValue = parameter.AsInteger();
                    break;
                case StorageType.ElementId:
                    currentValue = parameter.AsElementId().IntegerValue;
                    break;
                default:
                    currentValue = parameter.AsString();
                    break;
            }

            return new ParameterViewModel
            {
                Name = parameter.Definition.Name,
                Id = parameter.Id,
                StorageType = parameter.StorageType,
                UnitTypeId = parameter.Definition.GetDataType(),
                IsTypeParameter = isTypeParameter,
                value = currentValue
            };
        }

        public void PopulateEnumOptions(IEnumerable<object> options)
        {
            EnumOptions.Clear();
            foreach (var option in options)
            {
                EnumOptions.Add(option);
            }
        }
    }
}
