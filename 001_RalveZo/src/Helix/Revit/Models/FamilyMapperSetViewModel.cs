/*
 * Holds the editable rows of one width-to-family-type mapping set for a WPF view and converts them
 * to and from a HelixMapperSet. The constructor keeps the caller's family type collection and adds
 * one default row. Commands add a greater-than row or remove a given row.
 * BuildFiltersFromHelixMapperSet replaces the rows from a stored set, and SaveFamilyMapperSet
 * turns the rows back into mappers in the same order. That order matters because HelixMapperSet
 * returns the first mapper that matches a width.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RalveZo.Helix.Revit.UI;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using RalveZo.Helix.Revit.UI.ViewModels;


namespace RalveZo.Helix.Revit.Models
{
    public class FamilyMapperSetViewModel : BaseViewModel
    {
        private int _category;

        public int Category
        {
            get => _category;
            set
            {
                if (_category == value) return;
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        private ObservableCollection<ElementViewModel> _selectableFamilyTypesForFiltering;

        public ObservableCollection<ElementViewModel> SelectableFamilyTypesForFiltering
        {
            get => _selectableFamilyTypesForFiltering;
            set
            {
                // Equals on two collections compares references, so assigning a different
                // collection with the same items still notifies, while adding to or removing from
                // the current one never passes through this setter.
                if (Equals(_selectableFamilyTypesForFiltering, value)) return;
                _selectableFamilyTypesForFiltering = value;
                OnPropertyChanged(nameof(SelectableFamilyTypesForFiltering));
            }
        }

        private ObservableCollection<FamilyMapperViewModel> _familyMapperOrFamilyMapperSets =
            new ObservableCollection<FamilyMapperViewModel>();

        /// <summary>
        /// A filter factory may contain one or more filters.
        /// </summary>
        public ObservableCollection<FamilyMapperViewModel> FamilyMapperOrFamilyMapperSets
        {
            get => _familyMapperOrFamilyMapperSets;
            set
            {
                if (Equals(_familyMapperOrFamilyMapperSets, value)) return;
                _familyMapperOrFamilyMapperSets = value;
                OnPropertyChanged(nameof(FamilyMapperOrFamilyMapperSets));
            }
        }

        public ICommand AddNewFilterToSetCommand { get; }

        public ICommand DeleteFilterFactoryCommand { get; }

        public FamilyMapperSetViewModel(ObservableCollection<ElementViewModel> familyTypes)
        {
            // The command ignores its parameter, while the delete command below receives the
            // command parameter, which is expected to be the row to remove.
            AddNewFilterToSetCommand = new RelayCommand(x => AddFamilyMapperToSet());
            DeleteFilterFactoryCommand = new RelayCommand(DeleteFromSet);
            // Only the reference is stored, so family types the caller later adds to that
            // collection become selectable without a new assignment.
            SelectableFamilyTypesForFiltering = familyTypes;
            // Each new set starts with one row, whose evaluator and input are whatever
            // FamilyMapperViewModel gives it by default.
            AddDefaultFamilyMapperViewModel();
        }

        /// <summary>
        /// Rebuilds the filter or filter set based on a set of HelixMapper.
        /// </summary>
        public void BuildFiltersFromHelixMapperSet(HelixMapperSet helixMapperSet)
        {
            // Clearing keeps the same collection instance, so bound views get collection change
            // events rather than a property change. If no stored mapper matches a selectable
            // family type, the set ends up empty, with no default row added.
            FamilyMapperOrFamilyMapperSets.Clear();
            foreach (var mapper in helixMapperSet.HelixMappers)
            {

                var selectedFamilyType = SelectableFamilyTypesForFiltering.FirstOrDefault(x => x.UniqueId.Equals(mapper.FamilyTypeUniqueId));
                // A mapper whose family type is not among the selectable ones is dropped rather
                // than shown with an empty selection.
                if (selectedFamilyType == null)
                    continue;
                
                // Rebuild UI filter set.
                var filterViewModel = new FamilyMapperViewModel(this)
                {
                    SelectedFamilyType = selectedFamilyType,
                    CurrentFilterEval = mapper.Evaluator,
                    CurrentUserInput = mapper.Input
                };

                FamilyMapperOrFamilyMapperSets.Add(filterViewModel);
            }
        }

        private void DeleteFromSet(object o)
        {
            try
            { 
                // The parameter must be the row itself; anything else, including null, leaves the
                // set unchanged.
                if (!(o is FamilyMapperViewModel familyMapperViewModel))
                    return;
                FamilyMapperOrFamilyMapperSets.Remove(familyMapperViewModel);
            }
            catch (Exception)
            {
            }
        }

        public void AddDefaultFamilyMapperViewModel()
        {
            FamilyMapperOrFamilyMapperSets.Add(new FamilyMapperViewModel(this));
        }

        internal void AddFamilyMapperToSet()
        {
            try
            {
                // Rows added from the button always start with the greater-than evaluator.
                AddFamilyMapper(MapperEvaluator.GreaterThan);
            }
            catch (Exception) { }
        }

        public void AddFamilyMapper(MapperEvaluator evaluator, string input = null)
        {

            // With no selectable family types this is null, and SaveFamilyMapperSet saves that row
            // with no family type id.
            var firstFamilyType = SelectableFamilyTypesForFiltering.FirstOrDefault();

            // The new row starts with the first selectable family type, so with several rows added
            // in a row they all point at the same type until the user changes them.
            var filterViewModel = new FamilyMapperViewModel(this)
            {
                SelectedFamilyType = firstFamilyType,
                CurrentFilterEval = evaluator,
                CurrentUserInput = 1.0/2.0
            };

            FamilyMapperOrFamilyMapperSets.Add(filterViewModel);
        }

        public HelixMapperSet SaveFamilyMapperSet()
        {
            var helixMappers = new List<HelixMapper>();
            // A row without a selected family type is saved with no family type id.
            foreach (var vm in FamilyMapperOrFamilyMapperSets)
            {
                // Evaluator and input are copied as they stand, with no check that the rows' width
                // ranges are ordered or do not overlap.
                helixMappers.Add(new HelixMapper()
                {
                    FamilyTypeUniqueId = vm.SelectedFamilyType?.UniqueId,
                    Evaluator = vm.CurrentFilterEval,
                    Input = vm.CurrentUserInput
                });
                
            }
            return new HelixMapperSet(helixMappers);
        }
    }
}
