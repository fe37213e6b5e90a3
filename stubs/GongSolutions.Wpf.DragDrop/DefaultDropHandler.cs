// Stand-in for the GongSolutions.Wpf.DragDrop library, written from this program's callers: the drop handler
// that accepts data dragged from a drag source into a modifiable item list and moves it to the insert index.
using System.Collections;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>The dragged items: the data itself when it is a collection (not a string), else the data alone.</summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable items && !(data is string))
                return items;
            return Enumerable.Repeat(data, 1);
        }

        /// <summary>Only drags from a drag source; into the list they came from, or a list that can take their type.</summary>
        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
                return false;
            IList target = dropInfo.TargetCollection as IList;
            if (target == null)
                return false;
            if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
                return true;
            return !target.IsReadOnly && !target.IsFixedSize
                && ExtractData(dropInfo.Data).Cast<object>().All(item => TypeUtilities.IsItemTypeOf(target, item));
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
            IList target = dropInfo.TargetCollection as IList;
            if (dropInfo.DragInfo == null || target == null)
                return;
            object[] items = ExtractData(dropInfo.Data).Cast<object>().ToArray();
            int insertIndex = dropInfo.InsertIndex;
            IList source = dropInfo.DragInfo.SourceCollection as IList;
            if (source != null && !source.IsReadOnly && !source.IsFixedSize)
            {
                foreach (object item in items)
                {
                    int index = source.IndexOf(item);
                    if (index < 0)
                        continue;
                    source.RemoveAt(index);
                    if (source == target && index < insertIndex)
                        insertIndex--;
                }
            }
            foreach (object item in items)
                target.Insert(insertIndex++, item);
        }
    }
}
