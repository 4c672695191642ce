/*
 * Code-behind for a XAML resource dictionary that loads its markup-defined resources when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.UI.Views
{
    public partial class FamilyTypeSelectionPopup : ResourceDictionary
    {
        public FamilyTypeSelectionPopup()
        {
            // Loads the compiled XAML; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
    
    
}
