// Stand-in for DragDropLib's DropTargetHelper, written from this program's callers. The Windows shell drag image
// helper it fronts draws the drag image and a description ("Add %1") beside the cursor over a drop target; this
// stand-in shows the description text in a small popup that follows the cursor over the window, and no image.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DragDropLib
{
    public static class DropTargetHelper
    {
        private const double CursorOffset = 16;
        private static Popup s_popup;
        private static TextBlock s_text;

        /// <summary>The cursor entered a drop target of <paramref name="window"/> at <paramref name="pt"/> (window coordinates).</summary>
        public static void DragEnter(Window window, IDataObject data, Point pt, DragDropEffects effect, string descriptionMessage, string descriptionInsert)
        {
            if (s_popup == null)
            {
                s_text = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };
                s_popup = new Popup
                {
                    AllowsTransparency = true,
                    IsHitTestVisible = false,
                    Placement = PlacementMode.Relative,
                    Child = new Border
                    {
                        Background = SystemColors.InfoBrush,
                        BorderBrush = Brushes.Gray,
                        BorderThickness = new Thickness(1),
                        Child = s_text
                    }
                };
            }
            s_text.Text = (descriptionMessage ?? string.Empty).Replace("%1", descriptionInsert ?? string.Empty);
            s_popup.PlacementTarget = window;
            s_popup.IsOpen = s_text.Text.Length > 0;
            DragOver(pt, effect);
        }

        /// <summary>The cursor moved over the drop target; the description is shown only while a drop is possible.</summary>
        public static void DragOver(Point pt, DragDropEffects effect)
        {
            if (s_popup == null || s_popup.PlacementTarget == null)
                return;
            s_popup.Child.Visibility = effect == DragDropEffects.None ? Visibility.Hidden : Visibility.Visible;
            s_popup.HorizontalOffset = pt.X + CursorOffset;
            s_popup.VerticalOffset = pt.Y + CursorOffset;
        }

        public static void DragLeave(IDataObject data)
        {
            Hide();
        }

        public static void Drop(IDataObject data, Point pt, DragDropEffects effect)
        {
            Hide();
        }

        private static void Hide()
        {
            if (s_popup == null)
                return;
            s_popup.IsOpen = false;
            s_popup.PlacementTarget = null;
        }
    }
}
