/*
 * Lets the user manage the background music playlist of the current template. The dialog wraps the
 * template's background music ID in a WrapPlayloop view model, adds files picked in an open-file
 * dialog, and removes the selected entries. It also keeps a select-all checkbox in step with each
 * item's IsSelected flag. The PlayloopViewModel setter does all event wiring, and Dispose releases
 * the view model through that setter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for BgmSettingDialog.xaml
    /// </summary>
    public partial class BgmSettingDialog : Window, IDisposable
    {
        public BgmSettingDialog()
        {
            // The view model is assigned before InitializeComponent, so the XAML bindings find
            // their DataContext already set when the controls are built.
            this.PlayloopViewModel = new Adapter.WrapPlayloop(ManagerService.TemplateManager.BackgroundMusicID, false);
            InitializeComponent();
        }

        public void Dispose()
        {
            this.PlayloopViewModel = null;
        }

        /// <summary>
        /// Stored only in DataContext. The setter unhooks the old model's item and change handlers
        /// and disposes it before hooking up the new one, so a replaced model no longer drives this
        /// window. Assigning the same instance does nothing.
        /// </summary>
        Adapter.WrapPlayloop PlayloopViewModel
        {
            get
            {
                return this.DataContext as Adapter.WrapPlayloop;
            }
            set
            {
                if (this.DataContext == value)
                    return;

                if (this.DataContext is Adapter.WrapPlayloop)
                {
                    var viewModel = this.DataContext as Adapter.WrapPlayloop;

                    foreach (var item in viewModel.Items)
                        item.PropertyChanged -= ViewModel_item_PropertyChanged;

                    viewModel.PlayloopChangedEvent -= ViewModel_PlayloopChangedEvent;
                    viewModel.Dispose();
                }

                this.DataContext = value;

                if (value != null)
                {
                    value.PlayloopChangedEvent += ViewModel_PlayloopChangedEvent;

                    foreach (var item in value.Items)
                        item.PropertyChanged += ViewModel_item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Moves item subscriptions as the list changes, so added items start updating the
        /// select-all checkbox and removed items stop doing so. The checkbox is then recomputed for
        /// the new item set.
        /// </summary>
        void ViewModel_PlayloopChangedEvent(Adapter.WrapPlayloop.PlayloopChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems)
                item.PropertyChanged -= ViewModel_item_PropertyChanged;

            foreach (var item in e.AddedItems)
                item.PropertyChanged += ViewModel_item_PropertyChanged;


            _update_ckbAll_is_checked();
        }

        void ViewModel_item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                _update_ckbAll_is_checked();
        }

        /// <summary>
        /// Checked only when the list is non-empty and every item is selected. With 3 items and 2
        /// selected, the count 2 differs from 3, giving false. An empty list also gives false
        /// rather than true.
        /// </summary>
        void _update_ckbAll_is_checked()
        {
            ckbAll.IsChecked = PlayloopViewModel.Items.Count == 0 ? false : (from n in PlayloopViewModel.Items where n.IsSelected == true select n).Count() == PlayloopViewModel.Items.Count;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is off, so typed names are passed to AppendFiles even if no such
            // file exists. The filter is built from the view model's supported extensions.
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Multiselect = true,
                CheckFileExists = false,
                Filter = "Media Files |" + Adapter.WrapPlayitem.GetOpenFileFilter(PlayloopViewModel.SupportFileExtension),
            };

            if (dlg.ShowDialog(this) == true)
            {
                PlayloopViewModel.AppendFiles(dlg.FileNames);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            PlayloopViewModel.RemoveItems(PlayloopViewModel.SelectedItems);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ckbAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox state to every item. For a non-empty list, each IsSelected
            // change re-runs _update_ckbAll_is_checked, which settles on the same state once all
            // items match.
            if (sender == ckbAll)
            {
                var value = ckbAll.IsChecked.Value;

                foreach (var item in PlayloopViewModel.Items)
                    item.IsSelected = value;
            }
        }
    }
}
