// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers:
// what a drop handler implements and what it is told about a drag in progress.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);

        /// <summary>Sets Effects (None refuses the drop) and, optionally, DropTargetAdorner.</summary>
        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>A drag started from an element marked DragDrop.IsDragSource.</summary>
    public interface IDragInfo
    {
        UIElement VisualSource { get; }

        /// <summary>The dragged item, or a typed list of them when several are dragged.</summary>
        object Data { get; }

        IEnumerable SourceCollection { get; }
    }

    public interface IDropInfo
    {
        /// <summary>The dragged data: IDragInfo.Data for drags from a drag source, else the raw IDataObject.</summary>
        object Data { get; }

        /// <summary>Null when the drag comes from outside (another program, the shell).</summary>
        IDragInfo DragInfo { get; }

        UIElement VisualTarget { get; }

        /// <summary>The item under the cursor, null over empty space.</summary>
        object TargetItem { get; }

        IEnumerable TargetCollection { get; }

        /// <summary>Where the data would be inserted into TargetCollection.</summary>
        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>A type from DropTargetAdorners, or null for no adorner.</summary>
        System.Type DropTargetAdorner { get; set; }
    }
}
