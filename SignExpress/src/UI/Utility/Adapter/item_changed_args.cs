namespace SignExpress.UI.Utility.Adapter
{
	/// <summary>
	/// The method that will handle the ItemDataChanged event raised by a ItemDataChangedEventArgs.
	/// </summary>
	public delegate void ItemDataChangedEventHandler(object sender, ItemDataChangedEventArgs e);
}
