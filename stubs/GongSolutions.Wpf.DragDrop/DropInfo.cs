// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers:
// where a drag is over a drop target — the item under the cursor and the index the data would go to.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, DragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
            Data = dragInfo != null ? dragInfo.Data : e.Data;
            Effects = DragDropEffects.None;

            ItemsControl itemsControl = visualTarget as ItemsControl;
            if (itemsControl == null)
            {
                TargetItem = (visualTarget as FrameworkElement)?.DataContext;
                return;
            }
            // the innermost item container under the cursor (items of nested item lists count)
            FrameworkElement container = null;
            for (DependencyObject d = e.OriginalSource as DependencyObject; d != null && d != visualTarget; d = d.GetVisualParent())
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(d);
                if (owner != null && d is FrameworkElement fe)
                {
                    container = fe;
                    itemsControl = owner;
                    break;
                }
            }
            TargetItemsControl = itemsControl;
            TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
            if (container == null)
            {
                InsertIndex = itemsControl.Items.Count;
                return;
            }
            VisualTargetItem = container;
            TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            Point p = e.GetPosition(container);
            IsHorizontal = container.IsInHorizontalPanel();
            bool afterMiddle = IsHorizontal ? p.X > container.ActualWidth / 2 : p.Y > container.ActualHeight / 2;
            InsertIndex = afterMiddle ? index + 1 : index;
        }

        public object Data { get; private set; }

        public IDragInfo DragInfo { get; private set; }

        public UIElement VisualTarget { get; private set; }

        public object TargetItem { get; private set; }

        public IEnumerable TargetCollection { get; private set; }

        public int InsertIndex { get; private set; }

        public DragDropEffects Effects { get; set; }

        public System.Type DropTargetAdorner { get; set; }

        /// <summary>The item list the cursor is over (the visual target or a list nested in it).</summary>
        public ItemsControl TargetItemsControl { get; private set; }

        /// <summary>The item container under the cursor.</summary>
        public FrameworkElement VisualTargetItem { get; private set; }

        public bool IsHorizontal { get; private set; }
    }
}
