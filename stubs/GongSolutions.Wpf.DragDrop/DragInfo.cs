// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers:
// what is dragged from a drag source — the clicked item, or all selected items when it is one of them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, DependencyObject clicked)
        {
            VisualSource = visualSource;
            SourceItems = new List<object>();
            ItemsControl itemsControl = visualSource as ItemsControl;
            if (itemsControl == null)
            {
                // a plain element drags its DataContext
                object context = (visualSource as FrameworkElement)?.DataContext;
                if (context != null)
                    SourceItems.Add(context);
            }
            else
            {
                DependencyObject container = itemsControl.ContainerFromElement(clicked);
                if (container == null)
                    return;
                SourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                IList selected = SelectedItems(itemsControl);
                if (selected != null && selected.Contains(SourceItem))
                    SourceItems.AddRange(selected.Cast<object>().OrderBy(i => itemsControl.Items.IndexOf(i)));
                else
                    SourceItems.Add(SourceItem);
            }
            Data = SourceItems.Count == 1 ? SourceItems[0] : TypeUtilities.CreateDynamicallyTypedList(SourceItems);
        }

        public UIElement VisualSource { get; private set; }

        public object Data { get; private set; }

        public IEnumerable SourceCollection { get; private set; }

        /// <summary>The item the drag started on.</summary>
        public object SourceItem { get; private set; }

        public List<object> SourceItems { get; private set; }

        private static IList SelectedItems(ItemsControl itemsControl)
        {
            if (itemsControl is ListBox listBox)
                return listBox.SelectedItems;
            if (itemsControl is MultiSelector multi)
                return multi.SelectedItems;
            if (itemsControl is Selector selector && selector.SelectedItem != null)
                return new[] { selector.SelectedItem };
            return null;
        }
    }
}
