// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers: the attached
// properties (IsDragSource, IsDropTarget, DropHandler). A drag source starts a WPF drag of its selected items;
// a drop target hands the WPF drag events to its DropHandler (or DefaultDropHandler) as IDropInfo.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static DragInfo s_pendingDrag;
        private static Point s_dragStart;
        private static object s_clickedSelectedItem;
        private static DropTargetAdorner s_adorner;

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        static DragDrop()
        {
            DefaultDropHandler = new DefaultDropHandler();
        }

        /// <summary>The handler used by drop targets that set no DropHandler.</summary>
        public static IDropTarget DefaultDropHandler { get; private set; }

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        #region Drag source
        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= Source_PreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= Source_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += Source_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += Source_PreviewMouseMove;
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            s_pendingDrag = null;
            s_clickedSelectedItem = null;
            UIElement source = (UIElement)sender;
            // clicks on scroll bars and the like start no drag
            if (e.ClickCount != 1 || (e.OriginalSource as DependencyObject).GetVisualAncestor<ScrollBar>() != null)
                return;

            s_dragStart = e.GetPosition(source);
            s_pendingDrag = new DragInfo(source, e.OriginalSource as DependencyObject);
            if (s_pendingDrag.SourceItems.Count == 0)
            {
                s_pendingDrag = null;
                return;
            }

            // A click on one of several selected items would select only it; keep the selection so all of
            // them can be dragged, and select the item alone on mouse up if no drag started.
            Selector selector = source as Selector;
            if (selector != null && s_pendingDrag.SourceItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                s_clickedSelectedItem = s_pendingDrag.SourceItem;
                e.Handled = true;
            }
        }

        private static void Source_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (s_clickedSelectedItem != null)
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null && listBox.SelectionMode != SelectionMode.Single)
                {
                    listBox.SelectedItems.Clear();
                    listBox.SelectedItems.Add(s_clickedSelectedItem);
                }
                else
                {
                    ((Selector)sender).SelectedItem = s_clickedSelectedItem;
                }
            }
            s_pendingDrag = null;
            s_clickedSelectedItem = null;
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo drag = s_pendingDrag;
            if (drag == null || drag.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition((IInputElement)sender) - s_dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            s_pendingDrag = null;
            s_clickedSelectedItem = null;
            try
            {
                System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat, drag), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                RemoveAdorner();
            }
            e.Handled = true;
        }
        #endregion

        #region Drop target
        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewDragEnter -= Target_PreviewDragEnter;
            element.PreviewDragOver -= Target_PreviewDragOver;
            element.PreviewDragLeave -= Target_PreviewDragLeave;
            element.PreviewDrop -= Target_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragEnter += Target_PreviewDragEnter;
                element.PreviewDragOver += Target_PreviewDragOver;
                element.PreviewDragLeave += Target_PreviewDragLeave;
                element.PreviewDrop += Target_PreviewDrop;
            }
            else
            {
                element.AllowDrop = false;
            }
        }

        private static IDropTarget HandlerOf(object sender)
        {
            return GetDropHandler((UIElement)sender) ?? DefaultDropHandler;
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
        {
            DragInfo drag = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) as DragInfo : null;
            return new DropInfo((UIElement)sender, e, drag);
        }

        private static void Target_PreviewDragEnter(object sender, DragEventArgs e)
        {
            HandlerOf(sender).DragEnter(CreateDropInfo(sender, e));
            Target_PreviewDragOver(sender, e);
        }

        private static void Target_PreviewDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo(sender, e);
            HandlerOf(sender).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            ShowAdorner(dropInfo);
            e.Handled = true;
        }

        private static void Target_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            HandlerOf(sender).DragLeave(CreateDropInfo(sender, e));
            e.Handled = true;
        }

        private static void Target_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            DropInfo dropInfo = CreateDropInfo(sender, e);
            IDropTarget handler = HandlerOf(sender);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void ShowAdorner(DropInfo dropInfo)
        {
            if (dropInfo.Effects == DragDropEffects.None || dropInfo.DropTargetAdorner == null)
            {
                RemoveAdorner();
                return;
            }
            if (s_adorner == null || s_adorner.GetType() != dropInfo.DropTargetAdorner || s_adorner.AdornedElement != dropInfo.VisualTarget)
            {
                RemoveAdorner();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                if (layer == null)
                    return;
                s_adorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, dropInfo.VisualTarget);
                layer.Add(s_adorner);
            }
            s_adorner.DropInfo = dropInfo;
            s_adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (s_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(s_adorner.AdornedElement)?.Remove(s_adorner);
            s_adorner = null;
        }
        #endregion
    }
}
