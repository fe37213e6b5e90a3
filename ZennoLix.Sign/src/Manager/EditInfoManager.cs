/*
 * Keeps the editor's current selection inside a playlist as three ids (time slot, slide, activity)
 * and offers add, remove, move, duplicate and update operations on that tree, raising change
 * events after them. Selection changes cascade downward: a new time slot resets and then picks its
 * first slide, and a new slide picks its default activity. Each change of the current activity
 * works out the current presentation and its neighbours and queues memory-mode messages, which a
 * background thread applies, sending the current presentation through a priority queue. A second
 * background thread pops presentations from a grouped preparation stack, which the selection
 * events refill, and parses those not yet loaded. Startup starts both threads and hooks the
 * preload handlers to the selection events; Close stops the threads and unhooks the handlers.
 */
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using ZennoLix.Utility;
using ZennoLix.Sign.Manager;
using System.IO;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Used as one shared instance through GetInstance. All selection state, both message queues
    /// and the preparation stack live in instance fields, which the calling code and the two worker
    /// threads read.
    /// </summary>
    public class EditInfoManager
    {
        /// <summary>
        /// Category reported by CurrentPresentType: Slide for a default activity, Interactivity for
        /// an interactivity, ScreenOff for a default activity holding the shared screen-off
        /// presentation, and None when no activity resolves.
        /// </summary>
        public enum PresentationType { None, Slide, Interactivity, ScreenOff };

        #region Singleton
        static private EditInfoManager s_Instance = null;
        /// <summary>
        /// Creates the instance lazily on the first call; later calls return the same object.
        /// </summary>
        static public EditInfoManager GetInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new EditInfoManager();
            }

            return s_Instance;
        }
        #endregion

        #region internal addMessage handling

        /// <summary>
        /// Pending add request set by SetAddMode; null means no request, which AddMode reports as
        /// None.
        /// </summary>
        Manager.Utility.ParamToBeAdded _contentTobeAdd;
        System.Threading.Thread _threadMsg;

        /// <summary>
        /// Loop flag the message thread checks on each pass; Close clears it and then waits for the
        /// thread to finish.
        /// </summary>
        bool _bRunMsgThread = true;
        /// <summary>
        /// Memory-mode messages for presentations leaving or entering the neighbourhood of the
        /// current one; the message thread takes at most one of these per pass.
        /// </summary>
        ConcurrentQueue<IInternalMessage> _queueInternalMsgNormal = new ConcurrentQueue<IInternalMessage>();
        /// <summary>
        /// Messages that must run ahead of the normal queue, such as restoring the current
        /// presentation to Normal or releasing an outgoing playlist's presentations; the message
        /// thread drains this queue before each normal message.
        /// </summary>
        ConcurrentQueue<IInternalMessage> _queueInternalMsgPriority = new ConcurrentQueue<IInternalMessage>();

        /// <summary>
        /// Unit of work run on the message thread; the loop does not read the return value.
        /// </summary>
        private interface IInternalMessage
        {
            bool DoInternalMessage();
        }

        /// <summary>
        /// Asks the worker thread to switch one presentation to a memory mode. The loop disposes
        /// each message after running it, and _update_memmode_map also disposes entries it replaces
        /// before they are queued.
        /// </summary>
        private class ChangeMemModeParam : IInternalMessage, IDisposable
        {
            #region member

            private Presentation _presentation;
            private ZennoLix.Sign.Model.Presentation.MemoryMode _mode;
            #endregion

            #region property
            private Presentation PresentationObject
            {
                get { return _presentation; }
                set { _presentation = value; }
            }
            private ZennoLix.Sign.Model.Presentation.MemoryMode MemMode
            {
                get { return _mode; }
                set { _mode = value; }
            }
            #endregion

            #region IInternalMessage

            /// <summary>
            /// Skips screen-off presentations, so the shared screen-off object's memory mode is not
            /// touched; returns true in every case.
            /// </summary>
            public bool DoInternalMessage()
            {
                if (PresentationObject != null &&
                    !PresentationObject.IsScreenOff)
                {
                    PresentationObject.UsingMemoryMode = MemMode;
                }
                return true;
            }
            #endregion

            #region IDispose
            /// <summary>
            /// Drops the presentation reference, so a disposed message that runs later changes
            /// nothing.
            /// </summary>
            public void Dispose()
            {
                PresentationObject = null;
            }
            #endregion


            // constructor
            public ChangeMemModeParam(Presentation p,
                                      ZennoLix.Sign.Model.Presentation.MemoryMode mode)
            {
                PresentationObject = p;
                MemMode = mode;
            }
        }
        #endregion

        #region preload

        /// <summary>
        /// Loop flag for the preparation thread, cleared by Close.
        /// </summary>
        bool _bRunPrepareThread = true;
        System.Threading.Thread _threadPrepare;

        /// <summary>
        /// Presentations waiting to be parsed, grouped by PrepareStackType so that each change
        /// handler can clear and refill only its own group.
        /// </summary>
        PresentationPreparationStack _stackToPrepare = new PresentationPreparationStack();
        /// <summary>
        /// Number of neighbours on each side of the current presentation that
        /// _current_presentation_changed queues; with 1 it queues the previous one and the next
        /// one.
        /// </summary>
        private const int PRELOAD_COUNT = 1;

        #endregion

        #region event

        /// <summary>
        /// Selection events raised by the public setters; Startup hooks the preload handlers to all
        /// four of them.
        /// </summary>
        public event EventHandler CurrentTimeSlotChanged;
        public event EventHandler CurrentSlideChanged;
        public event EventHandler CurrentInteractivityChanged;
        public event EventHandler CurrentPresentationChanged;

        /// <summary>
        /// List-change events raised after time slots, slides or interactivities are added, removed
        /// or updated.
        /// </summary>
        public event EventHandler TimeSlotsChanged;
        public event EventHandler SlidesChanged;
        public event EventHandler InteractivitiesChanged;

        public event EventHandler PlaylistUpdated;    /* not the playlist, but some file update */

        #endregion

        #region member

        /// <summary>
        /// Playlist under edit; while it is null, every internal iterator yields an empty list.
        /// </summary>
        Playlist _playlist = null;

        // selected info

        Guid _idTimeSlot = Guid.Empty;
        /// <summary>
        /// Current selection as ids. The private id setters cascade: a new time slot id clears the
        /// slide id, and a new slide id clears the activity id.
        /// </summary>
        Guid _idSlide = Guid.Empty;
        Guid _idActivity = Guid.Empty;

        /// <summary>
        /// Id and metadata of the element being edited, always replaced together through
        /// SetCurrEditElement.
        /// </summary>
        String _strCurrEditElementID = string.Empty;
        Object _objCurrEditElementMetaData = null;

        /// <summary>
        /// Screen-off template built lazily by DefaultScreenOff while the playlist has no default
        /// screen-off slot; _clear_prev_playlist resets it.
        /// </summary>
        TimeSlotSetting _defaultScreenOff = null;

        #endregion

        #region property

        public event EventHandler CurrEditElementChanged;

        public String CurrEditElementID
        {
            get { return _strCurrEditElementID; }
        }

        public Object CurrEditElementMetaData
        {
            get { return _objCurrEditElementMetaData; }
        }

        /// <summary>
        /// Only a changed id replaces the metadata: the old metadata is disposed if it implements
        /// IDisposable, and then CurrEditElementChanged fires. Passing the same id with new
        /// metadata keeps the stored metadata and raises nothing.
        /// </summary>
        public void SetCurrEditElement(String id, Object metadata)
        {
            if (CurrEditElementID != id)
            {
                _strCurrEditElementID = id;
                if (_objCurrEditElementMetaData is IDisposable)
                {
                    (_objCurrEditElementMetaData as IDisposable).Dispose();
                }
                _objCurrEditElementMetaData = metadata;

                if (CurrEditElementChanged != null)
                    CurrEditElementChanged.Invoke(this, new EventArgs());
            }
        }
        #endregion

        #region method for mode change
        /// <summary>
        /// Mode None clears the pending request; any other mode stores the mode with its parameter
        /// and replaces any earlier request.
        /// </summary>
        public void SetAddMode(Utility.EnumAddMode mode, object param)
        {
            if (mode == Utility.EnumAddMode.None)
            {
                // set to none
                _contentTobeAdd = null;
            }
            else
            {
                _contentTobeAdd = new Utility.ParamToBeAdded(mode, param);
            }
        }

        #endregion

        #region property for mode change

        /// <summary>
        /// Reads through the pending request, falling back to None here and to null in AddParam
        /// after SetAddMode has cleared it.
        /// </summary>
        public Utility.EnumAddMode AddMode
        {
            get
            {
                if (_contentTobeAdd == null)
                    return EnumAddMode.None;

                return _contentTobeAdd.Mode;
            }
        }

        public object AddParam
        {
            get
            {
                if (_contentTobeAdd != null)
                    return _contentTobeAdd.Param;

                return null;
            }
        }
        #endregion

        #region property/method - playlist
        public Playlist CurrentPlaylist
        {
            get
            {
                if (_playlist != null)
                    return _playlist;
                return null;
            }
            // Assigning the same playlist instance does nothing.
            private set
            {
                if (_playlist != value)
                {
                    // Runs while _playlist still points at the outgoing playlist, because it walks
                    // that playlist's presentations to queue them as Frugal.
                    _clear_prev_playlist();

                    if (value == null)
                    {
                        // Clearing the selection before dropping the playlist lets the id setters
                        // release the old activity's presentations while they can still be found.
                        CurrentTimeSlot = null;
                        _playlist = null;
                    }
                    else
                    {
                        _playlist = value;

                        // Queues every presentation of the new playlist for background parsing.
                        // Selecting the first time slot afterwards raises CurrentTimeSlotChanged,
                        // whose handler also fills the Timeslot group once Startup has hooked it.
                        _prepare_presentations_in_playlist();

                        // set to first time slot defaultly
                        TimeSlotSetting firstTimeSlotSetting = null;
                        if (_playlist != null && _playlist.Content != null)
                        {
                            firstTimeSlotSetting = _playlist.Content.GetChild(0) as TimeSlotSetting;
                        }

                        if (firstTimeSlotSetting != null)
                        {
                            var info = new TimeSlotInfo(firstTimeSlotSetting);
                            // The setting carries no screen-off flag, so each TimeSlotInfo built
                            // in this class is flagged by scanning its slides for a screen-off
                            // presentation.
                            info.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(firstTimeSlotSetting);

                            CurrentTimeSlot = info;
                        }
                        else
                        {
                            CurrentTimeSlot = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guid.Empty clears the playlist and returns true. An id that PlaylistManager cannot
        /// resolve returns false and leaves the current playlist and selection unchanged.
        /// </summary>
        public bool SetCurrentPlaylistID(Guid playlistID)
        {
            if (playlistID == Guid.Empty)
            {
                CurrentPlaylist = null;
                return true;
            }

            Playlist playlist = PlaylistManager.GetInstance().GetCompletePlaylist(playlistID);
            if (playlist != null)
            {
                CurrentPlaylist = playlist;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refills only the Playlist group of the preparation stack; the other groups keep their
        /// contents.
        /// </summary>
        public void _prepare_presentations_in_playlist()
        {
            _stackToPrepare.Clear(PrepareStackType.Playlist);
            foreach (Presentation p in _get_all_presentation_of_current_playlist())
            {
                _stackToPrepare.Push(PrepareStackType.Playlist, p);
            }
        }

        /// <summary>
        /// Walks time slots, slides and activities, each in reverse, so slots T1 [S1: a, b] and T2
        /// [S2: c] give the list c, b, a. Pushed in that order, a last-in-first-out Pop hands back
        /// a first. Activities whose content is not a Presentation are skipped.
        /// </summary>
        private IEnumerable<Presentation> _get_all_presentation_of_current_playlist()
        {
            var presentations = new List<Presentation>();
            foreach (TimeSlotSetting tsl in TimeSlotSettings.Reverse())
            {
                foreach (SlideSetting sld in _get_all_slidesetting_object(tsl).Reverse())
                {
                    foreach (Decorator act in _get_all_activity_setting_object(sld).Reverse())
                    {
                        if (act != null && act.Content is Presentation)
                        {
                            presentations.Add(act.Content as Presentation);
                        }
                    }
                }
            }
            return presentations;
        }

        #endregion

        #region property/method - time slot

        /// <summary>
        /// Built fresh on each read from the current id, so every read returns a new TimeSlotInfo.
        /// It is null when the id is empty or no longer in the playlist.
        /// </summary>
        public TimeSlotInfo CurrentTimeSlot
        {
            get
            {
                TimeSlotSetting curentTslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                if (curentTslSetting != null)
                {
                    TimeSlotInfo currentTsl = new TimeSlotInfo(curentTslSetting);
                    currentTsl.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(curentTslSetting);

                    return currentTsl;
                }
                return null;
            }
            set
            {
                // Compares by UUID, so assigning another info for the same slot does nothing and
                // raises no events.
                var newValue = value == null ? Guid.Empty : value.UUID;
                if (newValue == CurrentTimeSlotID)
                    return;

                // Clearing the slide first releases the current activity's presentations while the
                // old time slot is still selected.
                if (newValue == Guid.Empty)
                    CurrentSlide = null;

                // The id setter also clears the slide id, which clears the activity id, so
                // assigning the first slide below is not skipped as unchanged.
                CurrentTimeSlotID = newValue;

                SlideSetting firstSlideSetting = null;
                if (CurrentTimeSlotID != Guid.Empty)
                {
                    TimeSlotSetting setting = _get_timeslotsetting_object(CurrentTimeSlotID);
                    if (setting != null && setting.Content != null)
                    {
                        firstSlideSetting = setting.Content.GetChild(0) as SlideSetting;
                    }
                }


                // The time slot and slide-list events fire before the first slide is selected, so
                // their handlers see the new slot with no slide yet. The CurrentSlide assignment
                // then raises the slide, interactivity and presentation events.
                if (CurrentTimeSlotChanged != null)
                    CurrentTimeSlotChanged.Invoke(this, new EventArgs());
                if (SlidesChanged != null)
                    SlidesChanged.Invoke(this, new EventArgs());

                if (firstSlideSetting != null)
                {
                    CurrentSlide = new SlideInfo(firstSlideSetting);
                }
                else
                {
                    CurrentSlide = null;
                }
            }
        }

        /// <summary>
        /// Only cascades: it resets the slide id, and through it the activity id, but raises no
        /// events. ReloadCurrentPlaylist and ChangeCurrentPresentationToValid use it to move the
        /// selection without the public event cascade.
        /// </summary>
        private Guid CurrentTimeSlotID { get { return _idTimeSlot; } set { if (_idTimeSlot.Equals(value)) return; CurrentSlideID = Guid.Empty; _idTimeSlot = value; } }

        #endregion

        #region property/method - slide

        public SlideInfo CurrentSlide
        {
            get
            {

                // Resolves the slide only inside the current time slot, so a slide id from another
                // slot reads as null here.
                TimeSlotSetting currentTsl = _get_timeslotsetting_object(CurrentTimeSlotID);
                SlideSetting curentSldSetting = _get_slidesetting_object(CurrentSlideID, currentTsl);
                if (curentSldSetting != null)
                {
                    return new SlideInfo(curentSldSetting);
                }
                return null;
            }

            set
            {
                var newValue = value == null ? Guid.Empty : value.UUID;
                if (newValue == CurrentSlideID)
                    return;

                // set/reset the activity
                if (newValue == Guid.Empty)
                    CurrentActivityID = Guid.Empty;


                CurrentSlideID = newValue;

                if (CurrentSlideID != Guid.Empty)
                {
                    // The slide is looked up across the whole playlist, not only in the current
                    // time slot. Its default activity becomes current, or no activity when the
                    // slide has none.
                    DefaultActivitySetting defaultActivity = _get_slidesetting_object(CurrentSlideID).DefaultActivity;
                    if (defaultActivity != null)
                    {
                        CurrentActivityID = defaultActivity.UUID;
                    }
                    else
                    {
                        CurrentActivityID = Guid.Empty;
                    }
                }


                // These three events fire in this order for every real change, including a change
                // to null.
                if (CurrentSlideChanged != null)
                    CurrentSlideChanged.Invoke(this, new EventArgs());
                if (CurrentInteractivityChanged != null)
                    CurrentInteractivityChanged.Invoke(this, new EventArgs());
                if (CurrentPresentationChanged != null)
                    CurrentPresentationChanged.Invoke(this, new EventArgs());

            }
        }

        /// <summary>
        /// Clearing the activity id first runs the memory-mode update for the old activity while
        /// the old slide is still current.
        /// </summary>
        private Guid CurrentSlideID { get { return _idSlide; } set { if (_idSlide.Equals(value)) return; CurrentActivityID = Guid.Empty; _idSlide = value; } }

        #endregion

        #region property/method - interactivity

        public InteractivityInfo CurrentInteractivity
        {
            get
            {
                // Null, a default activity or an unknown id all read as null; only an
                // InteractivitySetting is wrapped.
                if (_get_activity_setting_object(CurrentActivityID) is InteractivitySetting)
                {
                    InteractivitySetting interactivity = (InteractivitySetting)_get_activity_setting_object(CurrentActivityID);
                    return new InteractivityInfo(interactivity);
                }
                return null;
            }
            set
            {
                // actid and sldid start as the current time slot id and slide id. The lookup below
                // overwrites them with the target's owners; the second out value, a time slot id,
                // lands in actid.
                var newValue = value == null ? Guid.Empty : value.UUID;
                var actid = CurrentTimeSlotID;
                var sldid = CurrentSlideID;
                if (newValue != Guid.Empty)
                {
                    // The interactivity may sit on any slide of any time slot. A missing id or a
                    // default activity is ignored, and no events are raised.
                    var act = _get_activity_setting_object(value.UUID, out sldid, out actid);
                    if (act == null)
                        return;

                    if (!(act is InteractivitySetting))
                        return;

                }
                else
                {
                    // Clearing the interactivity falls back to the current slide's default
                    // activity, so null selects the slide's main content rather than no activity.
                    var sld = _get_slidesetting_object(CurrentSlideID);
                    if (sld != null && sld.DefaultActivity != null)
                    {
                        newValue = sld.DefaultActivity.UUID;
                    }
                }

                // An unchanged activity raises no events; this also covers null when the default
                // activity is already current.
                if (CurrentActivityID == newValue)
                    return;

                // The time slot and slide change through the private id setters. Selecting an
                // interactivity on another slide therefore moves the selection without
                // CurrentTimeSlotChanged or CurrentSlideChanged; only the interactivity and
                // presentation events fire.
                if (actid != CurrentTimeSlotID)
                    CurrentTimeSlotID = actid;
                if (sldid != CurrentSlideID)
                    CurrentSlideID = sldid;
                CurrentActivityID = newValue;


                if (CurrentInteractivityChanged != null)
                    CurrentInteractivityChanged.Invoke(this, new EventArgs());
                if (CurrentPresentationChanged != null)
                    CurrentPresentationChanged.Invoke(this, new EventArgs());
            }
        }



        /// <summary>
        /// Returns the sorted InteractivityIndex values of the slide's button-mode interactivities,
        /// for example [1, 3, 4]. Duplicates are kept. An unknown slide gives an empty list.
        /// </summary>
        public ReadOnlyCollection<int> InteractivityIndexInUse(SlideInfo slide)
        {
            var indexInUse = new List<int>();

            var sldSetting = _get_slidesetting_object(slide.UUID);
            if (sldSetting != null)
            {
                foreach (var d in Component.GetComponentList<Decorator>(sldSetting.Content))
                {
                    if (d is InteractivitySetting)
                    {
                        InteractivitySetting act =d as InteractivitySetting;
                        if (act.Mode == InteractivityMode.BUTTON)
                        {
                            indexInUse.Add(act.InteractivityIndex);
                        }
                    }
                }
                indexInUse.Sort();
            }

            return indexInUse.AsReadOnly();
        }
        #endregion

        #region property/method - presentation

        /// <summary>
        /// Presentations the current activity cycles through. With a default activity, these are
        /// the default-activity presentations of the slides in the current time slot, in slide
        /// order. With an interactivity, they are those of the current slide's interactivities. The
        /// list is empty when no activity is current, and _update_memmode_map takes neighbours from
        /// it.
        /// </summary>
        public ReadOnlyCollection<Model.Presentation> Presentations
        {
            get
            {
                var presentations = new List<Presentation>();

                var activity = _get_activity_setting_object(CurrentActivityID);
                if (activity != null)
                {
                    if (activity is DefaultActivitySetting)
                    {
                        var t = _get_timeslotsetting_object(CurrentTimeSlotID);
                        foreach (var s in _get_all_slidesetting_object(t))
                        {
                            var act = s.DefaultActivity;
                            // Slides whose default activity holds no Presentation are skipped, so
                            // list positions can differ from slide positions.
                            if (act.Content is Presentation)
                            {
                                presentations.Add(act.Content as Presentation);
                            }
                        }
                    }
                    else if (activity is InteractivitySetting)
                    {
                        var slideInfo = this.CurrentSlide;
                        foreach (var actinfo in slideInfo.Interactivity)
                        {
                            var act = _get_activity_setting_object(actinfo.UUID) as InteractivitySetting;
                            if (act != null)
                            {
                                if (act.Content is Presentation)
                                {
                                    presentations.Add(act.Content as Presentation);
                                }

                            }
                        }
                    }
                }
                return presentations.AsReadOnly();
            }
        }

        /// <summary>
        /// Screen-off is detected by reference equality with the shared Presentation.ScreenOff
        /// instance.
        /// </summary>
        public PresentationType CurrentPresentType
        {
            get
            {
                var activity = _get_activity_setting_object(CurrentActivityID);

                if (activity is DefaultActivitySetting)
                    return (activity.Content as Presentation) == Presentation.ScreenOff ? PresentationType.ScreenOff : PresentationType.Slide;
                else if (activity is InteractivitySetting)
                    return PresentationType.Interactivity;
                return PresentationType.None;
            }
        }

        /// <summary>
        /// The current activity's content cast to Presentation; null for no activity or for
        /// non-Presentation content.
        /// </summary>
        public Presentation CurrentPresentation
        {
            get
            {
                Decorator obj = _get_activity_setting_object(CurrentActivityID);
                if (obj != null)
                {
                    return obj.Content as Presentation;
                }
                return null;
            }
        }

        /// <summary>
        /// Each change queues memory-mode messages: presentations around the old activity become
        /// Frugal, those around the new one become Normal, and the new current presentation goes to
        /// the priority queue.
        /// </summary>
        private Guid CurrentActivityID
        {
            get { return _idActivity; }
            set
            {
                if (_idActivity.Equals(value))
                    return;

                //  change the memory mode
                // release the memory of presentation (if exists) which is
                //      NOT in list consists of previous/next one and current one

                Dictionary<Guid, ChangeMemModeParam> dicMemModeChange = new Dictionary<Guid, ChangeMemModeParam>();
                // The map is keyed by presentation UUID, so where the old and new neighbourhoods
                // overlap, the Normal entries written second replace the Frugal ones. Example: old
                // {A, B, C} and new {B, C, D} leave A Frugal and B, C and D Normal.
                if (!_idActivity.Equals(Guid.Empty))
                {
                    // for the previous one
                    _update_memmode_map(ref dicMemModeChange, Model.Presentation.MemoryMode.Frugal);
                }

                // The id must change between the two _update_memmode_map calls, because both read
                // the neighbourhood through CurrentActivityID.
                _idActivity = value;

                if (!_idActivity.Equals(Guid.Empty))
                {
                    // for current one
                    _update_memmode_map(ref dicMemModeChange, Model.Presentation.MemoryMode.Normal);
                }

                // current presentation should not be released 
                var currentpresentation = this.CurrentPresentation;
                // The current presentation is taken out of the normal batch and sent through the
                // priority queue, so the worker sets it to Normal ahead of the queued neighbour
                // messages.
                if (currentpresentation != null)
                {
                    Guid id = currentpresentation.UUID;
                    if (dicMemModeChange.ContainsKey(id))
                    {
                        dicMemModeChange.Remove(id);
                    }

                    // put this to the top
                    _queueInternalMsgPriority.Enqueue(new ChangeMemModeParam(currentpresentation, ZennoLix.Sign.Model.Presentation.MemoryMode.Normal));
                }



                // put the message into the queue

                foreach (var pair in dicMemModeChange)
                {
                    // Dictionary enumeration order is not defined, so the neighbour messages have
                    // no fixed order among themselves.
                    _queueInternalMsgNormal.Enqueue(pair.Value);
                }
            }
        }


        /// <summary>
        /// Adds or replaces entries for the current presentation and its wrap-around neighbours in
        /// Presentations. For three presentations with the current one at index 0, previous is (0 -
        /// 1 + 3) % 3 = 2 and next is (0 + 1 + 3) % 3 = 1. With one presentation, both neighbours
        /// are the current one, and Distinct leaves a single entry. A replaced entry is disposed
        /// before it is overwritten.
        /// </summary>
        void _update_memmode_map(ref Dictionary<Guid, ChangeMemModeParam> dicMode,
                                 ZennoLix.Sign.Model.Presentation.MemoryMode mode)
        {
            var listPre = new List<Presentation>();

            //  previous one and next one
            var listPresentations = this.Presentations;
            int iCountPresentations = listPresentations.Count;
            var currentpresentation = this.CurrentPresentation;
            int iidx = listPresentations.IndexOf(currentpresentation);
            // When the current presentation is not in the list, no neighbours are added; the
            // presentation itself is still added below if it is not null.
            if (iidx >= 0)
            {
                var previous_presentation = listPresentations[(iidx - 1 + iCountPresentations) % iCountPresentations];
                var next_presentation = listPresentations[(iidx + 1 + iCountPresentations) % iCountPresentations];

                if (previous_presentation != null)
                {
                    listPre.Add(previous_presentation);
                }
                if (next_presentation != null)
                {
                    listPre.Add(next_presentation);
                }
            }


            //  current one
            if (currentpresentation != null)
            {
                listPre.Add(currentpresentation);
            }


            foreach (var p in listPre.Distinct())
            {
                if (dicMode.ContainsKey(p.UUID))
                {
                    dicMode[p.UUID].Dispose();
                }
                dicMode[p.UUID] = new ChangeMemModeParam(p, mode);
            }
        }

        #endregion

        /// <summary>
        /// Scans the playlist in order and selects the first activity that holds a non-screen-off
        /// presentation, setting the three ids directly. Only the interactivity and presentation
        /// events fire. When nothing qualifies, the selection stays as it was and no event fires.
        /// </summary>
        public void ChangeCurrentPresentationToValid()
        {
            foreach (var tslsetting in TimeSlotSettings)
            {
                foreach (var sldsetting in _get_all_slidesetting_object(tslsetting))
                {
                    foreach (var actsetting in _get_all_activity_setting_object(sldsetting))
                    {
                        var p = actsetting.Content as Presentation;
                        if (p != null && !p.IsScreenOff)
                        {
                            // Order matters here: each id setter clears the ids below it, so the
                            // slide and activity ids must be set after their parents.
                            this.CurrentTimeSlotID = tslsetting.UUID;
                            this.CurrentSlideID = sldsetting.UUID;
                            this.CurrentActivityID = actsetting.UUID;

                            if (CurrentInteractivityChanged != null)
                                CurrentInteractivityChanged.Invoke(this, new EventArgs());
                            if (CurrentPresentationChanged != null)
                                CurrentPresentationChanged.Invoke(this, new EventArgs());
                            return;
                        }
                    }
                }
            }
        }

        #region property/method private - task

        /// <summary>
        /// Message loop: drains the priority queue, runs at most one normal message, then sleeps
        /// 100 ms when both queues are empty and 1 ms otherwise. Failed dequeues on a non-empty
        /// priority queue count toward a limit of 10, which ends the inner loop after ten misses.
        /// </summary>
        private void _run()
        {
            while (_bRunMsgThread)
            {
                int dummyCount = 0;
                IInternalMessage msg;
                // handle priority message first
                while (_queueInternalMsgPriority.IsEmpty == false && dummyCount < 10)
                {
                    if (_queueInternalMsgPriority.TryDequeue(out msg))
                    {
                        msg.DoInternalMessage();
                        // Each message is disposed after it runs, which drops its presentation
                        // reference.
                        if (msg is IDisposable)
                            (msg as IDisposable).Dispose();
                    }
                    else
                    {
                        dummyCount++;
                    }
                }

                // check the non-priority queue
                if (_queueInternalMsgNormal.TryDequeue(out msg))
                {
                    msg.DoInternalMessage();
                    if (msg is IDisposable)
                        (msg as IDisposable).Dispose();
                }

                // nothing to do, sleep a lit bit
                if ((_queueInternalMsgNormal.IsEmpty && _queueInternalMsgPriority.IsEmpty))
                    System.Threading.Thread.Sleep(100);
                else
                    System.Threading.Thread.Sleep(1);
            }
        }


        /// <summary>
        /// Waits 5 seconds before the first pop, then loops: an empty pop sleeps 50 ms, loaded or
        /// screen-off presentations are skipped, and others are parsed through PresentationParser.
        /// </summary>
        private void _run_prepare()
        {
            System.Threading.Thread.Sleep(5000);
            while (_bRunPrepareThread)
            {
                Presentation p = _stackToPrepare.Pop() as Presentation;
                if (p == null)
                {
                    System.Threading.Thread.Sleep(50);
                    continue;
                }

                if (p.IsLoaded || p.IsScreenOff)
                    continue;

                using (PresentationParser parser = new PresentationParser())
                {
                    // The parser receives p by ref and may replace it, so the check below uses
                    // whatever p the parser leaves.
                    parser.PreparePresentation(ref p);
                }

                // check
                try
                {
                    // A parsed presentation that the current playlist does not observe is sent
                    // back to Frugal. A NullReferenceException from this check is swallowed, so
                    // the thread keeps running.
                    if (!p.Observers.Contains(CurrentPlaylist))
                    {
                        // free
                        _queueInternalMsgNormal.Enqueue(
                            new ChangeMemModeParam(
                                p,
                                Model.Presentation.MemoryMode.Frugal));
                    }
                }
                catch (NullReferenceException e)
                { }
            }
        }

        /// <summary>
        /// Refills the Presentation group with neighbours from _next_presentation, farthest first,
        /// so the nearest pair is pushed last. With PRELOAD_COUNT 1 it pushes the previous
        /// presentation and then the next one. Startup hooks this handler to both the presentation
        /// and interactivity change events.
        /// </summary>
        private void _current_presentation_changed(object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Presentation);
            for (int i = PRELOAD_COUNT; i > 0; i--)
            {
                Presentation prev = _next_presentation(-1 * i);
                if (prev != null)
                {
                    _stackToPrepare.Push(PrepareStackType.Presentation, prev);
                }

                Presentation next = _next_presentation(i);
                if (next != null)
                {
                    _stackToPrepare.Push(PrepareStackType.Presentation, next);
                }
            }
        }

        /// <summary>
        /// Refills the Slide group with every Presentation on the current slide, pushed in reverse
        /// order of the slide's activities.
        /// </summary>
        private void _current_slide_changed(object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Slide);

            foreach (Decorator act in ActivitySettings.Reverse())
            {
                if (act != null && act.Content is Presentation)
                {
                    _stackToPrepare.Push(PrepareStackType.Slide, act.Content as Presentation);
                }
            }
        }

        /// <summary>
        /// Refills the Timeslot group with the presentations of every slide in the current time
        /// slot, walking slides and activities in reverse as
        /// _get_all_presentation_of_current_playlist does.
        /// </summary>
        private void _current_timeslot_changed(object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Timeslot);

            foreach (SlideSetting sld in SlideSettings.Reverse())
            {
                foreach (Decorator act in _get_all_activity_setting_object(sld).Reverse())
                {
                    if (act != null && act.Content is Presentation)
                    {
                        _stackToPrepare.Push(PrepareStackType.Timeslot, act.Content as Presentation);
                    }
                }
            }
        }
        #endregion

        #region method private - global

        /// <summary>
        /// Requires a current playlist. Calls UpdateFileModifyTime and RemoveInvalidFile on it and
        /// raises PlaylistUpdated when the returned sequence is non-empty; that sequence is counted
        /// here and then returned to the caller.
        /// </summary>
        public IEnumerable<string> CheckCurrentPlaylist()
        {
            CurrentPlaylist.UpdateFileModifyTime();
            var filesInvalid = CurrentPlaylist.RemoveInvalidFile();
            if (filesInvalid.Count() > 0 &&
                PlaylistUpdated != null)
            {
                this.PlaylistUpdated.Invoke(this, new EventArgs());
            }
            return filesInvalid;
        }



        /// <summary>
        /// Reloads the same playlist object and reselects its first time slot, that slot's first
        /// slide and that slide's default activity through the private id setters, so no selection
        /// events are raised. The order matters, because Slides reads the time slot id set just
        /// before it.
        /// </summary>
        public void ReloadCurrentPlaylist()
        {
            if (_playlist == null)
                return;

            // reload
            _clear_prev_playlist();
            // Load runs after _clear_prev_playlist, so the presentations about to be replaced are
            // queued as Frugal and the preparation groups are emptied first.
            _playlist.Load(true);

            if (TimeSlots.Count > 0)
                CurrentTimeSlotID = TimeSlots[0].UUID;
            else
                CurrentTimeSlotID = Guid.Empty;

            if (Slides.Count > 0)
                CurrentSlideID = Slides[0].UUID;
            else
                CurrentSlideID = Guid.Empty;

            var sld = _get_slidesetting_object(CurrentSlideID);
            if (sld != null)
            {
                var act = sld.DefaultActivity;
                if (act != null)
                    CurrentActivityID = act.UUID;
                else
                    CurrentActivityID = Guid.Empty;
            }
            else
            {
                CurrentActivityID = Guid.Empty;
            }
        }

        /// <summary>
        /// Starts the message thread and the preparation thread, each only if not yet running, and
        /// spins until each reports alive. It then hooks the preload handlers to the selection
        /// events and queues the first presentations of up to six playlists. Both are background
        /// threads, so they do not keep the process alive.
        /// </summary>
        public void Startup()
        {
            if (_threadMsg == null)
            {
                this._bRunMsgThread = true;
                _threadMsg = new System.Threading.Thread(new System.Threading.ThreadStart(_run));
                _threadMsg.IsBackground = true;
                _threadMsg.Name = "EditInfoManager.Task";
                _threadMsg.Start();

                do
                {
                } while (_threadMsg.IsAlive == false);
            }


            if (_threadPrepare == null)
            {
                this._bRunPrepareThread = true;
                _threadPrepare = new System.Threading.Thread(new System.Threading.ThreadStart(_run_prepare));
                _threadPrepare.IsBackground = true;
                _threadPrepare.Name = "EditInfoManager.Prepare";
                _threadPrepare.Start();

                do
                {
                } while (_threadPrepare.IsAlive == false);
            }

            // The interactivity event uses the same handler as the presentation event, so either
            // change rebuilds the Presentation group; when both fire, it is rebuilt twice.
            CurrentPresentationChanged += new System.EventHandler(_current_presentation_changed);
            CurrentInteractivityChanged += new System.EventHandler(_current_presentation_changed);
            CurrentSlideChanged += new System.EventHandler(_current_slide_changed);
            CurrentTimeSlotChanged += new System.EventHandler(_current_timeslot_changed);


            _prepare_first_presentation_of_playlists();
        }


        /// <summary>
        /// Clears both loop flags and spins until each thread has exited. The preparation thread
        /// may be in its initial 5-second sleep or in a parse, so this can block that long.
        /// Unsubscribing with new delegates works because delegates compare equal by target and
        /// method.
        /// </summary>
        public void Close()
        {
            this._bRunMsgThread = false;
            if (_threadMsg != null)
            {
                do
                {
                } while (_threadMsg.IsAlive);
                _threadMsg = null;
            }

            this._bRunPrepareThread = false;
            if (_threadPrepare != null)
            {
                do
                {
                } while (_threadPrepare.IsAlive);
                _threadPrepare = null;
            }

            CurrentPresentationChanged -= new System.EventHandler(_current_presentation_changed);
            CurrentInteractivityChanged -= new System.EventHandler(_current_presentation_changed);
            CurrentSlideChanged -= new System.EventHandler(_current_slide_changed);
            CurrentTimeSlotChanged -= new System.EventHandler(_current_timeslot_changed);
        }

        #endregion


        #region method - TimeSlot
        /// <summary>
        /// The new setting takes the info's UUID, so the info can find it later. Returns false when
        /// there is no playlist, and TimeSlotsChanged fires only when the playlist accepts the
        /// slot.
        /// </summary>
        public bool AddTimeSlot(TimeSlotInfo t)
        {
            if (this.CurrentPlaylist == null)
                return false;

            TimeSlotSetting newsetting = new TimeSlotSetting(t.UUID);
            _update_timeslotsetting_data(newsetting, t);

            var r = this.CurrentPlaylist.AddTimeSlot(newsetting);
            if (r && this.TimeSlotsChanged != null)
            {
                this.TimeSlotsChanged.Invoke(this, new EventArgs());
            }
            return r;
        }


        /// <summary>
        /// Wraps the id in a one-item list for the batch overload.
        /// </summary>
        public bool RemoveTimeSlot(Guid timeslotid)
        {
            var ids = new List<Guid>();
            ids.Add(timeslotid);

            return RemoveTimeSlot(ids);
        }

        /// <summary>
        /// For each known id, removes the slot's slides first so their presentations are released,
        /// clears the selection if the slot is current, and then removes the slot; unknown ids are
        /// skipped. Returns true if any removal succeeded, and in that case raises TimeSlotsChanged
        /// once.
        /// </summary>
        public bool RemoveTimeSlot(IEnumerable<Guid> timeslotids)
        {
            if (this.CurrentPlaylist == null)
                return false;

            bool r = false;
            foreach (var id in timeslotids)
            {
                TimeSlotSetting setting = _get_timeslotsetting_object(id);
                if (setting != null)
                {
                    // delete all slides
                    foreach (var sld in _get_all_slidesetting_object(setting))
                    {
                        _remove_slide(sld.UUID, setting);
                    }

                    if (id.Equals(CurrentTimeSlotID))
                    {
                        CurrentTimeSlot = null;
                    }

                    r |= this.CurrentPlaylist.RemoveTimeSlot(setting);
                }
            }

            if (r && this.TimeSlotsChanged != null)
            {
                this.TimeSlotsChanged.Invoke(this, new EventArgs());
            }
            return r;
        }


        /// <summary>
        /// Copies the info onto the existing setting, which can also replace its slides with a
        /// screen-off slide. An unknown UUID does nothing and raises no event.
        /// </summary>
        public void UpdateTimeSlot(TimeSlotInfo t)
        {
            TimeSlotSetting setting = _get_timeslotsetting_object(t.UUID);
            if (setting != null)
            {
                _update_timeslotsetting_data(setting, t);

                if (this.TimeSlotsChanged != null)
                {
                    this.TimeSlotsChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Snapshot of the playlist's time slots in order, each with IsScreenOff computed from its
        /// slides.
        /// </summary>
        public ReadOnlyCollection<TimeSlotInfo> TimeSlots
        {
            get
            {
                var tsls = new List<Sign.Manager.Utility.TimeSlotInfo>();

                foreach (var t in TimeSlotSettings)
                {
                    TimeSlotInfo info = new TimeSlotInfo(t);
                    info.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(t);
                    tsls.Add(info);
                }

                return tsls.AsReadOnly();
            }
        }

        #endregion

        #region method/property - slide

        #region method for slide

        /// <summary>
        /// Adds to the current time slot. With no time slot selected, _add_slide fails, and false
        /// is returned without an event.
        /// </summary>
        public bool AddSlide(SlideInfo s)
        {
            if (this.CurrentPlaylist == null)
                return false;

            var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
            bool r = _add_slide(s, tslsetting);

            if (r && this.SlidesChanged != null)
                this.SlidesChanged.Invoke(this, new EventArgs());

            return r;
        }

        /// <summary>
        /// Moves a slide of the current time slot to the given index. The result is that of the
        /// content's Move, and SlidesChanged fires only on success.
        /// </summary>
        public bool MoveSlide(Guid sldID, int index)
        {
            if (this.CurrentPlaylist == null)
                return false;

            var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
            bool r = _move_slide(sldID, tslsetting, index);

            if (r && this.SlidesChanged != null)
                this.SlidesChanged.Invoke(this, new EventArgs());


            return r;
        }

        /// <summary>
        /// Checks the input before moving anything: it must have the same count as the current
        /// slides and contain every current slide id. For current [A, B, C], input [A, A, C] has
        /// the right count but lacks B, so false is returned and nothing moves. An order equal to
        /// the current one returns true without moving or raising events.
        /// </summary>
        public bool ReorderSlide(IEnumerable<Guid> neworder)
        {
            var listInputOrder = neworder.ToList();
            ReadOnlyCollection<SlideSetting> originalSlideSettings = SlideSettings;
            if (listInputOrder.Count != originalSlideSettings.Count)
                return false;

            bool hasOrderChanged = false;
            foreach (var sld in originalSlideSettings)
            {
                int idx1 = originalSlideSettings.IndexOf(sld);
                int idx2 = listInputOrder.IndexOf(sld.UUID);
                if (-1 == idx2)
                    return false;

                if (idx2 != idx1)
                    hasOrderChanged = true;

            }
            bool r = true;

            if (hasOrderChanged)
            {
                var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                // Each slide is moved to its index in the new order, in list sequence. r stays
                // true only if every move succeeds, and SlidesChanged fires only then.
                foreach (Guid g in listInputOrder)
                {
                    r &= _move_slide(g, tslsetting, listInputOrder.IndexOf(g));
                }

                if (r && this.SlidesChanged != null)
                    this.SlidesChanged.Invoke(this, new EventArgs());
            }

            return r;
        }

        public bool RemoveSlide(Guid slideid)
        {
            var ids = new List<Guid>();
            ids.Add(slideid);

            return RemoveSlide(ids);
        }

        /// <summary>
        /// Slides are looked up only in the current time slot. A current slide is deselected before
        /// removal, so its activity is released while it can still be found.
        /// </summary>
        public bool RemoveSlide(IEnumerable<Guid> slidesid)
        {
            if (this.CurrentPlaylist == null)
                return false;

            var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);

            bool r = false;
            foreach (Guid id in slidesid)
            {
                if (id.Equals(CurrentSlideID))
                {
                    CurrentSlide = null;
                }
                r |= _remove_slide(id, tslsetting);
            }

            if (r && this.SlidesChanged != null)
                this.SlidesChanged.Invoke(this, new EventArgs());

            return r;
        }

        /// <summary>
        /// Only the duration is copied; the slide is found anywhere in the playlist.
        /// </summary>
        public void UpdateSlide(SlideInfo s)
        {
            SlideSetting setting = _get_slidesetting_object(s);

            if (setting != null)
            {
                _update_slidesetting_data(setting, s);

                if (this.SlidesChanged != null)
                    this.SlidesChanged.Invoke(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// Snapshot of the current time slot's slides; empty when no time slot is selected.
        /// </summary>
        public ReadOnlyCollection<SlideInfo> Slides
        {
            get
            {
                var slds = new List<SlideInfo>();
                foreach (var t in SlideSettings)
                {
                    slds.Add(new SlideInfo(t));
                }
                return slds.AsReadOnly();
            }
        }


        #endregion

        #region method/property - interactivity

        /// <summary>
        /// Adds to the current slide. Siblings are synced to the new item's button effect when it
        /// is a button.
        /// </summary>
        public bool AddInteractivity(InteractivityInfo actinfo)
        {
            bool r = false;
            var sldsetting = _get_slidesetting_object(CurrentSlideID);
            if (sldsetting != null)
            {
                r = _add_interactivity(actinfo, sldsetting);
                if (r)
                {
                    // The setting just added is looked up again by UUID so that its button effect
                    // can be spread to sibling buttons.
                    InteractivitySetting act = _get_activity_setting_object(sldsetting, actinfo.UUID) as InteractivitySetting;
                    _update_interactivity_button_effect_to_siblings(sldsetting, act);

                    // invoke event
                    if (this.InteractivitiesChanged != null)
                    {
                        this.InteractivitiesChanged.Invoke(this, new EventArgs());
                    }
                }
            }
            return r;
        }


        public bool RemoveInteractivity(Guid actid)
        {
            var ids = new List<Guid>();
            ids.Add(actid);

            return RemoveInteractivity(ids);
        }

        /// <summary>
        /// Works on the current slide only. When the current activity is among those removed, the
        /// selection first moves to the slide's default activity, which requires a current slide
        /// that has a default activity. InteractivitiesChanged and CurrentPresentationChanged fire
        /// once when any removal succeeded.
        /// </summary>
        public bool RemoveInteractivity(IEnumerable<Guid> actids)
        {
            var sldsetting = _get_slidesetting_object(CurrentSlideID);

            bool r = false;
            foreach (Guid id in actids)
            {
                if (id.Equals(CurrentActivityID))
                {
                    // reset the current interactivity
                    CurrentActivityID = sldsetting.DefaultActivity.UUID;
                }
                r |= _remove_interactivity(id, sldsetting);
            }

            if (r)
            {
                // invoke event
                if (this.InteractivitiesChanged != null)
                {
                    this.InteractivitiesChanged.Invoke(this, new EventArgs());
                }

                if (CurrentPresentationChanged != null)
                    CurrentPresentationChanged.Invoke(this, new EventArgs());
            }


            return r;
        }


        /// <summary>
        /// Finds the interactivity anywhere in the playlist; the second out value is the owning
        /// time slot id, held here in actid. If any of the three parts is missing, the update stops
        /// without an event.
        /// </summary>
        public void UpdateInteractivity(InteractivityInfo actinfo)
        {
            Guid sldid, actid;
            var actsetting = _get_activity_setting_object(actinfo.UUID, out sldid, out actid) as InteractivitySetting;
            var tslsetting = _get_timeslotsetting_object(actid);
            var sldsetting = _get_slidesetting_object(sldid, tslsetting);
            if (tslsetting == null || sldsetting == null || actsetting == null)
                return;

            _update_interactivity_data(actsetting, actinfo);
            _update_interactivity_button_effect_to_siblings(sldsetting, actsetting);

            // invoke event
            if (this.InteractivitiesChanged != null)
            {
                this.InteractivitiesChanged.Invoke(this, new EventArgs());
            }
        }

        #endregion

        #region method about duplication

        /// <summary>
        /// Copies the source interactivity with a duplicated presentation onto the destination
        /// slide, found anywhere in the playlist; the copy takes its fields from actinfoNewSetting.
        /// A source without a presentation adds nothing, yet true is still returned. The event
        /// fires only when the destination is the current slide.
        /// </summary>
        public bool DuplicateInteractivity(InteractivityInfo actinfoSrc, InteractivityInfo actinfoNewSetting, SlideInfo sldinfo)
        {
            var dstsldsetting = _get_slidesetting_object(sldinfo.UUID);
            var srCactsetting = _get_activity_setting_object(actinfoSrc.UUID) as InteractivitySetting;
            if (dstsldsetting == null || srCactsetting == null)
                return false;

            _duplicate_interactivity(srCactsetting, actinfoNewSetting, dstsldsetting);

            // invoke notification
            if (sldinfo.UUID == CurrentSlideID && this.InteractivitiesChanged != null)
            {
                this.InteractivitiesChanged.Invoke(this, new EventArgs());
            }
            return true;
        }

        #endregion

        #region method about preset content
        /// <summary>
        /// Puts a presentation into the current activity and creates whatever is missing: a default
        /// time slot running weekly on all seven days, a slide in it, and a default activity on
        /// that slide. The activity's previous presentation is released through
        /// _replace_act_content.
        /// </summary>
        public void AddPresentation(Model.Presentation p)
        {
            if (CurrentPlaylist == null)
                return;

            if (CurrentSlide == null)
            {
                // timeslot or slide doesn't exist, create one

                // timeslot
                if (CurrentTimeSlot == null)
                {
                    // AddTimeSlot reuses this template's UUID for the setting it adds, so
                    // CurrentTimeSlot can select that setting by UUID right after.
                    TimeSlotSetting tsl = new TimeSlotSetting();
                    tsl.IsDefault = true;
                    tsl.Name = TimeSlotSetting.STR_DEFAULT;
                    tsl.Mode = TimeSlotMode.Weekly;
                    var dayofweek = new List<DayOfWeek>();
                    foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        dayofweek.Add(d);
                    }
                    tsl.DayOfWeek = dayofweek;

                    var info = new TimeSlotInfo(tsl);
                    info.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(tsl);

                    AddTimeSlot(info);
                    CurrentTimeSlot = info;
                }

                // slide
                var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                var sldinfo = new SlideInfo(new SlideSetting());
                _add_slide(sldinfo, tslsetting);
                // Selecting the new slide also makes its default activity current, so the
                // empty-activity branch below runs only when no default activity was found.
                CurrentSlide = sldinfo;
            }

            if (Guid.Empty == CurrentActivityID)
            {
                // assigned to default activity
                var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                var sldsetting = _get_slidesetting_object(CurrentSlideID, tslsetting);

                // A missing default activity is created, attached to the playlist and added to the
                // slide's content before it is selected.
                var defaultactivity = sldsetting.DefaultActivity;
                if (defaultactivity == null)
                {
                    defaultactivity = new DefaultActivitySetting();
                    defaultactivity.Attach(this.CurrentPlaylist);

                    sldsetting.Content.Add(defaultactivity);
                }

                this.CurrentActivityID = defaultactivity.UUID;
            }


            var act = _get_activity_setting_object(CurrentActivityID);
            _replace_act_content(act, p);
        }

        #endregion  method about preset content

        #region method about duplication - slides

        /// <summary>
        /// Appends a copy of each source slide to the destination time slot: a new slide, its
        /// default presentation duplicated, and each interactivity duplicated under a fresh id. A
        /// screen-off destination receives no slides, yet the call still returns true. Copying any
        /// interactivity switches the destination's trigger on; this method never switches it off.
        /// </summary>
        public bool DuplicateSlides(IEnumerable<SlideInfo> slides, TimeSlotInfo tslinfo)
        {
            var tslDest = _get_timeslotsetting_object(tslinfo.UUID);
            if (tslDest == null)
                return false;

            // if any interactivity added, the trigger should be enable
            bool bFlagEnableTrigger = tslDest.EnableTrigger;

            foreach (var sldinfo in slides)
            {
                // Checked per item but depends only on the destination, so a screen-off
                // destination skips every slide.
                if (tslinfo.IsScreenOff)
                    continue;

                // the slide
                SlideInfo newSldInfo = new SlideInfo();
                _add_slide(newSldInfo, tslDest);

                // the activity
                var sldSrc = _get_slidesetting_object(sldinfo);
                var sldSetting = _get_slidesetting_object(newSldInfo.UUID, tslDest);
                foreach (Decorator a in _get_all_activity_setting_object(sldSrc))
                {
                    if (a is DefaultActivitySetting)
                    {
                        _duplicate_default_activity(a as DefaultActivitySetting, sldSetting);
                    }
                    else
                    {
                        bFlagEnableTrigger = true;
                        _duplicate_interactivity(a as InteractivitySetting, null, sldSetting);
                    }
                }
            }

            tslDest.EnableTrigger = bFlagEnableTrigger;

            if (tslinfo.UUID.Equals(CurrentTimeSlotID) &&
                this.SlidesChanged != null)
            {
                this.SlidesChanged.Invoke(this, new EventArgs());
            }
            return true;
        }

        /// <summary>
        /// The source slides are listed before copying begins, so passing the same time slot as
        /// source and destination copies each slide once and does not copy the new ones.
        /// </summary>
        public bool DuplicateSlides(TimeSlotInfo tslinfoDest, TimeSlotInfo tslinfoSrc)
        {
            var tslSrc = _get_timeslotsetting_object(tslinfoSrc.UUID);
            if (tslSrc == null)
                return false;

            var listSrc = new List<SlideInfo>();
            foreach (var s in _get_all_slidesetting_object(tslSrc))
            {
                listSrc.Add(new SlideInfo(s));
            }

            return DuplicateSlides(listSrc, tslinfoDest);
        }


        /// <summary>
        /// A screen-off time slot reports 0 slides; an unknown UUID also gives 0, because the
        /// helper returns an empty list.
        /// </summary>
        public int GetSlideCount(TimeSlotInfo tslinfo)
        {
            if (tslinfo.IsScreenOff)
                return 0;

            var tsl = _get_timeslotsetting_object(tslinfo.UUID);
            return _get_all_slidesetting_object(tsl).Count;
        }

        #endregion

        #region method/property about defaultscreenoff

        /// <summary>
        /// Returns the playlist's default screen-off slot, meaning a default slot containing a
        /// screen-off slide, if there is one; otherwise returns a cached template that is not part
        /// of the playlist.
        /// </summary>
        public TimeSlotInfo DefaultScreenOff
        {
            get
            {
                foreach (var t in TimeSlotSettings)
                {
                    if (_is_default_screenoff(t))
                    {
                        TimeSlotInfo info = new TimeSlotInfo(t);
                        info.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(t);

                        return info;
                    }
                }

                // not in the playlist
                // return a default one
                if (_defaultScreenOff == null)
                {
                    // The template runs weekly on all days and keeps the default begin and end
                    // times, passing false where _update_timeslotsetting_data passes
                    // info.AllTimes.
                    _defaultScreenOff = new TimeSlotSetting();
                    _defaultScreenOff.IsDefault = true;
                    _defaultScreenOff.Name = TimeSlotSetting.STR_DEFAULT_SCREENOFF;
                    _defaultScreenOff.ActTimes = new struActTimes(false, _defaultScreenOff.ActTimes.BeginTime, _defaultScreenOff.ActTimes.EndTime);
                    _defaultScreenOff.Mode = TimeSlotMode.Weekly;
                    var dayofweek = new List<DayOfWeek>();
                    foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        dayofweek.Add(d);
                    }
                    _defaultScreenOff.DayOfWeek = dayofweek;

                    var sld = new SlideSetting();
                    // The template's content is the slide itself rather than a Composite of
                    // slides; _is_screenoff accepts both shapes.
                    sld.Content = new Composite();
                    {
                        sld.Content.Add(new DefaultActivitySetting());
                        // Neither the slide nor the screen-off presentation is attached to the
                        // playlist; _replace_act_content does not attach a screen-off
                        // presentation.
                        _replace_act_content(sld.DefaultActivity, ZennoLix.Sign.Model.Presentation.ScreenOff);
                    }
                    _defaultScreenOff.Content = sld;
                }

                var newOne = new TimeSlotInfo(this._defaultScreenOff);
                newOne.IsScreenOff = TimeSlotType.ScreenOff == _get_timeslotinfo_type(this._defaultScreenOff);

                return newOne;
            }

            // Writes only into the playlist's own default screen-off slot. While only the template
            // exists, its UUID is not found, and the value is dropped.
            set
            {
                var oldOne = _get_timeslotsetting_object(DefaultScreenOff.UUID);
                if (oldOne != null)
                {
                    _update_timeslotsetting_data(oldOne, value);
                }
            }
        }

        public bool IsEnableDefaultScreenOff
        {
            get
            {
                foreach (var t in this.TimeSlotSettings)
                {
                    if (_is_default_screenoff(t))
                        return true;
                }
                return false;
            }

            // Enabling adds a copy of DefaultScreenOff through AddTimeSlot. The new setting starts
            // without slides, so _update_timeslotsetting_data sees IsScreenOff on a non-screen-off
            // setting and gives it one screen-off slide. Disabling removes the playlist's slot by
            // UUID.
            set
            {
                if (IsEnableDefaultScreenOff != value)
                {
                    if (value)
                    {
                        AddTimeSlot(DefaultScreenOff);
                    }
                    else
                    {
                        RemoveTimeSlot(DefaultScreenOff.UUID);
                    }
                }

            }
        }
        #endregion

        #region method about trigger
        /// <summary>
        /// Switching the trigger off deletes every interactivity in the time slot; a current
        /// interactivity first hands the selection to its slide's default activity, or to no
        /// activity. InteractivitiesChanged fires only if something was removed. Switching the
        /// trigger on changes only the flag.
        /// </summary>
        public void EnableTrigger(TimeSlotInfo info, bool enable)
        {
            var tsl = _get_timeslotsetting_object(info.UUID);
            if (tsl == null)
                return;

            if (tsl.EnableTrigger == enable)
                return;

            tsl.EnableTrigger = enable;
            if (!tsl.EnableTrigger)
            {
                bool invokeFlag = false;
                foreach (var sld in _get_all_slidesetting_object(tsl))
                {
                    foreach (var act in _get_all_activity_setting_object(sld))
                    {
                        if (act is InteractivitySetting)
                        {
                            // if current act, change to default
                            if (act.UUID == CurrentActivityID)
                            {
                                if (sld.DefaultActivity != null)
                                {
                                    CurrentActivityID = sld.DefaultActivity.UUID;
                                }
                                else
                                {
                                    CurrentActivityID = Guid.Empty;
                                }
                            }

                            invokeFlag |= _remove_interactivity(act.UUID, sld);
                        }
                    }
                }

                if (this.InteractivitiesChanged != null)
                {
                    if (invokeFlag)
                        InteractivitiesChanged.Invoke(this, new EventArgs());
                }
            }
        }


        #endregion method about trigger

        #region method about presentation switching

        /// <summary>
        /// Moves the selection by one step with wrap-around, as _switch_presentation describes.
        /// </summary>
        public void ChangeToNextPresentation()
        {
            _switch_presentation(+1);
        }
        public void ChangeToPrevPresentation()
        {
            _switch_presentation(-1);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Drops the cached screen-off template, clears every preparation group except
        /// All_Playlist, and queues each presentation of the current playlist as Frugal on the
        /// priority queue. Both callers run it while _playlist still holds the outgoing content.
        /// </summary>
        private void _clear_prev_playlist()
        {
            _defaultScreenOff = null;

            //  reset preload queue
            foreach (PrepareStackType type in Enum.GetValues(typeof(PrepareStackType)))
            {
                if (type != PrepareStackType.All_Playlist)
                    _stackToPrepare.Clear(type);
            }

            foreach (Presentation p in _get_all_presentation_of_current_playlist())
            {
                _queueInternalMsgPriority.Enqueue(new ChangeMemModeParam(p, ZennoLix.Sign.Model.Presentation.MemoryMode.Frugal));
            }
        }

        /// <summary>
        /// Pushes the first presentation of each local playlist, oldest modify time first, into the
        /// All_Playlist group. The counter starts at 1 and is checked after each push, so the loop
        /// stops after 6 presentations. Playlists whose first presentation is null, or whose lookup
        /// throws a NullReferenceException, do not count.
        /// </summary>
        private void _prepare_first_presentation_of_playlists()
        {
            int iNum = 6;
            int iNumOfFirstPresentation_In_All_Playlist = 1;

            foreach (var p in PlaylistManager.GetInstance().AllPlaylist.OrderBy(a => a.ModifyTimeUtc))
            {
                // Cloud proxies are skipped; every other playlist is cast to Playlist.
                if (p is CloudPlaylistProxy)
                    continue;

                Presentation first = null;
                try
                {
                    first = ((Sign.Model.Playlist)p).GetFirstPresentation();
                }
                catch (NullReferenceException e)
                { }
                if (first != null)
                {
                    this._stackToPrepare.Push(PrepareStackType.All_Playlist, first);

                    if (++iNumOfFirstPresentation_In_All_Playlist > iNum)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// With a default activity, moves to the slide at the wrapped offset in the current time
        /// slot; with an interactivity, moves to the wrapped interactivity on the current slide.
        /// For 3 slides with the current one at index 2 and offset +1, (2 + 3 + 1) % 3 = 0, the
        /// first slide. An unresolved current item gives index -1, so +1 lands on index 0. The
        /// public setters raise their usual events.
        /// </summary>
        void _switch_presentation(int offset)
        {
            var activity = _get_activity_setting_object(CurrentActivityID);
            if (activity is DefaultActivitySetting)
            {
                // change to prev/next slide
                ReadOnlyCollection<SlideInfo> allslides = this.Slides;
                int idx = allslides.IndexOf(allslides.FirstOrDefault(s => s.UUID == CurrentSlideID));
                var dst = allslides[(idx + allslides.Count + offset) % allslides.Count];
                this.CurrentSlide = dst;
            }
            else if (activity is InteractivitySetting)
            {
                var allInteractivity = this.CurrentSlide.Interactivity;
                int idx = allInteractivity.IndexOf(allInteractivity.FirstOrDefault(a => a.UUID == CurrentActivityID));
                var dst = allInteractivity[(idx + allInteractivity.Count + offset) % allInteractivity.Count];
                this.CurrentInteractivity = dst;
            }
        }

        /// <summary>
        /// Uses the same wrap-around as _switch_presentation but only returns the target's
        /// presentation, without changing the selection. Returns null when no activity is current
        /// or the target's content is not a Presentation.
        /// </summary>
        private Presentation _next_presentation(int offset)
        {
            var p = default(Presentation);

            var activity = _get_activity_setting_object(CurrentActivityID);
            if (activity is DefaultActivitySetting)
            {
                // change to prev/next slide
                ReadOnlyCollection<SlideInfo> allslides = this.Slides;
                int currIdx = allslides.IndexOf(allslides.FirstOrDefault(s => s.UUID == CurrentSlideID));
                var dst = allslides[(currIdx + allslides.Count + offset) % allslides.Count];
                p = _get_slidesetting_object(dst).DefaultActivity.Content as Presentation;
            }
            else if (activity is InteractivitySetting)
            {
                var allInteractivity = this.CurrentSlide.Interactivity;
                int idx = allInteractivity.IndexOf(allInteractivity.FirstOrDefault(a => a.UUID == CurrentActivityID));
                var dst = allInteractivity[(idx + allInteractivity.Count + offset) % allInteractivity.Count];
                p = _get_activity_setting_object(dst.UUID).Content as Presentation;
            }

            return p;
        }

        /// <summary>
        /// A slot counts as the default screen-off slot when it is flagged default and any of its
        /// slides shows a screen-off presentation.
        /// </summary>
        bool _is_default_screenoff(TimeSlotSetting t)
        {
            return t.IsDefault && _is_screenoff(t.Content);
        }

        /// <summary>
        /// Recurses into Composite children and returns true at the first SlideSetting whose
        /// default activity holds a screen-off presentation; any other component, or null, gives
        /// false.
        /// </summary>
        bool _is_screenoff(Model.Component obj)
        {
            if (obj is Composite)
            {
                for (int i = 0; i < obj.ChildCount; i++)
                {
                    if (_is_screenoff(obj.GetChild(i)))
                        return true;
                }
            }
            else if (obj is SlideSetting)
            {
                DefaultActivitySetting act = (obj as SlideSetting).DefaultActivity;
                if (act != null)
                {
                    var p = act.Content as Presentation;
                    if (p != null && p.IsScreenOff)
                        return true;
                }
            }

            return false;
        }

        #region iterator - internal

        /// <summary>
        /// New list on each call, in the playlist's child order; empty when there is no playlist or
        /// no content.
        /// </summary>
        ReadOnlyCollection<TimeSlotSetting> TimeSlotSettings
        {
            get
            {
                List<TimeSlotSetting> tsls = new List<TimeSlotSetting>();
                if (CurrentPlaylist != null && CurrentPlaylist.Content != null)
                {
                    for (int i = 0; i < CurrentPlaylist.Content.ChildCount; i++)
                        tsls.Add(CurrentPlaylist.Content.GetChild(i) as TimeSlotSetting);
                }

                return tsls.AsReadOnly();
            }
        }

        /// <summary>
        /// The current time slot's slides in child order; empty when no time slot is selected.
        /// </summary>
        ReadOnlyCollection<SlideSetting> SlideSettings
        {
            get
            {
                List<SlideSetting> slds = new List<SlideSetting>();
                var tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                if (tslsetting != null && tslsetting.Content != null)
                {
                    for (int i = 0; i < tslsetting.Content.ChildCount; i++)
                        slds.Add(tslsetting.Content.GetChild(i) as SlideSetting);
                }

                return slds.AsReadOnly();
            }
        }

        /// <summary>
        /// Activities of the current slide, with the slide found anywhere in the playlist and its
        /// activities collected with Component.GetComponentList.
        /// </summary>
        ReadOnlyCollection<Decorator> ActivitySettings
        {
            get
            {
                List<Decorator> activities = new List<Decorator>();
                SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID);
                if (sldsetting != null)
                {
                    activities = Component.GetComponentList<Model.Decorator>(sldsetting.Content);
                }
                return activities.AsReadOnly();
            }
        }
        #endregion

        #region internal for search - time slot
        /// <summary>
        /// Linear search over the playlist's time slots; returns null for an unknown id.
        /// </summary>
        TimeSlotSetting _get_timeslotsetting_object(Guid id)
        {
            foreach (var t in this.TimeSlotSettings)
            {
                if (t.UUID.Equals(id))
                {
                    return t;
                }
            }
            return null;
        }
        #endregion

        #region internal for search - slide
        /// <summary>
        /// Searches a single time slot; a null slot gives an empty list and therefore null.
        /// </summary>
        SlideSetting _get_slidesetting_object(Guid id, TimeSlotSetting tsl)
        {
            foreach (SlideSetting s in _get_all_slidesetting_object(tsl))
            {
                if (s.UUID.Equals(id))
                    return s;
            }

            return null;
        }

        SlideSetting _get_slidesetting_object(SlideInfo sldinfo)
        {
            return _get_slidesetting_object(sldinfo.UUID);
        }

        /// <summary>
        /// Searches every time slot in order and returns the first match.
        /// </summary>
        SlideSetting _get_slidesetting_object(Guid idsld)
        {
            foreach (TimeSlotSetting t in this.TimeSlotSettings)
            {
                SlideSetting sld = _get_slidesetting_object(idsld, t);
                if (sld != null)
                    return sld;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty read-only list for a null slot or missing content, so callers can
        /// iterate without checks.
        /// </summary>
        ReadOnlyCollection<SlideSetting> _get_all_slidesetting_object(TimeSlotSetting tsl)
        {
            if (tsl == null || tsl.Content == null)
                return (new List<SlideSetting>()).AsReadOnly();

            return Component.GetComponentList<Sign.Model.SlideSetting>(tsl.Content).AsReadOnly();
        }
        #endregion

        #region internal for search - activity
        ReadOnlyCollection<Decorator> _get_all_activity_setting_object(SlideSetting sld)
        {
            if (sld == null || sld.Content == null)
                return (new List<Decorator>()).AsReadOnly();

            return Component.GetComponentList<Decorator>(sld.Content).AsReadOnly();
        }

        /// <summary>
        /// Scans only the slide's direct content children; Guid.Empty, a null slide or missing
        /// content give null.
        /// </summary>
        Decorator _get_activity_setting_object(SlideSetting sld, Guid id)
        {
            if (id == Guid.Empty)
                return null;

            if (sld == null)
                return null;

            if (sld.Content == null)
                return null;

            for (int i = 0; i < sld.Content.ChildCount; i++)
            {
                Decorator act = sld.Content.GetChild(i) as Decorator;
                if (act.UUID.Equals(id))
                    return act;
            }
            return null;
        }

        Decorator _get_activity_setting_object(Guid id)
        {
            Guid idsld = Guid.Empty, idtsl = Guid.Empty;
            return _get_activity_setting_object(id, out idsld, out idtsl);
        }

        /// <summary>
        /// Tries the current slide first and, on a hit, reports the current slide id and time slot
        /// id. Otherwise it scans every slot and slide and reports the owner's ids. Both out values
        /// stay Guid.Empty when nothing is found.
        /// </summary>
        Decorator _get_activity_setting_object(Guid id,
                                               out Guid sldID,
                                               out Guid tslID)
        {
            sldID = Guid.Empty;
            tslID = Guid.Empty;

            if (id == Guid.Empty)
            {
                return null;
            }

            Decorator Target = null;
            // first search the current slide
            var p_sld = _get_slidesetting_object(CurrentSlideID);
            Target = _get_activity_setting_object(p_sld, id);

            // if cann't find a target
            // search all slides one by one
            if (Target == null)
            {
                foreach (TimeSlotSetting t in this.TimeSlotSettings)
                {
                    foreach (SlideSetting sld in _get_all_slidesetting_object(t))
                    {
                        Decorator act_target = _get_activity_setting_object(sld, id);
                        if (act_target != null)
                        {
                            // find
                            Target = act_target;
                            sldID = sld.UUID;
                            tslID = t.UUID;
                            break;
                        }
                    }
                }
            }
            else
            {
                sldID = CurrentSlideID;
                tslID = CurrentTimeSlotID;
            }
            return Target;
        }

        #endregion

        #region internal for update data - time slot

        /// <summary>
        /// Copies the info's fields onto the setting. Only the day list or date range that matches
        /// the schedule mode is written, so switching a slot to Monthly leaves its old weekly days
        /// in place.
        /// </summary>
        private void _update_timeslotsetting_data(
            TimeSlotSetting newTimeSlotSetting,
            TimeSlotInfo info)
        {
            newTimeSlotSetting.IsDefault = info.IsDefault;
            newTimeSlotSetting.Name = info.Name;
            newTimeSlotSetting.Mode = info.ScheduleType;
            newTimeSlotSetting.ActTimes = new struActTimes(info.AllTimes, info.BeginTime, info.EndTime);
            switch (newTimeSlotSetting.Mode)
            {
                case TimeSlotMode.Weekly:
                    newTimeSlotSetting.DayOfWeek = info.WorkWDay;
                    break;
                case TimeSlotMode.Monthly:
                    newTimeSlotSetting.DayOfMonth = info.WorkMDay;
                    break;
                case TimeSlotMode.SpecificDay:
                    newTimeSlotSetting.ActDates = new struActDates(info.BeginDate, info.EndDate);
                    break;
                default:
                    break;
            }

            TimeSlotType t = _get_timeslotinfo_type(newTimeSlotSetting);
            // When the info asks for screen-off and the setting is not screen-off yet, all slides
            // are removed and one new slide holding the shared screen-off presentation is added;
            // it is selected if this is the current time slot. The reverse does not happen:
            // clearing IsScreenOff leaves the slides as they are.
            if (info.IsScreenOff && TimeSlotType.ScreenOff != t)
            {
                // remove all slides
                List<Guid> sldRemove = new List<Guid>();
                // The ids are collected first, so slides are not removed while the slide list is
                // being walked.
                foreach (SlideSetting sld in _get_all_slidesetting_object(newTimeSlotSetting))
                {
                    sldRemove.Add(sld.UUID);
                }
                foreach (var s in sldRemove)
                {
                    _remove_slide(s, newTimeSlotSetting);
                }

                // add one
                SlideInfo newone = new SlideInfo();
                if (_add_slide(newone, newTimeSlotSetting))
                {
                    SlideSetting sldSetting = _get_slidesetting_object(newone.UUID, newTimeSlotSetting);
                    if (sldSetting != null && info.IsScreenOff)
                    {
                        _replace_act_content(sldSetting.DefaultActivity,
                                             Presentation.ScreenOff);
                    }

                    if (newTimeSlotSetting.UUID.Equals(CurrentTimeSlotID))
                    {
                        CurrentSlide = newone;
                    }
                }

            }
            // The trigger flag is written last, after any slide replacement.
            newTimeSlotSetting.EnableTrigger = info.EnableTrigger;
        }
        #endregion

        #region internal for update data - slide

        private void _update_slidesetting_data(
            SlideSetting setting,
            SlideInfo info)
        {
            // Duration is the only slide field carried from the info into the setting.
            setting.Duration = info.Duration;
        }
        #endregion

        #region internal for update data - activity

        /// <summary>
        /// Copies every editable field but not the UUID, so the setting keeps its own id.
        /// </summary>
        private void _update_interactivity_data(
            InteractivitySetting setting,
            InteractivityInfo info)
        {
            setting.Name = info.Name;
            setting.Mode = info.Mode;
            setting.InteractivityIndex = info.InteractivityIndex;
            setting.Interruptable = info.Interruptable;
            setting.Behavior = info.Behavior;
            setting.ButtonEffect = info.ButtonEffect;
            setting.ButtonEffectBlinkInterval = info.ButtonEffectBlinkInterval;
            setting.ButtonEffectApplyToAll = info.ButtonEffectApplyToAll;
        }

        /// <summary>
        /// Only button-mode items share the button effect. When actsetting applies to all, the
        /// other button items copy its effect and interval. Otherwise they only clear their
        /// apply-to-all flag and keep their own effect.
        /// </summary>
        private void _update_interactivity_button_effect_to_siblings(
            SlideSetting sldsetting,
            InteractivitySetting actsetting)
        {
            if (actsetting.Mode != InteractivityMode.BUTTON)
                return;

            foreach (var d in _get_all_activity_setting_object(sldsetting))
            {
                // The changed item itself is skipped by reference, and items that are not in
                // button mode keep their effect.
                if (!object.ReferenceEquals(d, actsetting) &&
                    d is InteractivitySetting)
                {
                    InteractivitySetting act = d as InteractivitySetting;
                    if (act.Mode == InteractivityMode.BUTTON)
                    {
                        if (actsetting.ButtonEffectApplyToAll)
                        {
                            act.ButtonEffectApplyToAll = true;
                            act.ButtonEffect = actsetting.ButtonEffect;
                            act.ButtonEffectBlinkInterval = actsetting.ButtonEffectBlinkInterval;
                        }
                        else
                        {
                            act.ButtonEffectApplyToAll = false;
                        }
                    }
                }
            }

        }

        #endregion

        #region internal - copy from template
        /// <summary>
        /// Returns ScreenOff when any slide in the content holds a screen-off presentation, and
        /// Presentation otherwise.
        /// </summary>
        private TimeSlotType _get_timeslotinfo_type(TimeSlotSetting setting)
        {
            var result = TimeSlotType.Presentation;
            if (_is_screenoff(setting.Content))
            {
                result = TimeSlotType.ScreenOff;
            }
            return result;
        }
        #endregion

        #region internal - add remove slide

        /// <summary>
        /// Appends a slide whose new Composite holds one default activity, all attached to the
        /// playlist, and first creates the slot's Composite if it has none. Fails only when the
        /// slot is null.
        /// </summary>
        private bool _add_slide(SlideInfo s, TimeSlotSetting tsl)
        {
            if (tsl == null)
                return false;

            if (tsl.Content == null)
            {
                tsl.Content = new Composite();
                tsl.Content.Attach(this.CurrentPlaylist);
            }

            //  update the duration of the last slide
            if (1 == tsl.Content.ChildCount)
            {
                // 單一 item 一直播放
                var onlySlideInfo = new SlideInfo(tsl.Content.GetChild(0) as SlideSetting);
                if (onlySlideInfo.Duration == DefaultActivitySetting.DUR_NONE)
                    onlySlideInfo.Duration = DefaultActivitySetting.DUR_DEFAULT;
                // UpdateSlide finds the slide by UUID and raises SlidesChanged, so adding a second
                // slide raises that event here as well as in the caller.
                this.UpdateSlide(onlySlideInfo);
            }

            SlideSetting setting = new SlideSetting(s.UUID);
            _update_slidesetting_data(setting, s);

            Composite comp = new Composite();
            comp.Attach(this.CurrentPlaylist);

            DefaultActivitySetting defaultact = new DefaultActivitySetting();
            // Example: adding to an empty slot gives DUR_NONE. Adding to a slot with one slide
            // gives DUR_DEFAULT, and the code above has already raised that first slide's DUR_NONE
            // to DUR_DEFAULT.
            defaultact.Duration = tsl.Content.ChildCount != 0 ? DefaultActivitySetting.DUR_DEFAULT : DefaultActivitySetting.DUR_NONE;
            defaultact.Attach(this.CurrentPlaylist);
            comp.Add(defaultact);

            setting.Content = comp;

            tsl.Content.Add(setting);
            setting.Attach(this.CurrentPlaylist);
            return true;
        }


        /// <summary>
        /// Only slides inside the given time slot can be moved; the meaning of the index is that of
        /// the content's Move.
        /// </summary>
        private bool _move_slide(Guid sldID, TimeSlotSetting tsl, int index)
        {
            if (this.CurrentPlaylist == null || tsl == null)
                return false;

            SlideSetting sldsetting = _get_slidesetting_object(sldID, tsl);
            if (sldsetting != null &&
                tsl.Content != null)
            {
                return tsl.Content.Move(index, sldsetting);
            }
            return false;
        }

        /// <summary>
        /// Detaches the slide, releases its activities' presentations, removes the slide from the
        /// slot and deselects it if it is current. When one slide remains afterwards, that slide's
        /// duration is set back to DUR_NONE, the reverse of what _add_slide does.
        /// </summary>
        private bool _remove_slide(Guid sldID, TimeSlotSetting tsl)
        {
            if (this.CurrentPlaylist == null || tsl == null)
                return false;

            SlideSetting sldsetting = _get_slidesetting_object(sldID, tsl);
            if (sldsetting != null)
            {
                sldsetting.Detach(this.CurrentPlaylist);
                _remove_slide_content(sldsetting);

                if (tsl.Content != null)
                {
                    var r = tsl.Content.Remove(sldsetting);

                    // reset change
                    if (sldID.Equals(CurrentSlideID))
                    {
                        CurrentSlide = null;
                    }

                    //  update the duration of the last slide
                    if (r &&
                        1 == tsl.Content.ChildCount)
                    {
                        var onlySlideInfo = new SlideInfo(tsl.Content.GetChild(0) as SlideSetting);
                        onlySlideInfo.Duration = DefaultActivitySetting.DUR_NONE;
                        this.UpdateSlide(onlySlideInfo);
                    }
                    return r;
                }
            }
            return false;
        }

        /// <summary>
        /// Each activity's presentation is released, then the activity and the content itself are
        /// detached; Content ends up null in both branches.
        /// </summary>
        private void _remove_slide_content(SlideSetting s)
        {
            if (s.Content != null)
            {
                var playlist = this.CurrentPlaylist;
                foreach (Decorator act in Component.GetComponentList<Decorator>(s.Content))
                {
                    _replace_act_content(act, null);
                    act.Detach(playlist);
                }
                s.Content.Detach(playlist);
            }

            s.Content = null;
        }



        #endregion

        #region internal - add remove activity/interactivity
        /// <summary>
        /// Creates the slide's Composite if needed and appends a new interactivity that carries the
        /// info's UUID and fields and is attached to the playlist; fails only for a null slide.
        /// </summary>
        private bool _add_interactivity(InteractivityInfo actinfo, SlideSetting sld)
        {
            if (sld == null)
                return false;

            if (sld.Content == null)
            {
                sld.Content = new Composite();
                sld.Content.Attach(this.CurrentPlaylist);
            }

            InteractivitySetting act = new InteractivitySetting(actinfo.UUID);
            _update_interactivity_data(act, actinfo);
            act.Attach(this.CurrentPlaylist);

            sld.Content.Add(act);
            return true;
        }

        /// <summary>
        /// Detaches the activity and releases its presentation before removing it from the slide's
        /// content. Returns the removal result, or false when the id is not on that slide.
        /// </summary>
        private bool _remove_interactivity(Guid actID, SlideSetting sld)
        {
            if (this.CurrentPlaylist == null || sld == null)
                return false;

            var target = _get_activity_setting_object(sld, actID);
            if (target != null)
            {
                target.Detach(this.CurrentPlaylist);
                _replace_act_content(target, null);

                if (sld.Content != null)
                {
                    return sld.Content.Remove(target);
                }
            }
            return false;
        }


        #endregion

        #region internal - duplicate activity
        /// <summary>
        /// Gives the destination slide's default activity a duplicate of the source presentation;
        /// the destination slide takes the source duration unless that is DUR_NONE. Nothing changes
        /// when the source holds no presentation.
        /// </summary>
        private void _duplicate_default_activity(
            DefaultActivitySetting actSrc,
            SlideSetting sldDest)
        {
            Presentation newOneP = _duplicate_presentation(actSrc.Content as Presentation);
            if (newOneP != null)
            {
                if (actSrc.Duration != DefaultActivitySetting.DUR_NONE)
                {
                    sldDest.Duration = actSrc.Duration;
                }

                _replace_act_content(sldDest.DefaultActivity, newOneP);
            }
        }


        /// <summary>
        /// Adds a placeholder interactivity, then fills in the duplicated presentation and the
        /// fields from actinfoNewSetting, or from the source when that is null. Nothing is added
        /// when the source holds no presentation.
        /// </summary>
        private void _duplicate_interactivity(
            InteractivitySetting actSrc,
            InteractivityInfo actinfoNewSetting,
            SlideSetting sldDest)
        {
            Presentation newOneP = _duplicate_presentation(actSrc.Content as Presentation);
            if (newOneP != null)
            {
                if (actinfoNewSetting == null)
                    actinfoNewSetting = new InteractivityInfo(actSrc);

                Guid NewOne;
                // A settings info that carries the source's id, as one built from actSrc does,
                // would give a second item with the same id, so a fresh Guid is taken; otherwise
                // the info's own id is used. _update_interactivity_data does not copy ids, so the
                // chosen id is kept.
                if (actSrc.UUID == actinfoNewSetting.UUID)
                {
                    NewOne = Guid.NewGuid();
                }
                else
                {
                    NewOne = actinfoNewSetting.UUID;
                }

                _add_interactivity(new InteractivityInfo(NewOne) /* for empty param default */, sldDest);
                InteractivitySetting newOneA = _get_activity_setting_object(sldDest, NewOne) as InteractivitySetting;
                _replace_act_content(newOneA, newOneP);
                _update_interactivity_data(newOneA, actinfoNewSetting);
            }
        }

        /// <summary>
        /// Duplicates into a new folder under the settings' TmpPath, named from the string of
        /// ZennoLix.Utility.Id.NewFromTime(), with a fresh Guid for the copy; null input gives
        /// null.
        /// </summary>
        private Presentation _duplicate_presentation(Presentation pSrc)
        {
            if (pSrc == null)
                return null;

            var newfileID = Guid.NewGuid();

            var tid = ZennoLix.Utility.Id.NewFromTime();
            var shortdir = System.IO.Path.Combine(Settings.GetInstance().TmpPath, tid.ToString());

            return pSrc.Duplicate(new Uri(shortdir), newfileID);
        }

        /// <summary>
        /// Swaps an activity's content and keeps attachment and memory mode in step: an outgoing
        /// non-screen-off presentation is detached and queued as Frugal, and an incoming one is
        /// attached unless it is screen-off. A screen-off presentation is neither attached nor
        /// detached here, and a null new value just clears the content.
        /// </summary>
        private void _replace_act_content(Decorator act, Component newvalue)
        {
            if (act.Content != null)
            {
                var temp = act.Content as Presentation;
                if (temp != null &&
                   !temp.IsScreenOff)
                {
                    temp.Detach(this.CurrentPlaylist);
                    _queueInternalMsgNormal.Enqueue(
                        new ChangeMemModeParam(
                            temp,
                            Sign.Model.Presentation.MemoryMode.Frugal));
                }
            }

            // A non-null new value must be a Presentation, because it is cast to read IsScreenOff.
            if (newvalue != null &&
               !(newvalue as Presentation).IsScreenOff)
            {
                newvalue.Attach(this.CurrentPlaylist);
            }

            act.Content = newvalue;
        }



        #endregion

        #endregion


    }
}
