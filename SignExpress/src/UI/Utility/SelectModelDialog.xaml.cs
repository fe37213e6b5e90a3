/*
 * Shows a player-model picker whose state lives in a SelectPlayerModelViewModel set as the
 * DataContext, and reports the result as a PlaylistFuncFilter. Continue and Cancel set
 * DialogResult, and the caller then reads PlaylistFuncFilter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using ZennoLix.Sign.Model;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for SelectModelDialog.xaml
    /// </summary>
    public partial class SelectModelDialog : Window
    {
        SelectPlayerModelViewModel _viewModel = new SelectPlayerModelViewModel();

        public SelectModelDialog()
        {
            InitializeComponent();
            this.DataContext = _viewModel;            
        }
        
        public PlaylistFuncFilter PlaylistFuncFilter
        {
            get
            {
                // Exactly one checked model gives a filter built from its FuncType; with none or
                // several checked, NoFuncFilter is returned.
                if (_viewModel.SelectPlayerModels.Count() == 1)
                    return new PlaylistFuncFilter(
                        _viewModel.SelectPlayerModels[0].FuncFilter.FuncType);

                return PlaylistFuncFilter.NoFuncFilter;
            }
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is down, which is why it runs from
            // MouseLeftButtonDown.
            DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }        
    }
}
