/*
 * Holds the editable state of one mapper entry: a chosen family type, a comparison evaluator and a
 * numeric value, each raising a property-change notification only when its value actually changes.
 * It is built from a parent set, which supplies the default family type and owns the collection
 * the entry removes itself from through its delete command.
 */
using RalveZo.Helix.Revit.UI.ViewModels;
using RalveZo.Helix.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using System.Windows.Documents;

namespace RalveZo.Helix.Revit.Models
{
    public class FamilyMapperViewModel : BaseViewModel
    {
        public FamilyMapperSetViewModel ParentSet;

        private ElementViewModel selectedFamilyType;
        public ElementViewModel SelectedFamilyType
        {
            get { return selectedFamilyType; }
            set
            {
                // The equality guard stops repeated assignments of the same element from raising
                // redundant change notifications.
                if (Equals(selectedFamilyType, value)) return;
                selectedFamilyType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled once per instance with every member of the MapperEvaluator enum, so the choice
        /// list follows the enum definition.
        /// </summary>
        private List<MapperEvaluator> possibleEvaluators = Enum.GetValues(typeof(MapperEvaluator)).Cast<MapperEvaluator>().ToList();
        public List<MapperEvaluator> PossibleEvaluators
        {
            get { return possibleEvaluators; }
            set
            {
                if (Equals(PossibleEvaluators, value)) return;
                possibleEvaluators = value;
                OnPropertyChanged();
            }
        }

        private MapperEvaluator currentFilterEval = MapperEvaluator.LessThan;
        public MapperEvaluator CurrentFilterEval
        {
            get { return currentFilterEval; }
            set
            {
                if (currentFilterEval == value) return;
                currentFilterEval = value;
                OnPropertyChanged();
            }
        }
        private double currentUserInput;
        public double CurrentUserInput
        {
            get { return currentUserInput; }
            set
            {
                // Exact double comparison, so re-entering 1 after construction raises no
                // notification.
                if (currentUserInput == value) return;
                currentUserInput = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteFilterFactoryCommand { get; }
        /// <summary>
        /// I should always be created through a parent set, I am lost otherwise!
        /// </summary>
        public FamilyMapperViewModel(FamilyMapperSetViewModel parentSet)
        {
            ParentSet = parentSet;
            // ParentSet must be assigned first; FirstOrDefault yields null when the parent offers
            // no selectable types.
            SelectedFamilyType = ParentSet.SelectableFamilyTypesForFiltering.FirstOrDefault();
            CurrentUserInput = 1;
            // The command parameter is ignored.
            DeleteFilterFactoryCommand = new RelayCommand(_ => DeleteFromSet());
        }

        private void DeleteFromSet()
        {
            try
            {
                // Remove does nothing if this entry is absent, and any exception is discarded, so
                // deletion never surfaces an error.
                ParentSet.FamilyMapperOrFamilyMapperSets.Remove(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
