/*
 * Backs a window that lists Revit families grouped by category and filtered by one chosen
 * category. Callers push data in through UpdateFamilies, which rebuilds the family list and the
 * category options. A CollectionViewSource groups that list by MappableCategory and shows only the
 * items that match CategoryFilterState. Each change to CategoryFilterState swaps in a new filter
 * handler, and one shared instance is reached through the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit.UI.ViewModels
{
    public class RevitTypeExportViewModel : BaseViewModel
    {
        public UIApplication UIApplication
        {
            get => this.uiApplication;
            set
            {
                if (Equals(this.uiApplication, value)) return;
                this.uiApplication = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on every read from the hub version, and no change notification is ever raised
        /// for it.
        /// </summary>
        public string WindowName => "RalveZo | Helix - " + HubService.GetHubVersion();

        public CollectionViewSource FilteredMappableFamilyViewSource
        {
            get => this.filteredMappableFamilyViewSource;
            set
            {
                if (Equals(this.filteredMappableFamilyViewSource, value)) return;
                this.filteredMappableFamilyViewSource = value;
                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<string> CategoryFilterOptions
        {
            get => this.categoryFilterOptions;
            set
            {
                if (Equals(this.CategoryFilterOptions, value)) return;
                this.categoryFilterOptions = value;
                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<MappableRevitFamily> MappableRevitFamilies
        {
            get => this.mappableRevitFamilies;
            set
            {
                if (Equals(this.MappableRevitFamilies, value)) return;
                this.mappableRevitFamilies = value;
                this.OnPropertyChanged();
            }
        }

        public string CategoryFilterState
        {
            get => this.categoryFilterState;
            set
            {
                if (string.Equals(this.categoryFilterState, value, StringComparison.Ordinal)) return;
                this.categoryFilterState = value;
                this.OnPropertyChanged();
                // Runs after the notification, so the view filters by the value just stored.
                this.UpdateFamiliesByFilter(this.FilteredMappableFamilyViewSource, this.CategoryFilterState);
            }
        }
        private UIApplication uiApplication;
        private CollectionViewSource filteredMappableFamilyViewSource = new CollectionViewSource();
        private ObservableCollection<string> categoryFilterOptions = new ObservableCollection<string>();
        private ObservableCollection<MappableRevitFamily> mappableRevitFamilies = new ObservableCollection<MappableRevitFamily>();
        /// <summary>
        /// "All" turns category filtering off, and UpdateFamilies puts the same value at the top of
        /// the options list.
        /// </summary>
        private string categoryFilterState = "All";
        

        public RevitTypeExportViewModel()
        {
            Instance = this;
            this.FilteredMappableFamilyViewSource.GroupDescriptions.Clear();
            // Groups rows by the family's MappableCategory property, which is looked up by name at
            // run time.
            this.FilteredMappableFamilyViewSource.GroupDescriptions.Add(new PropertyGroupDescription("MappableCategory"));
            this.FilteredMappableFamilyViewSource.Source = this.MappableRevitFamilies;
            this.UpdateFamiliesByFilter(this.FilteredMappableFamilyViewSource, CategoryFilterState);
        }

        private FilterEventHandler categoryFilterHandler;

        private void UpdateFamiliesByFilter(CollectionViewSource filteredMappableRevitFamilies, string categoryFilter)
        {
            // The new filter replaces the previous one instead of running beside it.
            filteredMappableRevitFamilies.Filter -= categoryFilterHandler;
            // The lambda captures the category passed in, so each handler is fixed to one value.
            // With "Walls" it accepts only items whose MappableCategory is "Walls", and "All"
            // accepts every item.
            categoryFilterHandler = (s, e) =>
            {
                var mappableRevitFamily = e.Item as MappableRevitFamily;
                e.Accepted = categoryFilter == "All" || mappableRevitFamily.MappableCategory == categoryFilter;
            };
            filteredMappableRevitFamilies.Filter += categoryFilterHandler;
        }

        public void UpdateFamilies(IEnumerable<MappableRevitFamily> families)
        {
            // A null list leaves the current families, options and view as they are.
            if (families is null)
            {
                return;
            }

            this.MappableRevitFamilies = new ObservableCollection<MappableRevitFamily>(families);
            // Distinct keeps first-seen order, so categories Doors, Walls, Doors give the options
            // "All", "Doors", "Walls" once the insert below has run.
            this.CategoryFilterOptions = new ObservableCollection<string>(this.MappableRevitFamilies.Select(f => f.MappableCategory).Distinct());
            this.CategoryFilterOptions.Insert(0, "All");
            // The collection object was replaced above, so the view source must be pointed at the
            // new one. Refresh then reruns grouping and the current category filter, which is not
            // reset here.
            this.FilteredMappableFamilyViewSource.Source = this.MappableRevitFamilies;
            this.FilteredMappableFamilyViewSource.View.Refresh();

        }

        /// <summary>
        /// The initializer runs the constructor, which also assigns Instance. Constructing any
        /// later instance replaces the value held here.
        /// </summary>
        public static RevitTypeExportViewModel Instance { get; private set; } = new RevitTypeExportViewModel();
    }
}
