/*
 * A column-resize thumb that forces the horizontal-resize cursor across the whole application
 * while the left button is held. The override is cleared on release.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RalveZo.Helix.Revit.UI.Views
{
    public class GridViewColumnThumb : Thumb
    {
        public GridViewColumnThumb()
        {
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeWE;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Mouse.OverrideCursor = null;
        }
    }
}
