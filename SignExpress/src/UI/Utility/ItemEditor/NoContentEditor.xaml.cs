/*
 * Turns each user action on an empty zone into one ItemEditorEvent raised through EditorEvent, and
 * leaves the response to whoever listens. The control keeps no state. A click on the select button
 * and a double click on the control both ask for a file, and the four special-item handlers each
 * ask for their own kind of item.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SignExpress.UI.Utility.ItemEditor
{
    /// <summary>
    /// Editor shown over a zone that has no content yet: pick a file, or add a widget, the HDMI
    /// input, an IPTV stream or web media.
    /// </summary>
    public partial class NoContentEditor : UserControl, IItemEditor
    {
        public NoContentEditor()
        {
            InitializeComponent();
        }

        public event EventHandler<ItemEditorEventArgs> EditorEvent;

        /// <summary>
        /// When no handler is attached, no event is raised, so clicks on an editor that is not yet
        /// hooked up are ignored.
        /// </summary>
        private void _send_event(ItemEditorEvent etype)
        {
            if (EditorEvent != null)
            {
                EditorEvent(this, new ItemEditorEventArgs { EventType = etype });
            }
        }

        private void btnSelectFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _send_event(ItemEditorEvent.SelectFile);
        }

        private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _send_event(ItemEditorEvent.SelectFile);
        }

        private void AddSpecialItemButton_AddVideoinEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddVideoin);
        }

        private void AddSpecialItemButton_SelectWidgetEvent(object sender)
        {
            _send_event(ItemEditorEvent.SelectWidget);
        }

        private void AddSpecialItemButton_AddIPTVEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddIPTV);
        }

        private void AddSpecialItemButton_AddWebMediaEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddWebMedia);
        }
    }
}
