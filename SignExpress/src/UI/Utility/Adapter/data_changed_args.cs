namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// The method that will handle the DataChanged event raised by a DataChangedEventArgs.
    /// </summary>
    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);
}
