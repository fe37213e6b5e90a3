/*
 * Shows the shared template provider's templates as a filtered, bindable list and reports which
 * one the user picked. The view model builds its filter from the playlist being edited or the
 * playlist being added, then subscribes to the provider's load, progress and change events and to
 * the filter's change event. List edits are posted to the application dispatcher at Background
 * priority, so they reach the bound list box in the order they were queued. The page creates a
 * fresh view model on each Loaded, and on Unloaded it detaches it and calls Unload so the
 * provider's events stop pointing at it. When the user leaves for any page other than the main
 * page, the selected template's UUID is stored as SelectedTaskID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using System.Collections.ObjectModel;
using SignExpress.UI.Utility.Adapter;
using System.CodeDom;
using System.Windows.Threading;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// Holds the filtered template items, the load progress and the filter condition for one page
    /// lifetime; Unload must be called, or the provider keeps calling its handlers.
    /// </summary>
    internal class Page_TemplateSelectorViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Every provider template is tested against this condition; init_filter_condition sets it
        /// up before the first list is built.
        /// </summary>
        TemplateFilterCondition _condition = new TemplateFilterCondition();
        int _progress = 0;
        bool _showProgress = false;
        private ObservableCollection<TemplateInfo> _items = new ObservableCollection<TemplateInfo>();

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set by Unload; _update_template_list checks it on each pass, so no further additions are
        /// queued once the page is gone.
        /// </summary>
        private bool _isUnload = false;

        /// <summary>
        /// Raised after a filter change has swapped in a new Items collection, so the page can drop
        /// its selection and scroll back to the top.
        /// </summary>
        public event EventHandler FilteredTemplatesChanged;

        public TemplateFilterCondition FilterCondition
        {
            get { return _condition; }
        }

        public ObservableCollection<TemplateInfo> Items
        {
            get { return _items;}
            // A notification is raised only when a different collection instance is assigned;
            // in-place edits rely on ObservableCollection's own change events.
            set
            {
                if (_items == value) return;
                _items = value;
                this.NotifyPropertyChanged("Items");
            }
        }


        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (_showProgress != value)
                {
                    _showProgress = value;
                    this.NotifyPropertyChanged("ShowProgress");
                }
            }
        }

        /// <summary>
        /// The filter is set up before any handler is attached, so changes made during setup do not
        /// trigger a rebuild. ShowProgress stays true while the provider is still loading, and in
        /// that case TemplateLoadCompleted builds the list later; otherwise Load builds it at once.
        /// </summary>
        public Page_TemplateSelectorViewModel()
        {
            init_filter_condition();
            ManagerService.TemplateProvider.TemplateLoadCompleted += new TemplateProvider.TemplateLoadCompletedEventHandler(TemplateProvider_TemplateLoadCompleted);
            ManagerService.TemplateProvider.TemplateLoadProgressChanged += new TemplateProvider.TemplateLoadProgressChangeEventHandler(TemplateProvider_TemplateLoadProgressChanged);
            ManagerService.TemplateProvider.TemplateChanged += new EventHandler<TemplateChangedEventArgs>(TemplateProvider_TemplateChanged);
            _condition.FilterConditionChanged += new TemplateFilterCondition.FilterConditionChangedEventHandler(_condition_FilterConditionChanged);
            this.ShowProgress = !(ManagerService.TemplateProvider.IsLoaded);

            this.Load();
        }

        /// <summary>
        /// The provider's progress value is passed through unchanged, and the setter raises a
        /// notification only when it differs from the current value.
        /// </summary>
        void TemplateProvider_TemplateLoadProgressChanged(object sender, int progress)
        {
            this.Progress = progress;
        }

        /// <summary>
        /// For Added or Modified, nothing changes if the provider cannot return the template or the
        /// filter rejects it. Otherwise the item with the same UUID is replaced in place, or the
        /// template is inserted at index 0 when no item has that UUID. For Deleted, the matching
        /// item is removed if one exists.
        /// </summary>
        void TemplateProvider_TemplateChanged(object sender, TemplateChangedEventArgs e)
        {
            Guid templateID = e.TemplateID;
            switch (e.ChangedType)
            {
                case TemplateChangedEventArgs.TemplateChangedType.Added:
                case TemplateChangedEventArgs.TemplateChangedType.Modified:
                    {
                        TaskFileInfo tskfileinfo;
                        if (!ManagerService.TemplateProvider.GetTemplate(templateID, out tskfileinfo))
                            break;

                        if (_condition.IsFilterOut(tskfileinfo)) break;

                        // The lookup runs inside the queued action, so it sees any items added by
                        // actions queued earlier.
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                TemplateInfo templateInfo = new TemplateInfo(tskfileinfo);
                                TemplateInfo templateToModify = Items.FirstOrDefault(item => item.UUID == templateID);
                                if (templateToModify != null)
                                {
                                    int idx = this.Items.IndexOf(templateToModify);
                                    this.Items[idx] = templateInfo;
                                }
                                else
                                {
                                    this.Items.Insert(0, templateInfo);
                                }
                            }), DispatcherPriority.Background);
                        break;
                    }
                case TemplateChangedEventArgs.TemplateChangedType.Deleted:
                    {
                        // Only the removal is queued; the item to remove is looked up when the
                        // event arrives.
                        TemplateInfo itemToDelete = this.Items.FirstOrDefault(templateInfo => templateInfo.UUID == templateID);
                        if (itemToDelete != null)
                        {
                            App.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.Items.Remove(itemToDelete);
                            }), DispatcherPriority.Background);
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// If the provider is not loaded yet, nothing is built here; TemplateLoadCompleted builds
        /// the list instead.
        /// </summary>
        private void Load()
        {
            if (ManagerService.TemplateProvider.IsLoaded)
            {
                this._update_template_list();
            }
        }

        /// <summary>
        /// Detaches the four handlers attached in the constructor. A new delegate for the same
        /// method and target removes the earlier one. The view model is then marked unloaded and
        /// its items are cleared.
        /// </summary>
        public void Unload()
        {
            ManagerService.TemplateProvider.TemplateLoadCompleted -= new TemplateProvider.TemplateLoadCompletedEventHandler(TemplateProvider_TemplateLoadCompleted);
            ManagerService.TemplateProvider.TemplateLoadProgressChanged -= new TemplateProvider.TemplateLoadProgressChangeEventHandler(TemplateProvider_TemplateLoadProgressChanged);
            ManagerService.TemplateProvider.TemplateChanged -= new EventHandler<TemplateChangedEventArgs>(TemplateProvider_TemplateChanged);
            _condition.FilterConditionChanged -= new TemplateFilterCondition.FilterConditionChangedEventHandler(_condition_FilterConditionChanged);

            this._isUnload = true;

            this.Items.Clear();
            GC.Collect();
        }

        /// <summary>
        /// Builds a new collection right away from all provider templates and assigns it in one
        /// step, so Items raises one change notification; FilteredTemplatesChanged is raised
        /// afterwards.
        /// </summary>
        private void _condition_FilterConditionChanged(object sender, EventArgs arg)
        {
            ObservableCollection<TemplateInfo> items = new ObservableCollection<TemplateInfo>();
            foreach (TaskFileInfo tskfileinfo in ManagerService.TemplateProvider.Templates)
            {
                if (_condition.IsFilterOut(tskfileinfo)) continue;
                items.Add(new TemplateInfo(tskfileinfo));
            }
            this.Items = items;
            if (this.FilteredTemplatesChanged != null)
                this.FilteredTemplatesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs once the provider finishes loading: it hides the progress display, updates the
        /// resolution option visibility with the General restriction, and then builds the list.
        /// </summary>
        private void TemplateProvider_TemplateLoadCompleted(object sender, EventArgs args)
        {
            this.ShowProgress = false;

            _set_layout_option_visibility();
            this._update_template_list();
        }

        /// <summary>
        /// Offers each template to SetResolutionOptionVisibility and stops at the first one for
        /// which it returns true; by default the restriction is General.
        /// </summary>
        void _set_layout_option_visibility(TemplateSpecialType restrictedSpecialType=TemplateSpecialType.General)
        {
            foreach (TaskFileInfo tskfileinfo in ManagerService.TemplateProvider.Templates)
            {
                if (_condition.SetResolutionOptionVisibility(tskfileinfo, restrictedSpecialType))
                    break;
            }
        }

        /// <summary>
        /// Resets the filter first. While a playlist with a thumbnail is being edited, layouts are
        /// limited to the thumbnail's size and the playlist's special type, and option visibility
        /// is updated only when the playlist has no function filter. While a playlist is being
        /// added with a limited layout filter, that filter's width and height are used with the
        /// General type. In every other case without a current playlist, option visibility is set
        /// from all templates. A current playlist without a thumbnail leaves the condition in its
        /// reset state.
        /// </summary>
        void init_filter_condition()
        {
            _condition.ResetCondition();

            if (ManagerService.EditInfoManager.CurrentPlaylist != null)
            {
                Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;
                PlaylistFuncFilter func_filter = playlist.FuncFilter;
                // The image is disposed when the block ends; only its Size is read.
                using (System.Drawing.Image thumbnail = playlist.Thumbnail)
                {
                    if (thumbnail != null)
                    {
                        if (func_filter.IsNoFilter)
                        {
                            _condition.SetAcceptLayout(thumbnail.Size, playlist.TemplateSpecialType, false, true);
                            _set_layout_option_visibility(playlist.TemplateSpecialType);
                        }
                        else
                        {
                            _condition.SetAcceptLayout(thumbnail.Size, playlist.TemplateSpecialType, false, false);
                        }
                    }
                }
            }
            else
            {
                bool func_layout_filter_work = false;
                if (ManagerService.EditInfoManager.AddMode == ZennoLix.Sign.Manager.Utility.EnumAddMode.AddPlaylist)
                {
                    PlaylistCreationParameter param = ManagerService.EditInfoManager.AddParam as PlaylistCreationParameter;
                    if ((param != null) && (!param.FuncFilter.IsNoFilter))
                    {
                        PlaylistFuncFilter func_filter = param.FuncFilter;
                        if (func_filter.Support_Layout.IsLimited)
                        {
                            System.Drawing.Size func_max_resolution = new System.Drawing.Size(func_filter.Support_Layout.Width, func_filter.Support_Layout.Height);
                            _condition.SetAcceptLayout(func_max_resolution, TemplateSpecialType.General, true, false);
                            func_layout_filter_work = true;
                        }
                    }
                }

                // Reached when no add-mode layout limit was applied, whether because of a
                // different add mode, a missing or unlimited filter, or unlimited layout support.
                if (!func_layout_filter_work)
                    _set_layout_option_visibility();
            }
        }

        public void Refresh()
        {
            _update_template_list();
        }

        /// <summary>
        /// Filtering runs on the calling thread, while every list change is queued at Background
        /// priority: first a Clear, then one Add for each accepted template, then InitFinished.
        /// Because actions with the same priority run in queue order, the clear comes first and
        /// InitFinished is set after the last add. For example, three templates with one filtered
        /// out queue four actions: clear, add, add, InitFinished. Actions already queued still run
        /// if Unload stops the loop.
        /// </summary>
        void _update_template_list()
        {
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Items.Clear();
            }), DispatcherPriority.Background);

            foreach (TaskFileInfo tskfileinfo in ManagerService.TemplateProvider.Templates)
            {
                if (this._isUnload)
                    return;
                if (_condition.IsFilterOut(tskfileinfo)) continue;
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Items.Add(new TemplateInfo(tskfileinfo));
                }), DispatcherPriority.Background);
            }

            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _condition.InitFinished = true;
            }), DispatcherPriority.Background);
        }
    }
    /// <summary>
    /// Page_TemplateSelector.xaml 的互動邏輯
    /// </summary>
    public partial class Page_TemplateSelector : UserControl, IPage
    {
        /// <summary>
        /// UUID of the template chosen when leaving the page; Guid.Empty means no template is
        /// selected.
        /// </summary>
        Guid _selectedTaskID = Guid.Empty;
        Page_TemplateSelectorViewModel _viewmodel;

        public void Refresh()
        {
            _viewmodel.Refresh();
        }

        /// <summary>
        /// Switching to the main page is always allowed. Any other target needs a selected item,
        /// and that item's UUID is saved for SelectedTaskID.
        /// </summary>
        public bool ConfirmSwitch(enumPage page)
        {
            if (page!=enumPage.PAGE_MAIN)
            {
                _selectedTaskID = _get_select_task_id();
                return (_selectedTaskID!=Guid.Empty);
            }
            return true;
        }

        /// <summary>
        /// The page handles no commands itself, so every command is marked unhandled.
        /// </summary>
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            args.handled = false;
        }

        /// <summary>
        /// Only GoToNextPage gets an answer: it is enabled exactly when a list item is selected.
        /// Every other command is left unhandled.
        /// </summary>
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            args.handled = false;
            if (command == CommandType.GoToNextPage)
            {
                args.handled = true;
                args.result = (_listbox.SelectedItem != null);
                return;
            }
        }
        public Guid SelectedTaskID
        {
            get
            {
                return _selectedTaskID;
            }
        }
        public Page_TemplateSelector()
        {
            InitializeComponent();
        }

        void _clear_selected_task()
        {
            _selectedTaskID = Guid.Empty;
            this._listbox.SelectedItem = null;
        }
        Guid _get_select_task_id()
        {
            if (this._listbox.SelectedItem == null)
                return Guid.Empty;
            return ((TemplateInfo)this._listbox.SelectedItem).UUID;
        }

        /// <summary>
        /// Runs synchronously on the control's dispatcher and does nothing when the list is empty.
        /// </summary>
        void _scroll_to_top()
        {
            this.Dispatcher.Invoke(() =>
                {
                    if (this._listbox.Items.Count > 0)
                        this._listbox.ScrollIntoView(this._listbox.Items[0]);
                });
        }

        /// <summary>
        /// A new view model is created on each load, after the previous selection has been cleared.
        /// The list scrolls to the top only if templates are already loaded; otherwise it fills in
        /// later.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _clear_selected_task();

            this._viewmodel = new Page_TemplateSelectorViewModel();
            this.DataContext = this._viewmodel;
            this._viewmodel.FilteredTemplatesChanged += new EventHandler(_viewmodel_FilteredTemplatesChanged);

            if (ManagerService.TemplateProvider.IsLoaded)
            {
                this._scroll_to_top();
            }
            
        }

        /// <summary>
        /// DataContext is cleared before Unload, so the list box is unbound before the view model
        /// empties Items.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this._viewmodel.FilteredTemplatesChanged -= new EventHandler(_viewmodel_FilteredTemplatesChanged);
            this.DataContext = null;
            this._viewmodel.Unload();
        }

        /// <summary>
        /// Stores the selection and, if there is one, runs GoToNextPage with this page as the
        /// parameter when its CanExecute allows it.
        /// </summary>
        private void _listbox_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            _selectedTaskID = _get_select_task_id();
            if (_selectedTaskID == Guid.Empty)
                return;

            var goToNextPage = Commands.GoToNextPage;
            if (goToNextPage.CanExecute(null))
                goToNextPage.Execute(this);
        }

        /// <summary>
        /// Any mouse-down that reaches this handler clears both the list selection and the stored
        /// ID.
        /// </summary>
        private void _listbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clear_selected_task();
        }

        /// <summary>
        /// Queued on the page's dispatcher; after a refilter, the old selection and scroll position
        /// are dropped.
        /// </summary>
        void _viewmodel_FilteredTemplatesChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    _clear_selected_task();
                    _scroll_to_top();
                }));
        }
    }
}
