/*
 * Drives the schedule page, which lists time slots and, for the current time slot, its slides with
 * their trigger (interactivity) entries. The page mirrors the edit manager's current time slot,
 * slide and interactivity. Manager change events rebuild the lists on the UI thread, and list
 * selection changes write back to the manager, except while a rebuild is running, which
 * m_bLoadingTimeSlot and m_bLoadingSlide mark. Add, edit, copy and paste actions open setting
 * dialogs before calling the manager, and duplication runs on one BackgroundWorker while a
 * progress bar is shown. Slides reorder by drag and drop, and multi-item deletes go through a
 * raised Delete key press.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SignExpress.UI.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Translator;
using ZennoLix.Localization;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using SignExpress.UI.Utility.Adapter;
using System.Windows.Controls.Primitives;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// Page_Schedule.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Schedule : UserControl, IPage, IDropTarget, INotifyPropertyChanged
    {
        /// <summary>
        /// Set while _loadTimeSlots clears and refills listTimeSlot, so
        /// listTimeSlot_SelectionChanged ignores the selection churn of the rebuild instead of
        /// writing it back to the manager.
        /// </summary>
        private bool m_bLoadingTimeSlot;
        /// <summary>
        /// Set while _loadSlides rebuilds listSlide. It mutes both the slide and the inner
        /// interactivity selection handlers, and it makes listInteractivity_SizeChanged scroll
        /// during the rebuild.
        /// </summary>
        private bool m_bLoadingSlide;
        /// <summary>
        /// Time slots are loaded first because _loadTimeSlots may make the first listed slot
        /// current, and _loadSlides reads CurrentTimeSlot to pick which slides to show.
        /// </summary>
        public void Refresh()
        {
            _loadTimeSlots();
            _loadSlides();
        }

        /// <summary>
        /// Always returns true, so this page never blocks navigation to another page.
        /// </summary>
        public bool ConfirmSwitch(enumPage page)
        {
            return true;
        }

        #region Command
        /// <summary>
        /// Copy-and-paste buffer for a single interactivity. It is set by
        /// MenuItemInteractivityCopy_Click and read by paste and by the menu visibility handlers.
        /// It is reset to null on each load of the page and after every paste attempt.
        /// </summary>
        private SignExpress.UI.Utility.Adapter.WrapInteractivityInfo _interactivity_to_be_copied;
        private SignExpress.UI.Utility.Adapter.WrapInteractivityInfo InteractivityToBeCopied
        {
            get { return _interactivity_to_be_copied; }
            set { _interactivity_to_be_copied = value; }
        }

        /// <summary>
        /// The switch has no cases, so this page executes no command itself.
        /// </summary>
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
            }
        }

        /// <summary>
        /// Answers command availability queries. Only Discard and GoToPage are decided here, and
        /// every other command leaves args untouched.
        /// </summary>
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.Discrad:
                    {
                        // Discard is enabled only when a playlist is open and reports content
                        // changes. With no playlist, result keeps whatever value it already had,
                        // but the query is still marked handled.
                        Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;
                        if (playlist != null) { args.result = playlist.IsContentChanged; }
                        args.handled = true;
                        break;
                    }
                case CommandType.GoToPage:
                    {
                        try
                        {
                            // Falls back to this page's own enum when the parameter is absent or
                            // of another type. That value then matches nothing below, and the
                            // query stays unhandled.
                            enumPage gotoPage = enumPage.PAGE_SCHEDULE;
                            if (args.parameter != null)
                            {
                                if (args.parameter is enumPage)
                                {
                                    gotoPage = (enumPage)args.parameter;
                                }
                                else if (args.parameter is GoToPageCommandParams)
                                {
                                    gotoPage = ((GoToPageCommandParams)args.parameter).page;
                                }
                            }
                            // Only navigation to the presentation editor is judged here, and it is
                            // allowed only when a presentation is current. Any other target leaves
                            // handled false.
                            if (gotoPage == enumPage.PAGE_PRESENTATION_EDITOR)
                            {
                                args.result = ManagerService.EditInfoManager.CurrentPresentation != null;
                                args.handled = true;
                            }
                        }
                        catch (Exception) { }
                        break;
                    }
            }
        }

        #endregion

        #region Property

        /// <summary>
        /// DataContext is the control itself, so XAML bindings resolve EnableTrigger,
        /// MaxTimeSlotCount and MaxSlideCount. The worker events are wired once, here, and not on
        /// each load.
        /// </summary>
        public Page_Schedule()
        {
            InitializeComponent();

            this.DataContext = this;

            _init_backgroundworker();
        }

        /// <summary>
        /// Reads the current time slot's flag and gives false when no time slot is current. The
        /// setter writes the value to the manager after an optional confirmation.
        /// </summary>
        public bool EnableTrigger
        {
            get
            {
                TimeSlotInfo timeslot = ManagerService.EditInfoManager.CurrentTimeSlot;
                return (timeslot != null && timeslot.EnableTrigger);
            }
            set
            {
                // Returns early when a binding writes back the value already stored.
                if (value == this.EnableTrigger)
                    return;

                // Only turning triggers off can need a prompt, and it does only when at least one
                // listed slide already has an interactivity. Turning them on is applied directly.
                if (value == false)
                {
                    var hasSlideEvent = false;
                    foreach (var item in this.listSlide.Items)
                    {
                        // Every item in listSlide is a WrapSlideInfo, because _loadSlides adds
                        // only those.
                        var itemWrapSld = item as WrapSlideInfo;
                        if (itemWrapSld.Interactivity.Count > 0)
                        {
                            hasSlideEvent = true;
                            break;
                        }
                    }

                    if (hasSlideEvent == true)
                    {
                        string info = ManagerService.LangManager.Text("Text.Warning.DisableTriggerConfirm", true);
                        MessageBoxButton mbb = System.Windows.MessageBoxButton.YesNo;
                        if (MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(info, mbb, MessageBoxImage.None))
                        {
                            // When the user declines, raising PropertyChanged makes the bound
                            // checkbox read the unchanged getter again and snap back to its old
                            // state.
                            this.OnPropertyChanged("EnableTrigger");
                            return;
                        }
                    }
                }

                // The change goes through the manager rather than the time slot object, and the
                // property then notifies so the checkbox shows the stored value.
                ManagerService.EditInfoManager.EnableTrigger(ManagerService.EditInfoManager.CurrentTimeSlot, value);
                this.OnPropertyChanged("EnableTrigger");
            }
        }

        /// <summary>
        /// Read by _loadTimeSlots to decide whether btnAddTimeSlot stays enabled.
        /// </summary>
        public int MaxTimeSlotCount
        {
            get { return ManagerService.Settings.MaxScheduleCount; }
        }

        /// <summary>
        /// Caps the slides of one time slot. It is used to enable btnAddSlide and to disable copy
        /// targets that would go over the limit.
        /// </summary>
        public int MaxSlideCount
        {
            get { return ManagerService.Settings.MaxPresentationCount; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Shared by all three kinds of duplication. A new duplication can start only after the
        /// previous one completes, since BackgroundWorker.RunWorkerAsync throws while the worker is
        /// busy.
        /// </summary>
        private BackgroundWorker bgw_duplicate = new BackgroundWorker();
        private void _init_backgroundworker()
        {
            bgw_duplicate.DoWork += bgw_duplicate_DoWork;
            bgw_duplicate.RunWorkerCompleted += bgw_duplicate_RunWorkerCompleted;
        }

        /// <summary>
        /// The argument packet handed to the worker. enumtype picks the DoWork case, and param
        /// holds positional arguments whose order differs for each case.
        /// </summary>
        private class ParamDuplicate
        {
            public enum DuplicateType
            {
                Unknown,
                TimeSlot,
                Slide,
                Interactivity,
            }
            public DuplicateType enumtype;
            public object[] param;


        }
        /// <summary>
        /// Runs on a thread-pool thread. Manager change events raised during this work can
        /// therefore arrive off the UI thread, which is why the change handlers below check or
        /// marshal through the Dispatcher.
        /// </summary>
        private void bgw_duplicate_DoWork(object sender, DoWorkEventArgs e)
        {
            var w = e.Argument as ParamDuplicate;
            var count = w.param.Count();
            // With fewer than two arguments no work is done. RunWorkerCompleted still runs and
            // hides the progress bar.
            if (count < 2) return;
            switch (w.enumtype)
            {
                // TimeSlot case: param[0] is the new copy and param[1] is its source. The copy is
                // added before slides are duplicated into it, so the target exists in the manager
                // first.
                case ParamDuplicate.DuplicateType.TimeSlot:
                    {
                        var timeslot = w.param[0] as TimeSlotInfo;
                        var timeslotSrc = w.param[1] as TimeSlotInfo;
                        ManagerService.EditInfoManager.AddTimeSlot(timeslot);
                        ManagerService.EditInfoManager.DuplicateSlides(timeslot, timeslotSrc);
                    }
                    break;
                // Slide case: param[0] is the list of slides in on-screen order, and param[1] is
                // the destination time slot.
                case ParamDuplicate.DuplicateType.Slide:
                    {
                        var slidelist = w.param[0] as IEnumerable<SlideInfo>;
                        var timeslot = w.param[1] as TimeSlotInfo;
                        ManagerService.EditInfoManager.DuplicateSlides(slidelist, timeslot);
                    }
                    break;
                // Interactivity case: param[0] is the copied interactivity, param[1] is the new
                // one configured in the dialog, and param[2] is the slide that receives it.
                case ParamDuplicate.DuplicateType.Interactivity:
                    {
                        var interactivitySrc = w.param[0] as InteractivityInfo;
                        var interactivity = w.param[1] as InteractivityInfo;
                        var slide = w.param[2] as SlideInfo;
                        ManagerService.EditInfoManager.DuplicateInteractivity(interactivitySrc, interactivity, slide);
                    }
                    break;
            }
        }

        /// <summary>
        /// Raised after DoWork finishes, including when DoWork threw, so the progress bar shown by
        /// each starter of the worker is always hidden again.
        /// </summary>
        private void bgw_duplicate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var cmd = Commands.ShowHideProgressBar;
            if (cmd.CanExecute(false))
            {
                cmd.Execute(false);
            }
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Subscriptions are made on every load and removed in UserControl_Unloaded, so switching
        /// pages does not stack handlers. Removal with a new EventHandler works because delegates
        /// compare equal by target and method.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentTimeSlotChanged += new EventHandler(EditInfoManager_CurrentTimeSlotChanged);
            ManagerService.EditInfoManager.CurrentSlideChanged += new EventHandler(EditInfoManager_CurrentSlideChanged);
            ManagerService.EditInfoManager.CurrentInteractivityChanged += new EventHandler(EditInfoManager_CurrentInteractivityChanged);
            ManagerService.EditInfoManager.TimeSlotsChanged += new EventHandler(EditInfoManager_TimeSlotsChanged);
            ManagerService.EditInfoManager.SlidesChanged += new EventHandler(EditInfoManager_SlidesChanged);
            ManagerService.EditInfoManager.InteractivitiesChanged += new EventHandler(EditInfoManager_InteractivitiesChanged);

            ManagerService.TemplateManager.UpdateThumbnailEvent += TemplateManager_UpdateThumbnailEvent;

            ManagerService.LangManager.CultureChanged += new EventHandler(LangManager_CultureChanged);

            // Clears the copy buffer, so a copied interactivity does not survive leaving and
            // reopening the page.
            InteractivityToBeCopied = null;

            _loadTimeSlots();
            _loadSlides();

            // Runs after both lists are loaded. It drops a current slide that is left without a
            // current presentation.
            if (ManagerService.EditInfoManager.CurrentPresentation == null && ManagerService.EditInfoManager.CurrentSlide != null)
            {
                // issue: presentation deleted will cause code go here.
                Guid uuidSld = ManagerService.EditInfoManager.CurrentSlide.UUID;
                ManagerService.EditInfoManager.RemoveSlide(uuidSld);
            }

            // only trigger template is allowed to set time/trigger mode.
            Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;
            // With no playlist open, the checkbox keeps its previous visibility.
            if (playlist != null)
            {
                // The trigger checkbox is visible only for playlists built from the trigger
                // template.
                this.ckbEnableTrigger.Visibility = (playlist.TemplateSpecialType == TemplateSpecialType.Trigger) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentTimeSlotChanged -= new EventHandler(EditInfoManager_CurrentTimeSlotChanged);
            ManagerService.EditInfoManager.CurrentSlideChanged -= new EventHandler(EditInfoManager_CurrentSlideChanged);
            ManagerService.EditInfoManager.CurrentInteractivityChanged -= new EventHandler(EditInfoManager_CurrentInteractivityChanged);
            ManagerService.EditInfoManager.TimeSlotsChanged -= new EventHandler(EditInfoManager_TimeSlotsChanged);
            ManagerService.EditInfoManager.SlidesChanged -= new EventHandler(EditInfoManager_SlidesChanged);
            ManagerService.EditInfoManager.InteractivitiesChanged -= new EventHandler(EditInfoManager_InteractivitiesChanged);

            ManagerService.TemplateManager.UpdateThumbnailEvent -= TemplateManager_UpdateThumbnailEvent;

            ManagerService.LangManager.CultureChanged -= new EventHandler(LangManager_CultureChanged);
        }

        /// <summary>
        /// Marshals onto the UI thread and selects the wrapper whose UUID matches the new current
        /// time slot. Setting SelectedItem fires listTimeSlot_SelectionChanged outside a reload,
        /// which writes the same time slot back to the manager.
        /// </summary>
        private void EditInfoManager_CurrentTimeSlotChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (ManagerService.EditInfoManager.CurrentTimeSlot != null)
                    {
                        Guid uuid = ManagerService.EditInfoManager.CurrentTimeSlot.UUID;
                        foreach (WrapTimeSlotInfo item in this.listTimeSlot.Items)
                        {
                            if (item.Content.UUID.Equals(uuid))
                            {
                                this.listTimeSlot.SelectedItem = item;
                            }
                        }
                    }
                    else
                    {
                        this.listTimeSlot.SelectedItem = null;
                    }
                }));
        }

        /// <summary>
        /// The slide highlight is cleared whenever an interactivity is current, so a slide and an
        /// interactivity are never highlighted at the same time.
        /// </summary>
        private void EditInfoManager_CurrentSlideChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ManagerService.EditInfoManager.CurrentSlide != null
                    && ManagerService.EditInfoManager.CurrentInteractivity == null)
                {
                    Guid uuid = ManagerService.EditInfoManager.CurrentSlide.UUID;
                    foreach (WrapSlideInfo item in this.listSlide.Items)
                    {
                        if (item.Content.UUID.Equals(uuid))
                        {
                            this.listSlide.SelectedItem = item;
                        }
                    }
                }
                else
                {
                    this.listSlide.SelectedItem = null;
                }
            }));
        }

        /// <summary>
        /// When an interactivity becomes current, the slide multi-selection is cleared. Each slide
        /// wrapper's SelectedInteractivityID then becomes the interactivity's UUID on the slide
        /// that owns it and Guid.Empty on all other slides. A null interactivity sets Guid.Empty on
        /// every slide.
        /// </summary>
        private void EditInfoManager_CurrentInteractivityChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                InteractivityInfo act = ManagerService.EditInfoManager.CurrentInteractivity;
                if (act != null)
                {
                    this.listSlide.SelectedItems.Clear();
                }
                foreach (WrapSlideInfo item in this.listSlide.Items)
                {
                    if (act != null)
                    {
                        WrapInteractivityInfo x = item.Interactivity.FirstOrDefault(a => a.UUID == act.UUID);
                        if (x != null)
                        {
                            item.SelectedInteractivityID = act.UUID;
                        }
                        else
                        {
                            item.SelectedInteractivityID = Guid.Empty;
                        }
                    }
                    else
                    {
                        item.SelectedInteractivityID = Guid.Empty;
                    }
                }

            }));
        }

        /// <summary>
        /// Reloads inline when already on the UI thread and otherwise queues the reload. Only the
        /// time slot list is rebuilt here, not the slides.
        /// </summary>
        private void EditInfoManager_TimeSlotsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this._loadTimeSlots();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadTimeSlotsCallback(this._loadTimeSlots));
            }
        }

        private void EditInfoManager_SlidesChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this._loadSlides();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadSlidesCallback(this._loadSlides));
            }
        }

        /// <summary>
        /// Interactivities are shown inside the slide wrappers, so any interactivity change
        /// rebuilds the whole slide list.
        /// </summary>
        private void EditInfoManager_InteractivitiesChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this._loadSlides();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadSlidesCallback(this._loadSlides));
            }
        }

        private delegate void LoadSlidesCallback();
        private delegate void LoadTimeSlotsCallback();
        /// <summary>
        /// A thumbnail update rebuilds the slide wrappers. It is always queued, even when already
        /// on the UI thread, and null is passed as the argument array of the parameterless
        /// delegate.
        /// </summary>
        void TemplateManager_UpdateThumbnailEvent(object sender, UpdateThumbnailEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new UpdateThumbnailCallback(this._loadSlides), null);
        }
        private delegate void UpdateThumbnailCallback();

        /// <summary>語言改變</summary>
        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            // Tells each wrapper to refresh its culture-dependent text in place, without
            // rebuilding either list.
            foreach (var item in this.listTimeSlot.Items)
            {
                (item as WrapTimeSlotInfo).CultureChange();
            }

            foreach (var item in this.listSlide.Items)
            {
                (item as WrapSlideInfo).CultureChange();
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Rebuilds listTimeSlot from the manager's time slots. The default screen-off slot is not
        /// listed; it is attached to the default display slot instead. If the current slot matches
        /// no wrapper, or none is current, the first listed slot becomes current in the manager.
        /// </summary>
        private void _loadTimeSlots()
        {
            m_bLoadingTimeSlot = true;
            try
            {
                // One timestamp is taken, so every wrapper computes its next occurrence against
                // the same instant.
                DateTime now = DateTime.Now;
                listTimeSlot.Items.Clear();

                WrapTimeSlotInfo currSelected = null;
                WrapTimeSlotInfo defaultItem = null;
                WrapTimeSlotInfo defaultItem_Display = null;
                foreach (TimeSlotInfo timeslot in ManagerService.EditInfoManager.TimeSlots)
                {
                    WrapTimeSlotInfo item = new WrapTimeSlotInfo(timeslot);
                    item.UpdateOcurrDateTime(now);

                    // Example: for the slots [Default, Default screen-off, Morning], only Default
                    // and Morning are listed. Default then gets HasExtraInfo = true and ExtraInfo
                    // = the screen-off wrapper.
                    if (timeslot.IsDefault && timeslot.IsScreenOff)
                    {
                        defaultItem = item;
                    }
                    else
                    {
                        if (timeslot.IsDefault)
                        {
                            defaultItem_Display = item;
                        }
                        listTimeSlot.Items.Add(item);
                    }

                    // check selected item
                    if (ManagerService.EditInfoManager.CurrentTimeSlot != null)
                    {
                        if (timeslot.UUID.Equals(ManagerService.EditInfoManager.CurrentTimeSlot.UUID))
                        {
                            currSelected = item;
                        }
                    }
                }

                if (defaultItem_Display != null && defaultItem != null)
                {
                    defaultItem_Display.HasExtraInfo = true;
                    defaultItem_Display.ExtraInfo = defaultItem;
                }

                // With an empty list, nothing is selected and the manager's current slot is left
                // untouched.
                if (listTimeSlot.Items.Count > 0)
                {
                    if (currSelected == null)
                    {
                        // Writing CurrentTimeSlot here happens while m_bLoadingTimeSlot is set, so
                        // the SelectionChanged raised by the next line does not write it again.
                        currSelected = listTimeSlot.Items[0] as WrapTimeSlotInfo;
                        ManagerService.EditInfoManager.CurrentTimeSlot = currSelected.Content;
                    }
                    listTimeSlot.SelectedItem = currSelected;
                }

                // Enabled while the listed count does not exceed MaxTimeSlotCount. The hidden
                // screen-off slot is not counted.
                if (listTimeSlot.Items.Count <= this.MaxTimeSlotCount)
                {
                    this.btnAddTimeSlot.IsEnabled = true;
                }
                else
                {
                    this.btnAddTimeSlot.IsEnabled = false;
                }
            }
            finally
            {
                // Cleared in finally, so an exception during the rebuild cannot leave selection
                // write-back muted for good.
                m_bLoadingTimeSlot = false;
            }
        }

        /// <summary>
        /// Rebuilds the slide wrappers for the current time slot. It keeps each slide's expanded
        /// state across the rebuild by UUID, and it restores the slide or interactivity selection
        /// from the manager.
        /// </summary>
        private void _loadSlides()
        {
            m_bLoadingSlide = true;
            try
            {
                // Expanded UUIDs are collected before each old wrapper is disposed and the list
                // cleared. That lets the new wrappers reopen the same slides.
                List<Guid> expands = new List<Guid>();
                foreach (WrapSlideInfo item in this.listSlide.Items)
                {
                    if (item.IsExpanded)
                    {
                        expands.Add(item.Content.UUID);
                    }
                    item.Dispose();
                }
                listSlide.Items.Clear();

                TimeSlotInfo timeslot = ManagerService.EditInfoManager.CurrentTimeSlot;
                // With no current time slot, the list stays empty, and the add panel and add
                // button keep their previous state.
                if (timeslot != null)
                {
                    // A screen-off slot holds no slides, so the add panel is hidden and the method
                    // returns early. The finally block still clears the loading flag, and
                    // btnAddSlide is not touched.
                    if (timeslot.IsScreenOff)
                    {
                        pnlAddSlide.Visibility = Visibility.Collapsed;
                        return;
                    }
                    else
                    {
                        pnlAddSlide.Visibility = Visibility.Visible;
                        // The current time slot may have changed, so the trigger checkbox is told
                        // to re-read its value.
                        this.OnPropertyChanged("EnableTrigger");
                        WrapSlideInfo selected = null;
                        SlideInfo currSld = ManagerService.EditInfoManager.CurrentSlide;
                        InteractivityInfo currInteractivity = ManagerService.EditInfoManager.CurrentInteractivity;
                        foreach (SlideInfo slide in ManagerService.EditInfoManager.Slides)
                        {
                            WrapSlideInfo item = new WrapSlideInfo(slide);
                            listSlide.Items.Add(item);

                            // check selected item
                            if (currSld != null)
                            {
                                if (slide.UUID == currSld.UUID)
                                {
                                    selected = item;
                                }
                            }

                            // check for expanded
                            if (expands.Contains(slide.UUID))
                            {
                                item.IsExpanded = true;
                            }

                            // check for interactivity should be selected
                            if (currInteractivity != null)
                            {
                                // The slide that owns the current interactivity is marked with its
                                // UUID and is forced open, even if it was collapsed before the
                                // rebuild.
                                InteractivityInfo act = slide.Interactivity.FirstOrDefault(a => a.UUID == currInteractivity.UUID);
                                if (act != null)
                                {
                                    item.SelectedInteractivityID = currInteractivity.UUID;
                                    item.IsExpanded = true;
                                }
                            }
                        }

                        // If the current slide is not in this time slot, the first slide becomes
                        // current in the manager. It is scrolled into view, but it is selected
                        // only when no interactivity is current, matching
                        // EditInfoManager_CurrentSlideChanged.
                        if (listSlide.Items.Count > 0)
                        {
                            if (selected == null)
                            {
                                selected = listSlide.Items[0] as WrapSlideInfo;
                                ManagerService.EditInfoManager.CurrentSlide = selected.Content;
                            }
                            listSlide.ScrollIntoView(selected);
                            if (currInteractivity == null)
                            {
                                listSlide.SelectedItem = selected;
                            }
                        }
                    }

                    // Enabled only below the limit. Example: with MaxSlideCount 5, four slides
                    // leave the button on and five turn it off.
                    if (listSlide.Items.Count < this.MaxSlideCount)
                    {
                        this.btnAddSlide.IsEnabled = true;
                    }
                    else
                    {
                        this.btnAddSlide.IsEnabled = false;
                    }
                }
            }
            finally
            {
                m_bLoadingSlide = false;
            }
        }

        void IDropTarget.DragEnter(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Lets the drag-and-drop library's default handler decide the drop effect and insertion
        /// marker.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);
        }

        void IDropTarget.DragLeave(IDropInfo dropInfo)
        {
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            // Only reordering within the same list is handled. Drops that come from another
            // control are ignored.
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                int insertIndex = dropInfo.InsertIndex;

                // ExtractData yields the dragged item, or every item of a multi-selection drag.
                // Anything that is not a slide wrapper is dropped from the set.
                var data = DefaultDropHandler.ExtractData(dropInfo.Data);
                List<WrapSlideInfo> wsldList = new List<WrapSlideInfo>();
                foreach (var item in data)
                {
                    if (item is WrapSlideInfo)
                    {
                        wsldList.Add(item as WrapSlideInfo);
                    }
                }

                if (wsldList.Count == 0)
                {
                    return;
                }

                // A single slide dropped right before or right after itself would not move.
                // Example: a slide at index 3 with InsertIndex 3 or 4 is left in place and nothing
                // is sent to the manager.
                if (1 == wsldList.Count)
                {
                    // check if resides around
                    int index = listSlide.Items.IndexOf(wsldList[0]);
                    if (index == insertIndex || index == insertIndex - 1)
                    {
                        return;
                    }
                }

                // Moves the slides in their current list order. Each removal above the insert
                // point shifts that point left by one. Example: in A B C D E, dragging B and D to
                // InsertIndex 5 moves B (1<5, insert at 4, giving A C D E B, next index 5). It
                // then moves D (2<5, insert at 4), giving A C E B D.
                foreach (WrapSlideInfo item in wsldList.OrderBy(x => listSlide.Items.IndexOf(x)))
                {
                    int sourceIndex = listSlide.Items.IndexOf(item);
                    if (sourceIndex != -1)
                    {
                        listSlide.Items.RemoveAt(sourceIndex);
                        if (sourceIndex < insertIndex)
                        {
                            insertIndex--;
                        }
                        listSlide.Items.Insert(insertIndex++, item);
                    }
                }

                // fire reorder
                List<Guid> orderedSlds = new List<Guid>();
                // The whole new order is sent as UUIDs, so the manager's slide order matches the
                // list exactly.
                foreach (WrapSlideInfo item in listSlide.Items)
                {
                    orderedSlds.Add(item.Content.UUID);
                }
                ManagerService.EditInfoManager.ReorderSlide(orderedSlds);

                // select items
                listSlide.SelectedItems.Clear();
                // The moved slides are selected again by UUID, so the selection follows them to
                // their new place.
                foreach (WrapSlideInfo item in listSlide.Items)
                {
                    if (null != wsldList.Find(x => x.Content.UUID == item.Content.UUID))
                    {
                        listSlide.SelectedItems.Add(item);
                    }
                }
            }
        }
        #endregion

        #region ListBox
        private void listTimeSlot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reload churn is ignored. A null selection also leaves the manager's current time
            // slot unchanged.
            if (m_bLoadingTimeSlot) return;

            WrapTimeSlotInfo wtsld = this.listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (wtsld != null)
            {
                ManagerService.EditInfoManager.CurrentTimeSlot = wtsld.Content;
            }
        }

        private void listSlide_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoadingSlide) return;

            // Picking a slide clears the current interactivity, which makes slide and
            // interactivity selection mutually exclusive in the manager.
            WrapSlideInfo wsld = this.listSlide.SelectedItem as WrapSlideInfo;
            if (wsld != null)
            {
                ManagerService.EditInfoManager.CurrentSlide = wsld.Content;
                ManagerService.EditInfoManager.CurrentInteractivity = null;
            }
        }

        /// <summary>
        /// Shared by the inner interactivity list of each slide, so sender is that inner ListBox.
        /// Clearing its selection outside a reload clears the manager's current interactivity.
        /// </summary>
        private void listInteractivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoadingSlide) return;

            ListBox lb = sender as ListBox;
            WrapInteractivityInfo wact = lb.SelectedItem as WrapInteractivityInfo;
            if (wact != null)
            {
                lb.ScrollIntoView(lb.SelectedItem);
                ManagerService.EditInfoManager.CurrentInteractivity = wact.Content;
            }
            else
            {
                ManagerService.EditInfoManager.CurrentInteractivity = null;
            }
        }

        /// <summary>
        /// Only during a slide reload, each size change of an inner interactivity list scrolls its
        /// selected entry into view.
        /// </summary>
        private void listInteractivity_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null) return;

            if (m_bLoadingSlide && lb.SelectedItem != null)
            {
                lb.ScrollIntoView(lb.SelectedItem);
            }
        }
        #endregion

        #region Button
        /// <summary>
        /// Stores the add mode and a fresh SlideInfo in the manager, then opens the template
        /// selection page.
        /// </summary>
        private void btnAddSlide_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.SetAddMode(EnumAddMode.AddSlide, new SlideInfo());
            this._switch_to_template_select_page();
        }

        /// <summary>
        /// Adds a trigger to the current slide. It is refused once the slide holds GPIO_MAX_COUNT
        /// entries. A new entry copies the three button-effect settings of the last entry when that
        /// one is in button mode. Cancelling the dialog aborts before add mode is set.
        /// </summary>
        private void btnAddTrigger_Click(object sender, RoutedEventArgs e)
        {
            SlideInfo currSld = ManagerService.EditInfoManager.CurrentSlide;
            if (currSld == null) return;

            if (currSld.Interactivity.Count == PlaylistTranslatorConstant.GPIO_MAX_COUNT)
            {
                // This limit message is built from a fixed English string with the count, not from
                // the localized text.
                string msg = "Current version supports at most " + PlaylistTranslatorConstant.GPIO_MAX_COUNT.ToString() + " trigger events for each slide.";
                MessageBox.Show(msg, String.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            WrapInteractivityInfo wact_new = new WrapInteractivityInfo(currSld);
            InteractivityInfo lastAct = currSld.Interactivity.LastOrDefault();
            if (lastAct != null && lastAct.Mode == InteractivityMode.BUTTON)
            {
                wact_new.ButtonEffectApplyToAll = lastAct.ButtonEffectApplyToAll;
                wact_new.ButtonEffect = lastAct.ButtonEffect;
                wact_new.ButtonEffectBlinkInterval = lastAct.ButtonEffectBlinkInterval;
            }
            if (this._show_set_interactivity_dialog(wact_new))
            {
                ManagerService.EditInfoManager.SetAddMode(EnumAddMode.AddInteractivity, wact_new.Content);
                this._switch_to_template_select_page();
            }
        }

        /// <summary>
        /// Navigates only if the GoToPage command currently allows the target.
        /// </summary>
        private void _switch_to_template_select_page()
        {
            enumPage gotoPage = enumPage.PAGE_TEMPLATE_SELECT;
            ICommand cmdPage = Commands.GoToPage;
            if (cmdPage.CanExecute(gotoPage))
            {
                cmdPage.Execute(gotoPage);
            }
        }

        /// <summary>
        /// Fills the "copy to" menu in this order: the current slot, a separator, every other
        /// non-screen-off slot, another separator if any slot was listed, then "new". Each item's
        /// DataContext is the target TimeSlotInfo, or null for "new", and MenuItemSlideCopy_Click
        /// reads it. Requires a current time slot, whose Name and UUID are read.
        /// </summary>
        private void _generate_copyMenuItems(ItemCollection parentContainer)
        {
            if (parentContainer == null) return;

            parentContainer.Clear();

            // append selected item count
            List<WrapSlideInfo> selectedWslds = new List<WrapSlideInfo>();
            foreach (var item in this.listSlide.SelectedItems)
            {
                WrapSlideInfo x = item as WrapSlideInfo;
                if (x != null)
                {
                    selectedWslds.Add(x);
                }
            }

            MenuItem miCurrTimeslot = new MenuItem();
            miCurrTimeslot.Header = ManagerService.LangManager.Text("Header.Menu.Duplicate.TimeSlot.Current", true)
                + " (" + ManagerService.EditInfoManager.CurrentTimeSlot.Name + ")";
            miCurrTimeslot.DataContext = ManagerService.EditInfoManager.CurrentTimeSlot;
            // A target is disabled when the selected slides plus its existing slides exceed
            // MaxSlideCount. Example: with a max of 8, 3 selected slides and 6 existing slides
            // give 9, so the target is disabled.
            if (selectedWslds.Count + this.listSlide.Items.Count > this.MaxSlideCount)
            {
                miCurrTimeslot.IsEnabled = false;
            }
            parentContainer.Add(miCurrTimeslot);

            parentContainer.Add(new Separator());

            int tmpCount = 0;
            foreach (WrapTimeSlotInfo item in this.listTimeSlot.Items)
            {
                if (item.IsScreenOff == true) continue;

                if (!item.Content.UUID.Equals(ManagerService.EditInfoManager.CurrentTimeSlot.UUID))
                {
                    MenuItem miTmpTimeSlot = new MenuItem();
                    miTmpTimeSlot.Header = item.DisplayName;
                    miTmpTimeSlot.DataContext = item.Content;
                    if (selectedWslds.Count + ManagerService.EditInfoManager.GetSlideCount(item.Content) > this.MaxSlideCount)
                    {
                        miTmpTimeSlot.IsEnabled = false;
                    }
                    parentContainer.Add(miTmpTimeSlot);

                    ++tmpCount;
                }
            }

            if (tmpCount > 0)
            {
                parentContainer.Add(new Separator());
            }

            MenuItem miNewTimeSlot = new MenuItem();
            miNewTimeSlot.Header = ManagerService.LangManager.Text("Header.Menu.Duplicate.TimeSlot.New", true);
            miNewTimeSlot.DataContext = null; // null presents NEW timeslot
            // "New" follows btnAddTimeSlot, so it is disabled once the time slot limit is reached.
            miNewTimeSlot.IsEnabled = this.btnAddTimeSlot.IsEnabled;
            parentContainer.Add(miNewTimeSlot);
        }

        /// <summary>
        /// If the clicked slide is not part of the current selection, it becomes the only selected
        /// slide, so the copy acts on it. The button's own context menu then opens below it and is
        /// filled afterwards.
        /// </summary>
        private void btnCopySlide_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;

            // link up selected item
            WrapSlideInfo wsld = (sender as Control).DataContext as WrapSlideInfo;
            bool bSelected = false;
            foreach (var item in this.listSlide.SelectedItems)
            {
                if ((item as WrapSlideInfo).Content.UUID.Equals(wsld.Content.UUID))
                {
                    bSelected = true;
                    break;
                }
            }
            if (!bSelected)
            {
                this.listSlide.SelectedItem = wsld;
            }

            btn.ContextMenu.IsEnabled = true;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;

            // regenerate list
            this._generate_copyMenuItems(btn.ContextMenu.Items);
        }

        /// <summary>
        /// If the clicked item belongs to a multi-selection, the whole selection is deleted through
        /// the raised Delete key and list_KeyDown. Otherwise only the clicked item is removed,
        /// after a confirmation with a count of 1.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The nearest ListBox ancestor is the list that holds the item: the time slot list,
            // the slide list or a slide's inner interactivity list.
            ListBox source = this._find_parent<ListBox>(btn);
            if (source == null)
            {
                return;
            }

            object removeItem = ((Button)sender).DataContext;
            var selectedItems = source.SelectedItems.Cast<object>();
            if (selectedItems.Count() > 1 && selectedItems.Contains(removeItem))
            {
                this._raise_list_keydown_delete(source);
            }
            else
            {
                if (removeItem is WrapTimeSlotInfo)
                {
                    string title = ManagerService.LangManager.Text("Header.Schedule.Title", true);
                    if (this._confirm_delete_item(1, title))
                    {
                        WrapTimeSlotInfo witem = removeItem as WrapTimeSlotInfo;
                        ManagerService.EditInfoManager.RemoveTimeSlot(witem.Content.UUID);
                    }
                }
                else if (removeItem is WrapSlideInfo)
                {
                    string title = ManagerService.LangManager.Text("Header.Presentation", true);
                    if (this._confirm_delete_item(1, title))
                    {
                        WrapSlideInfo witem = removeItem as WrapSlideInfo;
                        ManagerService.EditInfoManager.RemoveSlide(witem.Content.UUID);
                    }
                }
                else if (removeItem is WrapInteractivityInfo)
                {
                    string title = ManagerService.LangManager.Text("Header.EventTrigger", true);
                    if (this._confirm_delete_item(1, title))
                    {
                        WrapInteractivityInfo witem = removeItem as WrapInteractivityInfo;
                        ManagerService.EditInfoManager.RemoveInteractivity(witem.Content.UUID);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog edits the wrapper directly. The manager is updated unless the dialog returns
        /// false.
        /// </summary>
        private void btnSetSlide_Click(object sender, RoutedEventArgs e)
        {
            WrapSlideInfo wsld = (sender as Control).DataContext as WrapSlideInfo;
            this._show_set_slide_dialog(wsld);
        }

        /// <summary>
        /// Opens the editor on this slide with no interactivity current.
        /// </summary>
        private void btnEditSlide_Click(object sender, RoutedEventArgs e)
        {
            WrapSlideInfo wsld = (sender as Button).DataContext as WrapSlideInfo;
            if (wsld != null)
            {
                this._go_to_editpage(wsld.Content, null);
            }
        }

        private void btnSetInteractivity_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            this._do_set_interactivity(wact);
        }

        /// <summary>
        /// Opens the editor on the slide that owns this interactivity, with that interactivity
        /// current.
        /// </summary>
        private void btnEditInteractivity_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            if (wact != null)
            {
                this._go_to_editpage(wact.SlideInfo, wact.Content);
            }
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Copies the selected slides, in list order, to the time slot held in the clicked item's
        /// DataContext. A null DataContext means "new": a time slot is created through the dialog
        /// and added at once. A cancelled dialog or a screen-off choice stops the copy before
        /// anything is added. The slides themselves are copied on the worker.
        /// </summary>
        private void MenuItemSlideCopy_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            // link up selected item
            List<WrapSlideInfo> selectedWslds = new List<WrapSlideInfo>();
            foreach (var itemWslds in this.listSlide.SelectedItems)
            {
                WrapSlideInfo x = itemWslds as WrapSlideInfo;
                if (x != null)
                {
                    selectedWslds.Add(x);
                }
            }

            List<SlideInfo> selectedSlds = new List<SlideInfo>();
            foreach (WrapSlideInfo item1 in selectedWslds.OrderBy(x => this.listSlide.Items.IndexOf(x)))
            {
                selectedSlds.Add(item1.Content);
            }

            TimeSlotInfo timeslotDst = item.DataContext as TimeSlotInfo;
            if (timeslotDst == null)
            {
                List<string> existTimeSlotNames = new List<string>();
                foreach (WrapTimeSlotInfo itemWtsls in listTimeSlot.Items)
                {
                    existTimeSlotNames.Add(itemWtsls.Name);
                }

                WrapTimeSlotInfo wtslNew = this._create_new_timeslot(existTimeSlotNames);
                if (wtslNew == null) return;
                if (wtslNew.IsScreenOff) return;

                timeslotDst = wtslNew.Content;
                ManagerService.EditInfoManager.AddTimeSlot(timeslotDst);
            }

            List<object> param = new List<object>();
            param.Add(selectedSlds);
            param.Add(timeslotDst);

            ParamDuplicate w = new ParamDuplicate();
            w.enumtype = ParamDuplicate.DuplicateType.Slide;
            w.param = param.ToArray();

            // The worker is started first, then the progress bar is shown. The completion handler
            // hides it again.
            bgw_duplicate.RunWorkerAsync(w);

            var cmd = Commands.ShowHideProgressBar;
            if (cmd.CanExecute(true))
            {
                cmd.Execute(true);
            }
        }

        private void MenuItemSlideDelete_Click(object sender, RoutedEventArgs e)
        {
            this._raise_list_keydown_delete(this.listSlide);
        }

        private void ctrlDefaultPresentationImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapSlideInfo wsld = (sender as Control).DataContext as WrapSlideInfo;
            if (wsld != null)
            {
                this._go_to_editpage(wsld.Content, null);
            }
        }

        private void ctrlDefaultPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Slide settings are not opened from this double-click when the list holds one slide
            // or none.
            if (this.listSlide.Items.Count <= 1) return;

            WrapSlideInfo wsld = (sender as Control).DataContext as WrapSlideInfo;
            this._show_set_slide_dialog(wsld);
        }

        /// <summary>
        /// Opens the editor on the slide that owns this interactivity, with that interactivity
        /// current.
        /// </summary>
        private void ctrlInteractivityImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            if (wact != null)
            {
                this._go_to_editpage(wact.SlideInfo, wact.Content);
            }
        }

        /// <summary>
        /// Opens the interactivity settings dialog and saves the result on OK.
        /// </summary>
        private void ctrlInteractivitySetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            this._do_set_interactivity(wact);
        }

        /// <summary>
        /// Stores the clicked interactivity in the copy buffer. The limit check uses the manager's
        /// current slide, not the slide that owns the clicked entry.
        /// </summary>
        private void MenuItemInteractivityCopy_Click(object sender, RoutedEventArgs e)
        {
            SlideInfo currSld = ManagerService.EditInfoManager.CurrentSlide;
            if (currSld == null) return;

            if (currSld.Interactivity.Count == PlaylistTranslatorConstant.GPIO_MAX_COUNT)
            {
                string msg = "Current version supports at most " + PlaylistTranslatorConstant.GPIO_MAX_COUNT.ToString() + " trigger events for each slide.";
                MessageBox.Show(msg, String.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            if (wact != null)
            {
                this.InteractivityToBeCopied = wact;
            }
        }

        /// <summary>
        /// The paste target is the slide that owns the clicked interactivity, or the clicked slide
        /// itself. Any other DataContext does nothing.
        /// </summary>
        private void MenuItemInteractivityPaste_Click(object sender, RoutedEventArgs e)
        {
            object owner = (sender as Control).DataContext;

            SlideInfo slideInfo = null;
            if (owner is WrapInteractivityInfo)
            {
                WrapInteractivityInfo temp = owner as WrapInteractivityInfo;
                slideInfo = temp.SlideInfo;
            }
            else if (owner is WrapSlideInfo)
            {
                WrapSlideInfo temp = owner as WrapSlideInfo;
                slideInfo = temp.Content;
            }

            if (slideInfo == null)
            {
                return;
            }

            this._do_paste_interactivity(slideInfo);
        }

        /// <summary>
        /// Builds a new interactivity on the target slide, with settings copied from the buffer,
        /// and lets the user adjust it. The manager duplication runs on the worker only on OK. The
        /// buffer is cleared either way, so each copy can be pasted at most once.
        /// </summary>
        private void _do_paste_interactivity(SlideInfo slideInfo)
        {
            if (this.InteractivityToBeCopied == null) return;

            WrapInteractivityInfo wact = new WrapInteractivityInfo(slideInfo);
            wact.UpdateSetting(this.InteractivityToBeCopied);

            if (this._show_set_interactivity_dialog(wact))
            {
                // fire action
                List<object> param = new List<object>();
                param.Add(this.InteractivityToBeCopied.Content);
                param.Add(wact.Content);
                param.Add(slideInfo);

                ParamDuplicate w = new ParamDuplicate();
                w.enumtype = ParamDuplicate.DuplicateType.Interactivity;
                w.param = param.ToArray();

                bgw_duplicate.RunWorkerAsync(w);

                var cmd = Commands.ShowHideProgressBar;
                if (cmd.CanExecute(true))
                {
                    cmd.Execute(true);
                }
            }

            // clear clipboard every time
            this.InteractivityToBeCopied = null;
        }

        private void MenuItemInteractivityEdit_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Control).DataContext as WrapInteractivityInfo;
            this._do_set_interactivity(wact);
        }

        /// <summary>
        /// Walks up from the menu item to its ContextMenu, takes the element the menu was opened
        /// on, and raises Delete on the list that holds it. If any step finds nothing, the click
        /// does nothing.
        /// </summary>
        private void MenuItemInteractivityDelete_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = null;
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                ContextMenu parentContextMenu = this._find_parent<ContextMenu>(item);
                if (parentContextMenu != null)
                {
                    source = parentContextMenu.PlacementTarget as FrameworkElement;
                }
            }

            if (source == null)
            {
                return;
            }

            ListBox listBox = this._find_parent<ListBox>(source);
            if (listBox != null)
            {
                this._raise_list_keydown_delete(listBox);
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// ShowDialog returns a nullable bool. Only an explicit false cancels, so a null result
        /// still saves the slide.
        /// </summary>
        private void _show_set_slide_dialog(WrapSlideInfo wsld)
        {
            SlideSettingDialog dlg = new SlideSettingDialog(wsld);
            dlg.Owner = Application.Current.MainWindow;
            if (false == dlg.ShowDialog())
            {
                return;
            }

            ManagerService.EditInfoManager.UpdateSlide(wsld.Content);
        }

        /// <summary>
        /// Opens the interactivity settings dialog and sends the edited entry to the manager on OK.
        /// </summary>
        private void _do_set_interactivity(WrapInteractivityInfo w)
        {
            if (this._show_set_interactivity_dialog(w))
            {
                ManagerService.EditInfoManager.UpdateInteractivity(w.Content);
            }
        }

        /// <summary>
        /// Returns true for any result other than an explicit false, null included.
        /// </summary>
        private bool _show_set_interactivity_dialog(WrapInteractivityInfo wact)
        {
            InteractivitySettingDialog dlg = new InteractivitySettingDialog(wact);
            dlg.Owner = Application.Current.MainWindow;
            if (false == dlg.ShowDialog())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region MouseEvent
        /// <summary>
        /// Clears the list's selection on each mouse-down that reaches this handler. The time slot
        /// and slide selection handlers ignore a null item, so the manager's current items stay as
        /// they were.
        /// </summary>
        private void list_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).SelectedItem = null;
        }

        /// <summary>
        /// The current slide and interactivity are set before navigating. GoToPage availability is
        /// then checked, and for the editor that check requires a current presentation.
        /// </summary>
        private void _go_to_editpage(SlideInfo sld, InteractivityInfo act)
        {
            if (sld == null) return;

            ManagerService.EditInfoManager.CurrentSlide = sld;
            ManagerService.EditInfoManager.CurrentInteractivity = act;

            enumPage gotoPage = enumPage.PAGE_PRESENTATION_EDITOR;
            ICommand cmdPage = Commands.GoToPage;
            if (cmdPage.CanExecute(gotoPage))
            {
                cmdPage.Execute(gotoPage);
            }
        }

        /// <summary>
        /// The existing names go to the create dialog. The new slot is added and made current. For
        /// a slot that is not screen-off, a raised click on btnAddSlide goes straight on to
        /// choosing a template for its first slide.
        /// </summary>
        private void btnAddTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            List<string> existTimeSlotNames = new List<string>();
            foreach (WrapTimeSlotInfo item in listTimeSlot.Items)
            {
                existTimeSlotNames.Add(item.Name);
            }

            // create new
            WrapTimeSlotInfo wtsld = this._create_new_timeslot(existTimeSlotNames);
            if (wtsld == null)
            {
                return;
            }
            ManagerService.EditInfoManager.AddTimeSlot(wtsld.Content);
            ManagerService.EditInfoManager.CurrentTimeSlot = wtsld.Content;

            if (!wtsld.Content.IsScreenOff)
            {
                this.btnAddSlide.RaiseEvent(new RoutedEventArgs() { RoutedEvent = System.Windows.Controls.Primitives.ButtonBase.ClickEvent });
            }
        }

        /// <summary>
        /// Makes the slot current before its settings dialog opens.
        /// </summary>
        private void btnEditTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo wtsld = (sender as Button).DataContext as WrapTimeSlotInfo;
            if (wtsld == null) return;

            ManagerService.EditInfoManager.CurrentTimeSlot = wtsld.Content;
            this._editTimeSlot(wtsld);
        }

        /// <summary>
        /// Duplicates the time slot shown on the clicked button.
        /// </summary>
        private void btnCopyTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo wtsld = (sender as Button).DataContext as WrapTimeSlotInfo;
            if (wtsld == null) return;

            this._duplicate_timeslot(wtsld);
        }

        /// <summary>
        /// The copy is named "{display name} {localized duplicate suffix}". The dialog opens in
        /// Modify mode with no list of existing names. On OK, the worker adds the copy and
        /// duplicates the source's slides into it.
        /// </summary>
        private void _duplicate_timeslot(WrapTimeSlotInfo wtslSrc)
        {
            TimeSlotInfo tslSrc = wtslSrc.Content;
            WrapTimeSlotInfo wtsldDuplicated = new WrapTimeSlotInfo(tslSrc.Duplicate());
            wtsldDuplicated.Name = string.Format(
                "{0} {1}",
                wtslSrc.DisplayName,
                ManagerService.LangManager.Text("Header.AppendString.Duplicate", true));

            TimeSlotSettingDialog dlg = new TimeSlotSettingDialog(null);
            dlg.Owner = Application.Current.MainWindow;
            dlg.InitInfo(wtsldDuplicated, TimeSlotSettingDialog.EditMode.Modify);
            if (false == dlg.ShowDialog())
            {
                return;
            }

            // Uses the dialog's returned Info rather than the local wrapper, so edits made in the
            // dialog are kept.
            wtsldDuplicated = dlg.Info;

            // fire action
            List<TimeSlotInfo> param = new List<TimeSlotInfo>();
            param.Add(wtsldDuplicated.Content);
            param.Add(tslSrc);

            ParamDuplicate w = new ParamDuplicate();
            w.enumtype = ParamDuplicate.DuplicateType.TimeSlot;
            w.param = param.ToArray();

            bgw_duplicate.RunWorkerAsync(w);

            var cmd = Commands.ShowHideProgressBar;
            if (cmd.CanExecute(true))
            {
                cmd.Execute(true);
            }
        }

        /// <summary>
        /// Clears the time slot selection on each mouse-down; listTimeSlot_SelectionChanged ignores
        /// the resulting null item.
        /// </summary>
        private void listTimeSlot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).SelectedItem = null;
        }

        /// <summary>
        /// Double-clicking edits the selected time slot and makes it current first.
        /// </summary>
        private void listTimeSlot_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapTimeSlotInfo wtsld = (sender as ListBox).SelectedItem as WrapTimeSlotInfo;
            if (wtsld == null) return;

            ManagerService.EditInfoManager.CurrentTimeSlot = wtsld.Content;
            this._editTimeSlot(wtsld);
        }

        /// <summary>
        /// For the default slot, the dialog's ExtraInfo decides the default screen-off setting. If
        /// present, screen-off is enabled and limited to the ExtraInfo begin and end times. If
        /// absent, screen-off is disabled. The DefaultScreenOff object is read, changed and
        /// assigned back so the manager's setter receives it.
        /// </summary>
        private void _editTimeSlot(WrapTimeSlotInfo w)
        {
            TimeSlotSettingDialog dlg = new TimeSlotSettingDialog(null);
            dlg.Owner = Application.Current.MainWindow;
            dlg.InitInfo(w, TimeSlotSettingDialog.EditMode.Modify);
            if (false == dlg.ShowDialog())
            {
                return;
            }

            if (w.Content.IsDefault)
            {
                if (dlg.Info.HasExtraInfo)
                {
                    ManagerService.EditInfoManager.IsEnableDefaultScreenOff = true;
                    TimeSlotInfo tslOff = ManagerService.EditInfoManager.DefaultScreenOff;
                    tslOff.AllTimes = false;
                    tslOff.BeginTime = dlg.Info.ExtraInfo.Content.BeginTime;
                    tslOff.EndTime = dlg.Info.ExtraInfo.Content.EndTime;
                    ManagerService.EditInfoManager.DefaultScreenOff = tslOff;
                }
                else
                {
                    ManagerService.EditInfoManager.IsEnableDefaultScreenOff = false;
                }
            }
            ManagerService.EditInfoManager.UpdateTimeSlot(dlg.Info.Content);
        }

        /// <summary>
        /// Returns the dialog's Info for a time slot with a fresh UUID, created in Create mode, or
        /// null if the dialog was cancelled.
        /// </summary>
        private WrapTimeSlotInfo _create_new_timeslot(List<string> existTimeslotNames)
        {
            WrapTimeSlotInfo wtslNew = new WrapTimeSlotInfo(new TimeSlotInfo(Guid.NewGuid()));

            TimeSlotSettingDialog dlg = new TimeSlotSettingDialog(existTimeslotNames);
            dlg.Owner = Application.Current.MainWindow;
            dlg.InitInfo(wtslNew, TimeSlotSettingDialog.EditMode.Create);
            if (false == dlg.ShowDialog())
            {
                return null;
            }

            return dlg.Info;
        }

        /// <summary>
        /// Raises a synthetic Delete KeyDown event on the list, with a timestamp of 0. Button and
        /// menu deletes therefore share the counting, confirmation and removal in list_KeyDown.
        /// </summary>
        private void _raise_list_keydown_delete(ListBox target)
        {
            KeyEventArgs e = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(target), 0, Key.Delete) { RoutedEvent = Keyboard.KeyDownEvent };
            target.RaiseEvent(e);
        }
        /// <summary>
        /// Handles every Delete key press, whether typed or raised. Marking it handled stops
        /// further routing of the key. The type of SelectedItem decides what is deleted, and all
        /// selected items of that list are collected.
        /// </summary>
        private void list_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete) { return; }
            e.Handled = true;

            ListBox lb = sender as ListBox;

            List<Guid> uuidList = new List<Guid>();
            string title = String.Empty;
            object owner = lb.SelectedItem;
            if (owner is WrapTimeSlotInfo)
            {
                title = ManagerService.LangManager.Text("Header.Schedule.Title", true);
                foreach (WrapTimeSlotInfo act in lb.SelectedItems)
                {
                    // Default time slots are never deleted here. Example: three selected slots
                    // with one default give a count of 2 in the prompt, and the default one stays.
                    if (act.IsDefault) continue;

                    uuidList.Add(act.Content.UUID);
                }
            }
            else if (owner is WrapSlideInfo)
            {
                title = ManagerService.LangManager.Text("Header.Presentation", true);
                foreach (WrapSlideInfo act in lb.SelectedItems)
                {
                    uuidList.Add(act.Content.UUID);
                }
            }
            else if (owner is WrapInteractivityInfo)
            {
                title = ManagerService.LangManager.Text("Header.EventTrigger", true);
                foreach (WrapInteractivityInfo act in lb.SelectedItems)
                {
                    uuidList.Add(act.Content.UUID);
                }
            }

            // Nothing is asked or removed when no deletable item was collected.
            if (uuidList.Count <= 0) return;
            if (!this._confirm_delete_item(uuidList.Count, title)) return;
            if (owner is WrapTimeSlotInfo)
            {
                ManagerService.EditInfoManager.RemoveTimeSlot(uuidList);
            }
            else if (owner is WrapSlideInfo)
            {
                ManagerService.EditInfoManager.RemoveSlide(uuidList);
            }
            else if (owner is WrapInteractivityInfo)
            {
                ManagerService.EditInfoManager.RemoveInteractivity(uuidList);
            }
        }

        /// <summary>
        /// Fills the count into the localized warning and returns true only when the user answers
        /// Yes.
        /// </summary>
        private bool _confirm_delete_item(int count, string title)
        {
            MessageBoxButton mbb = System.Windows.MessageBoxButton.YesNo;
            string info = String.Format(ManagerService.LangManager.Text("Text.Warning.DeleteItem", true), count);
            return (MessageBoxResult.Yes == ZennoLix.Panda.Controls.MessageBox.Show(info, title, mbb, MessageBoxImage.None));
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Menu items are matched by comparing their header with the current localized strings.
        /// Duplicate needs exactly one selected slot and room for another. Option needs exactly one
        /// selected slot. Delete needs at least one selected slot that is not a default one.
        /// </summary>
        private void TimeSlot_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu cm = (sender as FrameworkElement).ContextMenu;
            if (cm == null)
            {
                return;
            }

            foreach (MenuItem item in cm.Items)
            {
                String header = item.Header as String;
                if (header == ManagerService.LangManager.Text("Header.Menu.Duplicate", true))
                {
                    if (1 == listTimeSlot.SelectedItems.Count && this.btnAddTimeSlot.IsEnabled)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Option", true))
                {
                    if (1 == listTimeSlot.SelectedItems.Count)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Delete", true))
                {
                    // has user created timeslot ||
                    // before emit delete should check user defined timeslot count
                    int cnt = 0;
                    foreach (var temp in listTimeSlot.SelectedItems)
                    {
                        if (!(temp as WrapTimeSlotInfo).IsDefault)
                        {
                            ++cnt;
                        }
                    }
                    if (cnt > 0)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Copy and Option are visible only for a single selection in the inner list that holds the
        /// entry. Paste is visible only while the copy buffer holds something.
        /// </summary>
        private void InteractivityItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // try get parent
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;

            ContextMenu cm = fe.ContextMenu;
            if (cm == null) return;

            ListBox parentListbox = this._find_parent<ListBox>(fe);
            if (parentListbox == null) return;

            foreach (MenuItem item in cm.Items)
            {
                String header = item.Header as String;
                if (header == ManagerService.LangManager.Text("Header.Menu.Copy", true))
                {
                    item.Visibility = (1 == parentListbox.SelectedItems.Count) ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Paste", true))
                {
                    item.Visibility = (this.InteractivityToBeCopied != null) ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Option", true))
                {
                    item.Visibility = (1 == parentListbox.SelectedItems.Count) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Enables or disables, rather than hides, Paste on the panel's own menu, depending on
        /// whether the buffer holds an entry.
        /// </summary>
        private void pnlInteractivity_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // try get parent
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;

            ContextMenu cm = fe.ContextMenu;
            if (cm == null) return;

            foreach (MenuItem item in cm.Items)
            {
                String header = item.Header as String;
                if (header == ManagerService.LangManager.Text("Header.Menu.Paste", true))
                {
                    item.IsEnabled = (this.InteractivityToBeCopied != null);
                }
            }
        }

        /// <summary>
        /// Duplicates the currently selected time slot.
        /// </summary>
        private void MenuItemTimeSlotCopy_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo wtsld = listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (wtsld == null) return;

            this._duplicate_timeslot(wtsld);
        }

        /// <summary>
        /// Makes the selected time slot current, then opens its settings.
        /// </summary>
        private void MenuItemTimeSlotEdit_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo wtsld = listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (wtsld == null) return;

            ManagerService.EditInfoManager.CurrentTimeSlot = wtsld.Content;
            this._editTimeSlot(wtsld);
        }

        /// <summary>
        /// Deletes the selected time slots through the Delete key path.
        /// </summary>
        private void MenuItemTimeSlotDelete_Click(object sender, RoutedEventArgs e)
        {
            this._raise_list_keydown_delete(listTimeSlot);
        }

        /// <summary>
        /// Rebuilds the submenu each time it opens, so enabled targets reflect the current
        /// selection and slide counts.
        /// </summary>
        private void MenuItemSlideCopy_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;

            // regenerate items
            this._generate_copyMenuItems(item.Items);
        }

        #endregion

        #region VisualTree Query
        /// <summary>
        /// Recursively climbs the visual tree from the parent of child and returns the nearest
        /// ancestor of type T. child itself is never returned, and null comes back at the root.
        /// Only visual parents are followed.
        /// </summary>
        private T _find_parent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return _find_parent<T>(parentObject);
            }
        }
        #endregion
    }
}
