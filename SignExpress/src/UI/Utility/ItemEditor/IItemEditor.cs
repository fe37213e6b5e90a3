/*
 * Item editor contract: raises EditorEvent carrying ItemEditorEventArgs to its listeners.
 */
using System;

namespace SignExpress.UI.Utility.ItemEditor
{
    public interface IItemEditor
    {
        event EventHandler<ItemEditorEventArgs> EditorEvent;
    }
}
