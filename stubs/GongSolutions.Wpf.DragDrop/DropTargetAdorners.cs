// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers: the marks drawn over
// a drop target while dragging — a frame around the item under the cursor (Highlight) or a line at the insert index (Insert).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight
        {
            get { return typeof(DropTargetHighlightAdorner); }
        }

        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        protected static readonly Pen MarkPen = CreatePen();

        private static Pen CreatePen()
        {
            Pen pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }

        protected Rect BoundsInAdorned(FrameworkElement element)
        {
            Point topLeft = element.TranslatePoint(new Point(), AdornedElement);
            return new Rect(topLeft, new Size(element.ActualWidth, element.ActualHeight));
        }
    }

    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            FrameworkElement item = DropInfo?.VisualTargetItem;
            Rect bounds = item != null ? BoundsInAdorned(item) : new Rect(AdornedElement.RenderSize);
            dc.DrawRectangle(null, MarkPen, bounds);
        }
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            ItemsControl itemsControl = DropInfo?.TargetItemsControl;
            if (itemsControl == null || itemsControl.Items.Count == 0)
                return;
            int index = Math.Min(DropInfo.InsertIndex, itemsControl.Items.Count - 1);
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (container == null)
                return;
            Rect r = BoundsInAdorned(container);
            bool after = DropInfo.InsertIndex > index;
            if (DropInfo.IsHorizontal)
            {
                double x = after ? r.Right : r.Left;
                dc.DrawLine(MarkPen, new Point(x, r.Top), new Point(x, r.Bottom));
            }
            else
            {
                double y = after ? r.Bottom : r.Top;
                dc.DrawLine(MarkPen, new Point(r.Left, y), new Point(r.Right, y));
            }
        }
    }
}
