// Stand-in for the GongSolutions.Wpf.DragDrop library (Utilities namespace), written from this program's callers:
// typed lists of dragged items (so several dragged Devices arrive as a List<Device>) and item-type checks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>A List&lt;T&gt; of the items, T being the most derived type all of them share.</summary>
        public static IList CreateDynamicallyTypedList(IEnumerable source)
        {
            List<object> items = source.Cast<object>().ToList();
            Type common = items.Count == 0 || items.Any(i => i == null) ? typeof(object) : items[0].GetType();
            while (common != typeof(object) && !items.All(i => common.IsInstanceOfType(i)))
                common = common.BaseType;
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(common));
            foreach (object item in items)
                list.Add(item);
            return list;
        }

        /// <summary>Whether the list may hold the item: by its IList&lt;T&gt; element type, or any item for an untyped list.</summary>
        public static bool IsItemTypeOf(IList list, object item)
        {
            Type listType = list.GetType().GetInterfaces().Concat(new[] { list.GetType() })
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>));
            if (listType == null)
                return true;
            Type element = listType.GetGenericArguments()[0];
            return item == null ? !element.IsValueType : element.IsInstanceOfType(item);
        }
    }
}
