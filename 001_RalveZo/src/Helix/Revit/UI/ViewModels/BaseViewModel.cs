using System;
using System.ComponentModel;

namespace RalveZo.Helix.Revit.UI.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public Guid ViewModelGuid = Guid.NewGuid();

        /// <summary>
        /// Kept out of serialization, so subscribed handlers are never serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
