/*
 * Actions an item editor can report, from selecting media or widgets to saving, cancelling and
 * double-clicking.
 */
namespace SignExpress.UI.Utility.ItemEditor
{
	public enum ItemEditorEvent
	{
		SelectFile,
		SelectWidget,
		AddVideoin, 
		AddIPTV,
		AddWebMedia, 
		Save,
		Cancel,
		DoubleClick
	}
}
