// Stand-in for the GongSolutions.Wpf.DragDrop library (Utilities namespace), written from this program's callers:
// visual-tree helpers the drag and drop code walks with.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>The visual parent, or the logical parent for elements outside the visual tree (text runs).</summary>
        public static DependencyObject GetVisualParent(this DependencyObject d)
        {
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(d);
            return LogicalTreeHelper.GetParent(d);
        }

        public static T GetVisualAncestor<T>(this DependencyObject d) where T : DependencyObject
        {
            for (DependencyObject p = d; p != null; p = p.GetVisualParent())
            {
                if (p is T found)
                    return found;
            }
            return null;
        }

        /// <summary>Whether the item container sits in a panel that lays items out left to right.</summary>
        public static bool IsInHorizontalPanel(this DependencyObject container)
        {
            DependencyObject panel = VisualTreeHelper.GetParent(container);
            if (panel is StackPanel stack)
                return stack.Orientation == Orientation.Horizontal;
            if (panel is VirtualizingStackPanel virtualizing)
                return virtualizing.Orientation == Orientation.Horizontal;
            if (panel is WrapPanel wrap)
                return wrap.Orientation == Orientation.Horizontal;
            return false;
        }
    }
}
