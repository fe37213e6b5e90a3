using System;

namespace SignExpress.UI.Utility.ItemEditor
{
    /// <summary>
    /// Event data for the item editor; handlers branch on EventType.
    /// </summary>
    public class ItemEditorEventArgs : EventArgs
    {
        public ItemEditorEvent EventType { get; set; }  // Enables demultiplexing of events
    }
}
