/*
 * Base for view models: each instance gets its own new Guid, and property changes are announced
 * through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveZo.Helix.Revit.UI.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public Guid ViewModelGuid = Guid.NewGuid();

        /// <summary>
        /// Targets the event's backing delegate field, so subscribed handlers are left out of
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called from a setter with no argument, so the compiler supplies that property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
