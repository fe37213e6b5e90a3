/*
 * Event data for DataChanged notifications; it carries only the name of the changed value, stored
 * in a field of a nested struct.
 */
using System;

namespace SignExpress.UI.Utility.Adapter
{
    public delegate void DataChangedEventHandler(System.Object sender, DataChangedEventArgs e);
    public class DataChangedEventArgs : System.EventArgs
    {
        public StructInformation Information;
        public DataChangedEventArgs(string name)
        {
            this.Information.dataName = name;
        }
        public struct StructInformation
        {
            public string dataName;
        }
    }
}
