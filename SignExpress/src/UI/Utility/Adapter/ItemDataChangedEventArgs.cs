using System;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Raised by a WrapPlayitem after it wrote a change into its model item. ReloadEditor tells the
    /// owner whether the change needs the element preview and editor rebuilt (a fill mode does, a
    /// duration does not).
    /// </summary>
    public class ItemDataChangedEventArgs : EventArgs
    {
        public string DataName { get; private set; }
        public bool ReloadEditor { get; private set; }

        public ItemDataChangedEventArgs(string dataName, bool reloadEditor)
        {
            DataName = dataName;
            ReloadEditor = reloadEditor;
        }
    }
}
