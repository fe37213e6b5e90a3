/*
 * Shows players in a multi-select list with a select-all check box. Each change to the list's
 * selection brings the check box into line and is raised again as this control's own bubbling
 * SelectionChanged. Clicking the check box selects or clears every row, and that change then runs
 * through the same list handler.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// The players a page works on, several selectable at once. The selection lives in each
    /// Device's IsSelected, so the page's model reads it from the devices; SelectionChanged tells
    /// the page when it changed.
    /// </summary>
    public partial class PlayerListControl : UserControl
    {
        public PlayerListControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PlayersProperty =
            DependencyProperty.Register("Players", typeof(IEnumerable), typeof(PlayerListControl), new PropertyMetadata(null));

        public IEnumerable Players
        {
            get { return (IEnumerable)GetValue(PlayersProperty); }
            set { SetValue(PlayersProperty, value); }
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PlayerListControl));

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        private void _lbPlayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Checked only when the list has rows and all are selected; with zero rows it stays
            // unchecked rather than reading 0 == 0 as all selected.
            ckSelectAll.IsChecked = _lbPlayers.Items.Count > 0 && _lbPlayers.SelectedItems.Count == _lbPlayers.Items.Count;
            // Stops the list's own routed SelectionChanged from bubbling further, so ancestors see
            // only this control's event.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        private void ckSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only an explicit true selects all and false or null
            // clears.
            if (ckSelectAll.IsChecked == true)
            {
                _lbPlayers.SelectAll();
            }
            else
            {
                _lbPlayers.UnselectAll();
            }
        }
    }
}
