/*
 * Backs the settings for one DWG layer mapped to a Revit category: which family type to place and
 * which parameter values to set on it. Changing the category runs UpdateOptionsOnCategoryChanged,
 * which rebuilds FamilyTypes from the active document and picks a selected type. It then refills
 * AvailableParameters with that type's type and instance parameters and finally moves any saved
 * settings into SelectedParameterMappings. Each step reads what the step before produced. The add
 * and remove commands move parameters between the available and selected lists. IsBlockLayer,
 * FindCenterLine and DisableAdvancedSettings follow from the category and raise change
 * notifications for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.UI;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using RalveZo.Helix.Revit.UI.ViewModels;
using RalveZo.Revit;

namespace RalveZo.Helix.Revit.Models
{
    public class MappableDWGLayerViewModel : BaseViewModel
    {
        /// <summary>
        /// Read once from the static UIApplication when the view model is built, so it stays bound
        /// to whichever document was active at that moment.
        /// </summary>
        private UIDocument uidoc = DwgToRevitWindowViewModel.UIApplication.ActiveUIDocument;

        private Document doc => uidoc.Document;

        public ObservableCollection<ElementViewModel> FamilyTypes { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ParameterViewModel> AvailableParameters { get; } = new ObservableCollection<ParameterViewModel>();

        public ObservableCollection<ParameterViewModel> SelectedParameterMappings { get; } =
            new ObservableCollection<ParameterViewModel>();

        /// <summary>
        /// Kept in feet: 1 inch becomes 1/12, about 0.083. The maximum below is a raw 2 with no
        /// conversion.
        /// </summary>
        private double minimumJunctureWidth = HelixUtilities.InchesToFeet(1);

        private double maximumJunctureWidth = 2;

        private FamilyTypeSelectionMode _displayedSelectionFamilyTypeMode = FamilyTypeSelectionMode.SingleFamilyTypeSelection;

        public MappableDWGLayerViewModel(DWGLayerViewModel layer, CategoryViewModel selectedCategory)
        {
            DWGLayer = layer;
            SelectedCategory = selectedCategory;
            UpdateOptionsFromCategoryCommand = 
                new RelayCommand(_ => UpdateOptionsOnCategoryChanged());
            AddParameterToParameterSettingsCommand = 
                new RelayCommand(AddParameterToParameterSettings);
            RemoveParameterFromParameterSettingsCommand =
                new RelayCommand(RemoveParameterFromParameterSettings);
            UpdateDisplayedFamilyTypeSelectionCommand = 
                new RelayCommand(UpdateFamilyTypeSelectionPage);
        }

        /// <summary>
        /// Moves a parameter from the available list to the end of the selected list. Anything that
        /// is not a ParameterViewModel is ignored.
        /// </summary>
        private void AddParameterToParameterSettings(object obj)
        {
            if (!(obj is ParameterViewModel parameterViewModel))
            {
                return;
            }
            SelectedParameterMappings.Add(parameterViewModel);
            AvailableParameters.Remove(parameterViewModel);
        }

        /// <summary>
        /// The reverse move puts the parameter back at its name position through
        /// GetParameterInsertIndex, not at the end, so the available list keeps its name order.
        /// </summary>
        private void RemoveParameterFromParameterSettings(object obj)
        {
            if (!(obj is ParameterViewModel parameterViewModel))
            {
                return;
            }
            SelectedParameterMappings.Remove(parameterViewModel);

            var insertIndex = GetParameterInsertIndex(AvailableParameters, parameterViewModel);
            AvailableParameters.Insert(insertIndex, parameterViewModel);
        }

        /// <summary>
        /// Projects the list to names and lets GetStringInsertIndex find the slot. This assumes the
        /// list is already in the order that helper expects.
        /// </summary>
        public int GetParameterInsertIndex(IList<ParameterViewModel> sortedParameterList,
            ParameterViewModel parameterToInsert)
        {
            var sortedList = sortedParameterList.Select(p => p.Name).ToArray();
            var item = parameterToInsert.Name;
            return HelixUtilities.GetStringInsertIndex(sortedList, item);
        }

        /// <summary>
        /// The order matters: parameters are read from SelectedFamilyType, and saved settings are
        /// matched against AvailableParameters. An empty elementId or "-1" selects the first listed
        /// type.
        /// </summary>
        public async Task UpdateOptionsOnCategoryChanged(string elementId = "", IList<ParameterSetting> previouslySavedParameters = null)
        {
            UpdateAvailableFamilyTypesFromCategory();
            UpdateSelectedFamilyTypeUniqueId(elementId);
            await UpdateAvailableParametersForFamily();
            if (previouslySavedParameters != null)
            {
                UpdateSelectedParametersFromSavedSettings(previouslySavedParameters);
            }
        }

        private void UpdateFamilyTypeSelectionPage(object o)
        {
            if (!(o is FamilyTypeSelectionMode mode))
            {
                return;
            }
            DisplayedSelectionFamilyTypeMode = mode;
        }

        /// <summary>
        /// Clears and rebuilds the type list for the category name. An unknown name leaves it
        /// empty. Any exception is swallowed after an analytics event, so the list may be left
        /// partly filled.
        /// </summary>
        private void UpdateAvailableFamilyTypesFromCategory()
        {
            FamilyTypes.Clear();
            // The cast to object makes this a plain reference null check, whatever operator
            // overloads exist.
            if (SelectedCategory == null || (object) doc == null || !doc.IsValidObject)
            {
                return;
            }

            try
            {
                switch (SelectedCategory.CategoryName)
                {
                    case "Walls":
                        var wallTypes = new FilteredElementCollector(doc)
                            .OfClass(typeof(WallType))
                            .Cast<WallType>()
                            .OrderBy(w => w.Name).ToList();

                        // Types are sorted by name once and then listed by kind: basic first, then
                        // curtain, then stacked, each in name order and prefixed with its kind.
                        foreach (var wt in wallTypes.Where(t => t.Kind.Equals(WallKind.Basic)))
                        {
                            FamilyTypes.Add(new ElementViewModel($"Basic Wall: {wt.Name}", wt.Id, wt.UniqueId));
                        }

                        foreach (var wt in wallTypes.Where(t => t.Kind.Equals(WallKind.Curtain)))
                        {
                            FamilyTypes.Add(new ElementViewModel($"Curtain Wall: {wt.Name}", wt.Id, wt.UniqueId));
                        }

                        foreach (var wt in wallTypes.Where(t => t.Kind.Equals(WallKind.Stacked)))
                        {
                            FamilyTypes.Add(new ElementViewModel($"Stacked Wall: {wt.Name}", wt.Id, wt.UniqueId));
                        }

                        // Only the Walls and Pipes branches change FindCenterLine; any other
                        // category keeps whatever value it had before.
                        FindCenterLine = true;
                        break;
                    case "Doors":
                        var doorTypes = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors)
                            .OfClass(typeof(FamilySymbol))
                            .OrderBy(w => w.Name);
                        foreach (var fs in doorTypes)
                        {
                            FamilyTypes.Add(new ElementViewModel(fs.Name, fs.Id, fs.UniqueId));
                        }

                        break;
                    case "Windows":
                        var windowTypes = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Windows)
                            .OfClass(typeof(FamilySymbol))
                            .OrderBy(w => w.Name);
                        foreach (var fs in windowTypes)
                        {
                            FamilyTypes.Add(new ElementViewModel(fs.Name, fs.Id, fs.UniqueId));
                        }

                        break;
                    case "Columns":
                        var arcColumnTypes = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Columns)
                            .OfClass(typeof(FamilySymbol))
                            .OrderBy(w => w.Name);
                        foreach (var fs in arcColumnTypes)
                        {
                            FamilyTypes.Add(new ElementViewModel(fs.Name, fs.Id, fs.UniqueId));
                        }

                        break;
                    case "Structural Columns":
                        var strColumnTypes =
                            new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralColumns)
                                .OfClass(typeof(FamilySymbol))
                                .OrderBy(w => w.Name);
                        foreach (var fs in strColumnTypes)
                        {
                            FamilyTypes.Add(new ElementViewModel(fs.Name, fs.Id, fs.UniqueId));
                        }

                        break;
                    case "Railings":
                        var railingTypes = new FilteredElementCollector(doc).OfClass(typeof(RailingType))
                            .OrderBy(w => w.Name);
                        foreach (var fs in railingTypes)
                        {
                            FamilyTypes.Add(new ElementViewModel(fs.Name, fs.Id, fs.UniqueId));
                        }

                        break;
                    case "Pipes":
                        // Pipe types are not sorted here; each one appears in the collector's
                        // order.
                        var pipeTypes = new FilteredElementCollector(doc).OfClass(typeof(PipeType)).Cast<PipeType>();
                        var pipeSizes = new List<double>
                        {
                            HelixUtilities.InchesToFeet(0.5),
                            HelixUtilities.InchesToFeet(0.75),
                            HelixUtilities.InchesToFeet(1.0),
                            HelixUtilities.InchesToFeet(1.25),
                            HelixUtilities.InchesToFeet(1.50),
                            HelixUtilities.InchesToFeet(2.0),
                            HelixUtilities.InchesToFeet(2.50),
                            HelixUtilities.InchesToFeet(3.0),
                            HelixUtilities.InchesToFeet(3.50),
                            HelixUtilities.InchesToFeet(4.0)
                        };
                        //default size: .5 in .75 in 1 in 1.25 in 1.50 in 2 in 2.5 in 3 in 3.5 in 4 in
                        foreach (var pt in pipeTypes)
                        {
                            // Each pipe type gets one entry per size, so 2 pipe types give 20
                            // entries. All entries of a type share its Id and UniqueId and differ
                            // only in Height and Width, which are equal because the size is a
                            // diameter.
                            foreach (var pipeSize in pipeSizes)
                            {
                                var elementViewModel = //name = {type} - {size}
                                    new ElementViewModel($"{pt.Name} - {pipeSize.FormatFractionalInches()}", pt.Id,
                                        pt.UniqueId)
                                    {
                                        Height = pipeSize,
                                        Width = pipeSize
                                    }; //create FamilyType element for each size of pipe
                                FamilyTypes.Add(elementViewModel);
                            }
                        }

                        FindCenterLine = false;
                        break;
                    case "Room Separators":
                        // Separators have no Revit type, so the invalid id and the "-1" UniqueId
                        // stand in. UpdateSelectedFamilyTypeUniqueId treats "-1" like an empty id.
                        FamilyTypes.Add(new ElementViewModel("Room Separator", ElementId.InvalidElementId, "-1"));
                        break;
                    case "Space Separators":
                        FamilyTypes.Add(new ElementViewModel("Space Separator", ElementId.InvalidElementId, "-1"));
                        break;
                }
            }
            catch
            {
                Analytics.TriggerEvent(HelixApp.Instance, "Map Elements (DWG) Events", "Map Elements - Issue Occurred Retrieving Family Types", true, "DWG");
            }

            // Rebuilt even after a caught exception, so it always reflects the list as it now
            // stands.
            FamilyMapperSet = new FamilyMapperSetViewModel(FamilyTypes);
        }

        /// <summary>
        /// A saved UniqueId picks the first entry that matches. For pipes, where each size shares
        /// the id, that is the smallest size, 0.5 in. No match leaves the selection null.
        /// </summary>
        private void UpdateSelectedFamilyTypeUniqueId(string elementId = "")
        {
            if (elementId != string.Empty && elementId != "-1")
            {
                SelectedFamilyType = FamilyTypes.FirstOrDefault(e => e.UniqueId.Equals(elementId));
            }
            else
            {
                SelectedFamilyType = FamilyTypes.FirstOrDefault();
            }
        }

        /// <summary>
        /// Clears both parameter lists before anything else, so a missing or non-type selection,
        /// such as a separator, leaves them empty. Selected mappings are also lost whenever the
        /// type changes this way.
        /// </summary>
        private async Task UpdateAvailableParametersForFamily()
        {
            AvailableParameters.Clear();
            SelectedParameterMappings.Clear();

            if (SelectedFamilyType == null)
            {
                return;
            }
            var element = doc.GetElement(SelectedFamilyType.ElementId);
            if (!(element is ElementType elementType))
            {
                return;
            }

            //do any quick exclusions here(things we never want to change
            var editableTypeParameters = HelixUtilities.GetOrderedEditableTypeParametersForFamilyType(elementType);
            // Type parameters are dropped by integer id, with a different set of ids for each kind
            // of type.
            if (elementType is RailingType)
            {
                editableTypeParameters = editableTypeParameters.Where(p =>
                    (p.Id.IntegerValue != -1150327)
                    && (p.Id.IntegerValue != -1150329)
                    && (p.Id.IntegerValue != -1150333));
            }
            else if (elementType is WallType)
            {
                editableTypeParameters = editableTypeParameters.Where(p =>
                    (p.Id.IntegerValue != -1002110)
                    && (p.Id.IntegerValue != -1002106));
            }
            else if (elementType is PipeType)
            {
                editableTypeParameters = editableTypeParameters.Where(p =>
                    (p.Id.IntegerValue != -1140276));
            }
            else if (elementType is FamilySymbol)
            {
                editableTypeParameters = editableTypeParameters.Where(p =>
                    (p.Id.IntegerValue != -1002110)
                    && (p.Id.IntegerValue != -1002106));
            }

            foreach (var p in editableTypeParameters)
            {
                var paramViewModel = ParameterViewModel.CreateParameterViewModelFromParameter(doc, p, true);
                // For doors, the parameter with this id is limited to two enum options, the
                // Exterior and Interior values of WallFunction.
                if ((SelectedCategory.BuiltInCategory == BuiltInCategory.OST_Doors) && paramViewModel.Id.IntegerValue == -1001006)
                {
                    var doorFunctionValues = System.Enum.GetValues(typeof(WallFunction)).Cast<object>().Where(f => f.Equals(WallFunction.Exterior) || f.Equals(WallFunction.Interior));
                    paramViewModel.PopulateEnumOptions(doorFunctionValues);
                }
                AvailableParameters.Add(paramViewModel);
            }

            // Instance parameters are added only after every type parameter is in the list,
            // because they are slotted into it by name.
            await GetInstanceParametersForFamilyType(elementType, element);
        }

        /// <summary>
        /// Fetches the editable instance parameters asynchronously for the type, drops a set of ids
        /// that depends on the kind of type, and merges the rest into AvailableParameters.
        /// </summary>
        private async Task GetInstanceParametersForFamilyType(ElementType elementType, Element element)
        {
            var editableInstanceParameters =
                await HelixUtilities.GetOrderedEditableInstanceParametersForFamilyType(uidoc, elementType);
            // Tests element rather than elementType, but both refer to the same object passed in
            // by the caller.
            if (element is WallType)
            {
                //exclusions that are type reliant
                editableInstanceParameters = editableInstanceParameters.Where(p =>
                    (p.Id.IntegerValue != -1001107)
                    && (p.Id.IntegerValue != -1019100)).ToList();
            }
            else if (elementType is PipeType)
            {
                editableInstanceParameters = editableInstanceParameters.Where(p =>
                    (p.Id.IntegerValue != -1114000)
                    && (p.Id.IntegerValue != -1140277)
                    && (p.Id.IntegerValue != -1140225)).ToList();
            }
            else if (elementType is FamilySymbol)
            {
                editableInstanceParameters = editableInstanceParameters.Where(p =>
                    (p.Id.IntegerValue != -1001350)
                    && (p.Id.IntegerValue != -1140277)
                    && (p.Id.IntegerValue != -1140225)).ToList();
            }

            // The name list is rebuilt for each insert, so later inserts see earlier ones. A type
            // list named A, C plus instance parameter B ends as A, B, C.
            foreach (var instanceParameter in editableInstanceParameters)
            {
                var paramViewModel = ParameterViewModel.CreateParameterViewModelFromParameter(doc, instanceParameter, false);
                var availableParamsOrdinals = AvailableParameters.Select(p => p.Name).ToList();
                var insertIndex = HelixUtilities.GetStringInsertIndex(availableParamsOrdinals, paramViewModel.Name);
                AvailableParameters.Insert(insertIndex, paramViewModel);
            }
        }

        /// <summary>
        /// Saved settings are matched by integer id. Ids that are no longer available are skipped
        /// without notice. A duplicate id is skipped on its second pass, because the first pass
        /// removed the parameter from AvailableParameters.
        /// </summary>
        private void UpdateSelectedParametersFromSavedSettings(IList<ParameterSetting> previouslySavedParameters)
        {
            foreach (var savedParameterSetting in previouslySavedParameters)
            {
                var matchingParameter =
                    AvailableParameters.FirstOrDefault(p => p.Id.IntegerValue.Equals(savedParameterSetting.Id));
                if (matchingParameter == null)
                {
                    continue;
                }
                // The saved value overwrites whatever default the view model was created with.
                matchingParameter.Value = savedParameterSetting.Value;
                SelectedParameterMappings.Add(matchingParameter);
                AvailableParameters.Remove(matchingParameter);
            }
        }

        private DWGLayerViewModel _dwgLayer;

        public DWGLayerViewModel DWGLayer
        {
            get => _dwgLayer;
            set
            {
                // Also raises LayerName, which is computed from this layer.
                if (Equals(_dwgLayer, value)) return;
                _dwgLayer = value;
                OnPropertyChanged(nameof(LayerName));
                OnPropertyChanged(nameof(DWGLayer));
            }
        }

        public string LayerName => DWGLayer.Name;

        private CategoryViewModel selectedCategory;

        public CategoryViewModel SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (Equals(selectedCategory, value)) return;
                selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                // Doors, windows, columns and structural columns count as block layers. Other
                // categories, walls included, do not.
                IsBlockLayer =
                    selectedCategory.BuiltInCategory == BuiltInCategory.OST_Doors ||
                    selectedCategory.BuiltInCategory == BuiltInCategory.OST_Windows
                    || selectedCategory.BuiltInCategory == BuiltInCategory.OST_Columns
                    || selectedCategory.BuiltInCategory == BuiltInCategory.OST_StructuralColumns;

                // For walls, the refresh below then sets FindCenterLine to true, which clears this
                // flag again, but only if FindCenterLine actually changes.
                DisableAdvancedSettings = IsBlockLayer;

                // A changed category lists its own family types; at construction the command
                // does not exist yet, and the caller lists them.
                UpdateOptionsFromCategoryCommand?.Execute(null);

            }
        }

        private ElementViewModel selectedFamilyType;

        public ElementViewModel SelectedFamilyType
        {
            get => selectedFamilyType;
            set
            {
                if (Equals(selectedFamilyType, value)) return;
                selectedFamilyType = value;
                OnPropertyChanged(nameof(SelectedFamilyType));
            }
        }

        private bool findCenterLine;

        public bool FindCenterLine
        {
            get => findCenterLine;
            set
            {
                if (findCenterLine == value) return;
                findCenterLine = value;
                OnPropertyChanged(nameof(FindCenterLine));
                // Advanced settings are enabled only while a centre line is searched for. Because
                // both this setter and SelectedCategory write the flag, whichever runs last wins.
                DisableAdvancedSettings = !findCenterLine;
            }
        }

        public double MinimumJunctureWidth
        {
            get => minimumJunctureWidth;
            set
            {
                if (minimumJunctureWidth == value) return;
                minimumJunctureWidth = value;
                OnPropertyChanged(nameof(MinimumJunctureWidth));
            }
        }

        public double MaximumJunctureWidth
        {
            get => maximumJunctureWidth;
            set
            {
                if (maximumJunctureWidth == value) return;
                maximumJunctureWidth = value;
                OnPropertyChanged(nameof(MaximumJunctureWidth));
            }
        }

        private FamilyMapperSetViewModel familyMapperSet;

        public FamilyMapperSetViewModel FamilyMapperSet
        {
            get => familyMapperSet;
            set
            {
                if (Equals(familyMapperSet, value)) return;
                familyMapperSet = value;
                OnPropertyChanged(nameof(FamilyMapperSet));
            }
        }

        public FamilyTypeSelectionMode DisplayedSelectionFamilyTypeMode
        {
            get => _displayedSelectionFamilyTypeMode;
            set
            {
                if (_displayedSelectionFamilyTypeMode == value) return;
                _displayedSelectionFamilyTypeMode = value;
                OnPropertyChanged(nameof(DisplayedSelectionFamilyTypeMode));
            }
        }

        private bool _disableAdvancedSettings;

        /// <summary>
        /// The private setter means only the category and centre-line setters change it.
        /// </summary>
        public bool DisableAdvancedSettings
        {
            get => _disableAdvancedSettings;
            private set
            {
                if (_disableAdvancedSettings == value) return;
                _disableAdvancedSettings = value;
                OnPropertyChanged(nameof(DisableAdvancedSettings));
            }
        }

        private bool _isBlockLayer;

        /// <summary>
        /// Derived only from SelectedCategory; bindings cannot set it.
        /// </summary>
        public bool IsBlockLayer
        {
            get => _isBlockLayer;
            private set
            {
                if (_isBlockLayer == value) return;
                _isBlockLayer = value;
                OnPropertyChanged(nameof(IsBlockLayer));
            }
        }
        
        #region Command Declarations

        public ICommand UpdateDisplayedFamilyTypeSelectionCommand { get; }
        /// <summary>
        /// Runs the refresh without awaiting it, so any exception in the returned task is not
        /// observed by the command.
        /// </summary>
        public ICommand UpdateOptionsFromCategoryCommand { get; }
        public ICommand AddParameterToParameterSettingsCommand { get; }

        public ICommand RemoveParameterFromParameterSettingsCommand { get; }

        #endregion
    }
}
