using System.Windows;
using System.Windows.Media;

namespace ZennoLix.Sign.Utility
{
    public static class UIHelper
    {
        /// <summary>
        /// Returns the nearest visual ancestor of type T, never the child itself, or null at the
        /// root.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;

            //use recursion to proceed with next level
            return FindVisualParent<T>(parentObject);
        }

        public static double DecideDlgTop(
            double actualHeight
        )
        {
            /* Align to the vertical center */
            var top = SystemParameters.PrimaryScreenHeight / 2 - actualHeight / 2;
            // Top is capped at 120. For example, a 1080 screen and a 400 dialog give 340, which is
            // returned as 120. A dialog taller than the screen gives a negative top.
            var maxTop = 120;
            if (top >= maxTop)
            {
                return maxTop;
            }
            return top;
        }

        public static double DecideDlgLeft(
            double actualWidth
        )
        {
            /* Align to the center */
            var left = SystemParameters.PrimaryScreenWidth / 2 - actualWidth / 2;
            // This is negative when the dialog is wider than the primary screen.
            return left;
        }
    }
}
