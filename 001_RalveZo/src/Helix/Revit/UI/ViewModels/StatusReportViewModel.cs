using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit.UI.ViewModels
{
    /// <summary>
    /// The statuses of the last load: Load Model clears them and adds its own, each DWG layer built
    /// adds more. It holds no WPF type, so the loads that fill it run anywhere; the view groups the
    /// filtered statuses by category.
    /// </summary>
    public class StatusReportViewModel : BaseViewModel
    {
        public static StatusReportViewModel Instance { get; } = new StatusReportViewModel();

        private UIApplication uiApplication;
        private string categoryFilterState = "All";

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
        /// Queries HubService on every read.
        /// </summary>
        public string WindowName => "RalveZo | Helix - " + HubService.GetHubVersion();

        public ObservableCollection<HelixElementStatus> Statuses { get; } = new ObservableCollection<HelixElementStatus>();

        /// <summary>
        /// The statuses of the category chosen in CategoryFilterState, or all of them for "All".
        /// </summary>
        public ObservableCollection<HelixElementStatus> FilteredStatuses { get; } = new ObservableCollection<HelixElementStatus>();

        /// <summary>
        /// "All" first, then the categories in first-seen order.
        /// </summary>
        public ObservableCollection<string> CategoryFilterOptions { get; } = new ObservableCollection<string> { "All" };

        public string CategoryFilterState
        {
            get => this.categoryFilterState;
            set
            {
                if (string.Equals(this.categoryFilterState, value, StringComparison.Ordinal)) return;
                this.categoryFilterState = value;
                this.OnPropertyChanged();
                this.UpdateStatusReportsByFilter();
            }
        }

        public void ClearStatuses()
        {
            this.Statuses.Clear();
            this.UpdateStatusReportsByFilter();
        }

        /// <summary>
        /// Adds the statuses to those already held.
        /// </summary>
        public void UpdateStatuses(IEnumerable<HelixElementStatus> statuses)
        {
            foreach (var status in statuses)
            {
                this.Statuses.Add(status);
            }
            this.UpdateStatusReportsByFilter();
        }

        private void UpdateStatusReportsByFilter()
        {
            var categories = this.Statuses.Select(s => s.Category).Distinct().ToList();
            foreach (var stale in this.CategoryFilterOptions.Skip(1).Where(c => !categories.Contains(c)).ToList())
            {
                this.CategoryFilterOptions.Remove(stale);
            }
            foreach (var category in categories.Where(c => !this.CategoryFilterOptions.Contains(c)))
            {
                this.CategoryFilterOptions.Add(category);
            }

            this.FilteredStatuses.Clear();
            foreach (var status in this.Statuses.Where(s => this.categoryFilterState == "All" || s.Category == this.categoryFilterState))
            {
                this.FilteredStatuses.Add(status);
            }
            // The view's success count reads Statuses through a converter, which a collection change does not refresh.
            this.OnPropertyChanged(nameof(this.Statuses));
        }
    }
}
