/*
 * Builds a SMIL presentation model from a Playlist and hands subclasses the helpers that fill it.
 * The static Translate picks a concrete subclass, runs its _translate and always calls
 * DeInitialize afterwards. The helpers write into one shared SmilInformation and register media
 * files in the shared TranslateResult, so order matters. _write_smil_header must set the root
 * layout before any region helper reads its width and height, and subclasses must fill _activeGPIO
 * before the GPIO and light-off helpers run. Timeslots become wallclock-driven priority classes in
 * the exclusive root, and each media item gets a state-data path and a prefetch entry.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using W3C.Smil;

namespace ZennoLix.Sign.Translator
{
    public abstract class PlaylistBaseTranslator
    {
        /// <summary>
        /// Returns false with an empty message when the playlist is null. Any exception thrown by
        /// _translate also yields false; errorMessage then holds whatever _translate had written
        /// before throwing, or the empty string. The caller's TranslateParams are disposed by
        /// DeInitialize in every case, so they must not be reused after this call.
        /// </summary>
        public static bool Translate(TranslateParams parameters, ref TranslateResult translateResult, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (parameters.Playlist == null)
                return false;

            PlaylistBaseTranslator translator = null;
            // LegacySD templates get their own translator; every other template type goes through
            // PlaylistTranslator.
            if (parameters.Playlist.TemplateSpecialType == TemplateSpecialType.LegacySD)
                translator = new PlaylistLegacySDTranslator(parameters);
            else
                translator = new PlaylistTranslator(parameters);

            bool bRes = false;
            // TransResult is assigned before _translate so that helpers such as the media and
            // widget methods can add files to the caller's result object.
            try
            {
                translator.TransResult = translateResult;
                bRes = translator._translate(out errorMessage);
            }
            catch { bRes = false; }
            finally { translator.DeInitialize(); }
            return bRes;
        }

        /// <summary>
        /// Implemented per template type; it returns success and fills errorMessage, using the
        /// protected helpers below against SMIL and TransResult.
        /// </summary>
        protected abstract bool _translate(out string errorMessage);

        private SmilInformation _smil = null;
        private TranslateResult _translateResult = null;

        /// <summary>
        /// One short GPIO seq per key of s_dicGPIOtoAccessKey, built in the constructor; only the
        /// entries whose keys appear in _activeGPIO are ever emitted.
        /// </summary>
        protected Dictionary<string, Smil_TimeContainer_Base> _dicGPIOElement = new Dictionary<string, Smil_TimeContainer_Base>();
        /// <summary>
        /// Filled by subclasses with the GPIO keys the playlist actually uses; _append_gpio_element
        /// and _append_lightoff_element read it and skip keys missing from _dicGPIOElement.
        /// </summary>
        protected List<string> _activeGPIO = new List<string>();

        private TranslateParams _params = null;
        protected ExportMode CurrentExportMode
        {
            get
            {
                return _params.ExportMode;
            }
        }
        private object ExportParams
        {
            get
            {
                return _params.ExportParams;
            }
        }

        protected string PlaylistAlias
        {
            get
            {
                return _params.PlaylistZennolixName;
            }
        }

        protected TranslateResult TransResult
        {
            get
            {
                return _translateResult;
            }
            private set
            {
                _translateResult = value;
            }
        }

        protected SmilInformation SMIL
        {
            get { return _smil; }
        }

        protected Playlist Source
        {
            get
            {
                return _params.Playlist;
            }
        }

        /// <summary>
        /// Each GPIO element is a 0.01 second seq whose begin list holds one access-key trigger per
        /// key mapped to that GPIO, so pressing any of those keys starts it.
        /// </summary>
        public PlaylistBaseTranslator(TranslateParams parameters)
        {
            _params = parameters;
            _smil = new SmilInformation();

            _dicGPIOElement.Clear();
            _activeGPIO.Clear();
            foreach (var gpio in PlaylistTranslatorConstant.s_dicGPIOtoAccessKey)
            {
                var gpioElement = new Smil_TimeContainer_Seq()
                {
                    Id = gpio.Key,
                    Duration = 0.01,
                };
                foreach (var accesskey in gpio.Value)
                    gpioElement.Begin.Add(new Smil_TimingItem_AccessKey(accesskey));
                _dicGPIOElement[gpio.Key] = gpioElement;
            }
        }

        public void DeInitialize()
        {
            if (_params != null)
                _params.Dispose();

            _dicGPIOElement.Clear();
        }

        /// <summary>
        /// Every read builds a fresh path from the temp root, playlist ID and the current time to
        /// the second, deletes any existing directory there and creates it empty. Two reads within
        /// the same second therefore return the same path and empty the directory the first read
        /// created.
        /// </summary>
        protected string ExportPath
        {
            get
            {
                var path = Path.Combine(Manager.Settings.GetInstance().TmpPath,
                    PlaylistTranslatorConstant.EXPORT_ROOT_DIR_NAME,
                    Source.ID.ToString(),
                    DateTime.Now.ToString("yyyyMMddHHmmss"),
                    PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME);
                var di = new DirectoryInfo(path);
                if (di.Exists)
                    DirectoryIO.Delete(di.FullName);

                Directory.CreateDirectory(di.FullName);

                return path;
            }
        }

        /// <summary>
        /// Chooses the header meta by scanning the result's content files: one file whose extension
        /// is in WidgetPlayitem.SupportFileExtension is enough for widget meta, otherwise default
        /// meta is used. It then adds a priority class whose higher peers stop it, holding an
        /// indefinite seq that begins at 0.
        /// </summary>
        protected void _adjust_smil_by_content()
        {
            bool bHasWidget = false;
            foreach (var resource in _translateResult.ContentFiles)
            {
                // GetExtension returns the dot, for example ".ABC", which becomes "abc" after
                // lowering and stripping so it can be matched against the extension list; names
                // without an extension are skipped.
                var ext = Path.GetExtension(resource.TransedValue).ToLower();
                if (!string.IsNullOrEmpty(ext))
                {
                    if (ext.StartsWith("."))
                        ext = ext.Substring(1);
                    if (WidgetPlayitem.SupportFileExtension.Contains(ext))
                    {
                        bHasWidget = true;
                        break;
                    }
                }
            }

            _smil.Root.Header.Add(
                bHasWidget ?
                Smil_Meta.CreateWidgetMeta()
                : Smil_Meta.CreateDefaultMeta());

            var priorityEleemnt = new Smil_TimeContainer_PriorityClass()
            {
                Higher = Smil_PriorityHigherType.Stop
            };

            _smil.ExclRoot.Add(priorityEleemnt);

            var elementPlaylist = new Smil_TimeContainer_Seq()
            {
                Duration = Smil_DurationType.Indefinite
            };
            elementPlaylist.Begin.Add(0);

            priorityEleemnt.Add(elementPlaylist);
        }

        /// <summary>
        /// Parsing runs only for presentations not yet loaded, so calling this again on a prepared
        /// presentation does nothing.
        /// </summary>
        protected void _prepare_presentation(ref Presentation presentation)
        {
            if (!presentation.IsLoaded)
            {
                using (var parser = new PresentationParser())
                {
                    parser.PreparePresentation(ref presentation);
                }
            }
        }

        /// <summary>
        /// Returns an indefinitely repeating seq around one cycle seq. When alwaysOn is set, both
        /// the control and the cycle last 1 second, so the control runs without gaps. Otherwise the
        /// control lasts blinkInterval and the cycle lasts twice that; with blinkInterval 0.5 the
        /// control is active for the first 0.5 seconds of every 1 second cycle. Returns null when
        /// no control can be created for the button index.
        /// </summary>
        protected Smil_TimeContainer_Base _light_blink_seq(int idx, bool alwaysOn, double blinkInterval)
        {
            var ele_light_control = Smil_API_LightControl.CreateTouchButtonControlByButton(idx, true);
            if (ele_light_control == null)
                return null;

            if (alwaysOn)
                ele_light_control.Duration = (Smil_Attr_Duration)1;
            else
                ele_light_control.Duration = (Smil_Attr_Duration)blinkInterval;

            var seqlight = new Smil_TimeContainer_Seq();
            if (alwaysOn)
                seqlight.Duration = (Smil_Attr_Duration)1;
            else
                seqlight.Duration = (Smil_Attr_Duration)(blinkInterval * 2);

            seqlight.Add(ele_light_control);

            var seqring = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            seqring.Add(seqlight);

            return seqring;
        }

        /// <summary>
        /// Reads the root layout width and height, so _write_smil_header must have set RootLayout
        /// first; the region is added to the layout on every call.
        /// </summary>
        protected Smil_Region _append_presentation_background_music_region()
        {
            var smil_region = new Smil_Region(
                                (Smil_Attr_Position)1,
                                (Smil_Attr_Position)1,
                                (Smil_Attr_Position)(_smil.Root.Header.Layout.RootLayout.Width - 1),
                                (Smil_Attr_Position)(_smil.Root.Header.Layout.RootLayout.Height - 1))
            { BackgroundColor = System.Windows.Media.Colors.Transparent };
            _smil.Root.Header.Layout.Add(smil_region);

            return smil_region;
        }

        /// <summary>
        /// The out region is always created so callers get a value, but it is added to the layout
        /// only when the presentation has a static content image; false means nothing was added.
        /// ZIndex 2 places this region above the background region, which uses 0.
        /// </summary>
        protected bool _append_presentation_fullscreen_static_content(ref Smil_TimeContainer_Base par_presentation, ref Presentation presentation, out Smil_Region smil_region_fullscreen_static_content)
        {
            smil_region_fullscreen_static_content = new Smil_Region(
                (Smil_Attr_Position)_smil.Root.Header.Layout.RootLayout.Width,
                (Smil_Attr_Position)_smil.Root.Header.Layout.RootLayout.Height,
                (Smil_Attr_Position)0,
                (Smil_Attr_Position)0)
            {
                Id = string.Format("{0}.fullScreenTop", presentation.UUID),
                BackgroundColor = System.Windows.Media.Colors.Transparent,
                MediaAlign = Smil_MediaAlignType.Center,
                Fit = Smil_FitType.Fill,
                ZIndex = 2
            };

            if (null == presentation.ImgStaticContentPath)
                return false;

            _smil.Root.Header.Layout.Add(smil_region_fullscreen_static_content);

            string strSrcStaticContentImg = presentation.ImgStaticContentPath.LocalPath;
            Smil_TimeContainer_Base eleStaticContentPar = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            par_presentation.Add(eleStaticContentPar);

            // The image goes through the resource pool's full-screen widget conversion, and the
            // file that call returns, not the source image, is registered under its well name.
            Uri srcImgUri = ResourcePool.GetInstance().GetFullScreenWidget(new Uri(strSrcStaticContentImg));
            string strImgWelName = GetFileWellName(srcImgUri.LocalPath);
            _translateResult.AddMediaFile(srcImgUri.LocalPath, strImgWelName);

            Smil_Media_Base eleStaticContentImg = new Smil_Media_Ref()
            {
                Region = smil_region_fullscreen_static_content.Id,
                SystemComponent = "http://www.w3.org/1999/xhtml",
                MediaType = "application/widget",
                Source = _smil.MediaUsageID,
                Duration = Smil_DurationType.Indefinite
            };

            // The widget is told the original image file name, while the media file itself is
            // reached through MediaUsageID and the state data entry added below.
            eleStaticContentImg.Add(new Smil_Parameter("image", Path.GetFileName(strSrcStaticContentImg)));

            eleStaticContentPar.Add(eleStaticContentImg);

            var webManger = ZennoLix.Weblib.SAGoogleServiceManager.GetInstance();

            // In SERVER export mode the state data holds the media's web path for this playlist
            // alias; in every other mode it holds a relative path under the media directory with
            // the well name, for example "<media dir>/name.xxxxxxxx.png".
            _smil.Root.Header.State.Data.Add(_smil.MediaID, CurrentExportMode == ExportMode.SERVER ? webManger.GetMediaWebPath(PlaylistAlias, strImgWelName) : string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, strImgWelName));

            // A prefetch entry caches the same media ID under a condition covering it, so the
            // player holds the file before the widget plays.
            Smil_TimeContainer_Base prefetch = _smil.Prefetch;
            var smil_cache = new Smil_Prefetch();
            smil_cache.Source = _smil.MediaUsageID;
            smil_cache.Condition = SmilHelper.CreateSmilCacheCondition(false, SmilCacheConditionType.All, new string[] { _smil.MediaUsageID });
            prefetch.Add(smil_cache);
            // The counter is raised only after every read of MediaUsageID and MediaID for this
            // image, so all of the element, state data and prefetch entries above use the same
            // values.
            _smil.MediaCount++;

            return true;
        }

        /// <summary>
        /// Works like the static content method but builds a plain image element at ZIndex 0 under
        /// the presentation's content root, and returns false without touching the layout when
        /// there is no background image.
        /// </summary>
        protected bool _append_presentation_fullscreen_background(ref Smil_TimeContainer_Base ele_content_root, ref Presentation presentation, out Smil_Region smil_region_fullscreen_background)
        {
            smil_region_fullscreen_background = new Smil_Region(
                (Smil_Attr_Position)_smil.Root.Header.Layout.RootLayout.Width,
                (Smil_Attr_Position)_smil.Root.Header.Layout.RootLayout.Height,
                (Smil_Attr_Position)0,
                (Smil_Attr_Position)0)
            {
                Id = string.Format("{0}.fullScreenBottom", presentation.UUID),
                BackgroundColor = System.Windows.Media.Colors.Transparent,
                MediaAlign = Smil_MediaAlignType.Center,
                Fit = Smil_FitType.Fill,
                ZIndex = 0
            };

            if (null == presentation.ImgBackgroundPath)
                return false;

            _smil.Root.Header.Layout.Add(smil_region_fullscreen_background);

            string strSrcBackgroundImg = presentation.ImgBackgroundPath.LocalPath;
            // The well name comes from the presentation UUID rather than GetFileWellName: UUID
            // "u1" with source "back.jpg" gives "u1.bg.jpg", so each presentation has one
            // background name.
            string strImgWelName = string.Format("{0}.bg{1}", presentation.UUID, Path.GetExtension(strSrcBackgroundImg));
            _translateResult.AddMediaFile(strSrcBackgroundImg, strImgWelName);

            Smil_TimeContainer_Base eleBackgroundPar = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            Smil_Media_Base eleBackgroundImg = new Smil_Media_Image()
            {
                Region = smil_region_fullscreen_background.Id,
                Source = _smil.MediaUsageID,
                Duration = Smil_DurationType.Indefinite
            };
            eleBackgroundPar.Add(eleBackgroundImg);
            ele_content_root.Add(eleBackgroundPar);

            var weMng = ZennoLix.Weblib.SAGoogleServiceManager.GetInstance();

            // Same state data, prefetch and counter sequence as the static content image; see the
            // comments there.
            _smil.Root.Header.State.Data.Add(_smil.MediaID, CurrentExportMode == ExportMode.SERVER ? weMng.GetMediaWebPath(PlaylistAlias, strImgWelName) : string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, strImgWelName));
            Smil_TimeContainer_Base prefetch = _smil.Prefetch;
            var smil_cache = new Smil_Prefetch();
            smil_cache.Source = _smil.MediaUsageID;
            smil_cache.Condition = SmilHelper.CreateSmilCacheCondition(false, SmilCacheConditionType.All, new string[] { _smil.MediaUsageID });
            prefetch.Add(smil_cache);
            _smil.MediaCount++;

            return true;
        }

        /// <summary>
        /// Returns the cached well name for a path, or builds one and stores it in Recent so the
        /// same path maps to the same name on later calls. Example: "My Photo (1).png" keeps only
        /// letters, digits, dots and underscores, giving "MyPhoto1", then gets "." plus the first 8
        /// characters of a new GUID plus the extension, such as "MyPhoto1.xxxxxxxx.png".
        /// </summary>
        public string GetFileWellName(string path)
        {
            var welName = Recent.GetInstance().GetWellName(path);
            if (welName.Equals(string.Empty))
            {
                var text = Regex.Replace(Path.GetFileNameWithoutExtension(path), @"[^0-9a-zA-Z._]", "");
                welName = text + "." + Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(path);
                Recent.GetInstance().AddWellName(path, welName);
                // The name is read back from Recent after adding it, so the returned value is the
                // one Recent holds for this path.
                welName = Recent.GetInstance().GetWellName(path);
            }

            return welName;
        }

        protected MediaObject _screen_off()
        {
            // the default transition duration in RESTORE mode is 2 secs, and if we specify the duration on VIDEOOFF mediaobject, the prev generating page will disappear before videooff starts.
            // so specify Indefinite.
            var eleVideoOff = Adapi.Smil.Element.VideoOff;
            eleVideoOff.Duration = W3C.Smil.Duration.Indefinite;
            return eleVideoOff;
        }

        protected List<TimeSlotSetting> _get_timeslotsetting()
        {
            return Component.GetComponentList<TimeSlotSetting>(this.Source.Content);
        }

        protected List<SlideSetting> _get_slidesetting(Component content)
        {
            return Component.GetComponentList<SlideSetting>(content);
        }

        protected List<Decorator> _get_activity(Component content)
        {
            return Component.GetComponentList<Decorator>(content);
        }

        /// <summary>
        /// Walks every timeslot, slide and decorator and keeps the resolution of a presentation
        /// only when both its pixel width and height exceed the current choice. With 1920x1080 seen
        /// first, a later 1080x1920 does not replace it because its width is smaller. The result
        /// stays empty when no presentation has a resolution, which makes _write_smil_header fail.
        /// </summary>
        protected Size _get_root_layout_size()
        {
            Size root = new Size();
            foreach (var timeslot in _get_timeslotsetting())
            {
                foreach (var slide in _get_slidesetting(timeslot.Content))
                {
                    foreach (var decorator in _get_activity(slide.Content))
                    {
                        Presentation presentation = decorator.Content as Presentation;
                        if (presentation == null)
                            continue;

                        if (!presentation.Resolution.IsEmpty)
                        {
                            if (presentation.PixelWidth > root.Width && presentation.PixelHeight > root.Height)
                                root = presentation.Resolution;
                        }
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Each timeslot gets its own priority class in the exclusive root: higher classes stop it,
        /// lower ones never interrupt it, and peers stop each other. Inside is a par that begins
        /// when the wallclock seq's start event fires and ends when that wallclock seq ends. The
        /// returned indefinitely repeating seq is where the caller puts the slot's content.
        /// </summary>
        protected Smil_TimeContainer_Base _create_smil_element_by_timeslot(TimeSlotSetting timeslot)
        {
            Smil_TimeContainer_Base eleTsslotPriorityClass = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop, Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);
            _smil.ExclRoot.Add(eleTsslotPriorityClass);
            Smil_TimeContainer_Base eleTimeslotPar = new Smil_TimeContainer_Par()
            {
                Restart = Smil_RestartType.WhenNotActive
            };
            eleTsslotPriorityClass.Add(eleTimeslotPar);
            Smil_TimeContainer_Base eleOutOfTimeslotTriggerRing = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            eleTimeslotPar.Add(eleOutOfTimeslotTriggerRing);

            string event_id_start;
            string event_id_end;
            Smil_TimeContainer_Base eleWallclock = _create_seq_wallclock(timeslot, out event_id_start, out event_id_end);

            // The wallclock seq is placed in the parallel root so it runs independently of the
            // exclusive timeslot classes and only supplies the start and end events.
            _smil.ParRoot.Add(eleWallclock);

            // Because the start event repeats every 0.1 seconds while the wallclock window is
            // open, Restart WhenNotActive lets the par start again within the window after being
            // stopped, but ignores the repeats while it is already playing.
            eleTimeslotPar.Begin.Add(new Smil_TimingItem_Event(
                event_id_start,
                Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
            eleTimeslotPar.End.Add(new Smil_TimingItem_Event(
                event_id_end,
                Smil_TimingItem_Event.Smil_TimingItem_EventType.End));

            return eleOutOfTimeslotTriggerRing;
        }

        /// <summary>
        /// Builds a seq with one wallclock begin and one wallclock end per scheduled day, so it is
        /// active only inside the slot's window. Inside it, an endlessly repeating 0.1 second seq
        /// produces the start event used by _create_smil_element_by_timeslot, and the outer seq's
        /// ID serves as the end event.
        /// </summary>
        protected Smil_TimeContainer_Base _create_seq_wallclock(TimeSlotSetting timeslot, out string event_start_id, out string event_end_id)
        {
            TimeSpan newBegin = timeslot.ActTimes.BeginTime;
            TimeSpan newEnd = timeslot.ActTimes.EndTime;
            // An all-day slot runs from 00:00:00 to 23:59:59; an end time of one day or more, such
            // as 24:00, is clamped to 23:59:59 so it fits in a single day's clock.
            if (timeslot.ActTimes.AllTimes)
            {
                newBegin = new TimeSpan(0, 0, 0);
                newEnd = new TimeSpan(23, 59, 59);
            }
            else if (newEnd.Days >= 1)
            {
                newEnd = new TimeSpan(23, 59, 59);
            }

            //When beginTime is late than endTime, that means it is not 
            //during beginTime and end time, not temporal but wallclock, 
            //cuz in temporal, you could start and end with same time for all timeslot.
            bool negative = (newBegin > newEnd);

            // The outer seq's ID doubles as the end event ID returned to the caller.
            event_end_id = SmilEventId.New().ToString();
            Smil_TimeContainer_Base eleWallclock = new Smil_TimeContainer_Seq()
            {
                Id = event_end_id
            };

            // Each mode fills the begin and end lists pairwise, one pair per selected day. When
            // the window crosses midnight (negative), the end goes on the following day.
            switch (timeslot.Mode)
            {
                case TimeSlotMode.Weekly:
                    foreach (DayOfWeek _d in timeslot.DayOfWeek)
                    {
                        // DayOfWeek numbers Sunday as 0, and it is written as 7. A Friday slot
                        // from 22:00 to 06:00 begins on day 5 and ends on day 6; a Saturday one
                        // begins on 6 and ends on 7, and a Sunday one begins on 7 and ends on 1.
                        int newDay = (int)_d;
                        eleWallclock.Begin.Add(new Smil_TimingItem_Wallclock(0, new DateTime(2007, 1, 1, newBegin.Hours, newBegin.Minutes, newBegin.Seconds, DateTimeKind.Local), (short)(newDay == 0 ? 7 : newDay),
                            0, 0, 1, 0, 0, 0, 0));

                        if (negative)
                            newDay += 1;

                        eleWallclock.End.Add(new Smil_TimingItem_Wallclock(0, new DateTime(2007, 1, 1, newEnd.Hours, newEnd.Minutes, newEnd.Seconds, DateTimeKind.Local), (short)(newDay == 0 ? 7 : newDay),
                            0, 0, 1, 0, 0, 0, 0));
                    }
                    break;
                case TimeSlotMode.Monthly:
                    foreach (int d in timeslot.DayOfMonth)
                    {
                        int newDay = d;
                        eleWallclock.Begin.Add(new Smil_TimingItem_Wallclock(0, new DateTime(2007, 1, newDay, newBegin.Hours, newBegin.Minutes, newBegin.Seconds, DateTimeKind.Local), 0,
                            0, 1, 0, 0, 0, 0, 0));

                        // For a window crossing midnight, a start on day 28 or later also gets
                        // ends on every later day up to 31, then one on day 1. For example, day 30
                        // gets ends on 31 and 1, and day 28 gets 29, 30, 31 and 1. After the loop
                        // newDay is at least 32, so the increment and wrap below give 1; for day
                        // 10 they give 11.
                        if (negative)
                        {
                            if (newDay >= 28)
                            {
                                while ((++newDay) <= 31)
                                {
                                    eleWallclock.End.Add(new Smil_TimingItem_Wallclock(0, new DateTime(2007, 1, newDay, newEnd.Hours, newEnd.Minutes, newEnd.Seconds, DateTimeKind.Local), 0,
                                        0, 1, 0, 0, 0, 0, 0));
                                }
                            }

                            newDay++;

                            newDay = newDay >= 32 ? 1 : newDay;
                        }

                        eleWallclock.End.Add(new Smil_TimingItem_Wallclock(0, new DateTime(2007, 1, newDay, newEnd.Hours, newEnd.Minutes, newEnd.Seconds, DateTimeKind.Local), 0,
                            0, 1, 0, 0, 0, 0, 0));
                    }
                    break;
                case TimeSlotMode.SpecificDay:
                    {
                        DateTime startDate = timeslot.ActDates.BeginDate;
                        DateTime endDate = timeslot.ActDates.EndDate;

                        // One begin and end pair is emitted for every date from BeginDate through
                        // EndDate inclusive, so a three-day range gives three pairs; for a
                        // midnight-crossing window, each end falls on the next date.
                        for (int i = 0; startDate.AddDays(i) <= endDate; i++)
                        {
                            eleWallclock.Begin.Add(new Smil_TimingItem_Wallclock(0, new DateTime(startDate.AddDays(i).Year, startDate.AddDays(i).Month, startDate.AddDays(i).Day, newBegin.Hours, newBegin.Minutes, newBegin.Seconds, DateTimeKind.Local), 0,
                                0, 0, 0, 0, 0, 0, 0));

                            int j = i;

                            if (negative)
                                j += 1;

                            eleWallclock.End.Add(new Smil_TimingItem_Wallclock(0, new DateTime(startDate.AddDays(j).Year, startDate.AddDays(j).Month, startDate.AddDays(j).Day, newEnd.Hours, newEnd.Minutes, newEnd.Seconds, DateTimeKind.Local), 0,
                                0, 0, 0, 0, 0, 0, 0));
                        }
                    }
                    break;
            }

            Smil_TimeContainer_Base EleInnerLongSeq = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            // The tiny 0.1 second seq begins at 0 inside the repeating seq, so its end event fires
            // shortly after each wallclock begin and then again every 0.1 seconds while the window
            // stays open.
            event_start_id = SmilEventId.New().ToString();
            Smil_TimeContainer_Base EleTinyEvent = new Smil_TimeContainer_Seq()
            {
                Id = event_start_id,
                Duration = 0.1
            };
            EleTinyEvent.Begin.Add(0);
            EleInnerLongSeq.Add(EleTinyEvent);
            eleWallclock.Add(EleInnerLongSeq);

            return eleWallclock;
        }

        /// <summary>
        /// Returns false when no presentation has a resolution, leaving the header without layout,
        /// refresh meta or transitions. Otherwise it sets the root layout that the region helpers
        /// depend on and adds the fade and four bar-wipe transitions at 1 second on black.
        /// </summary>
        protected bool _write_smil_header()
        {
            Size resolution = _get_root_layout_size();
            if (resolution.IsEmpty)
                return false;

            int refreshInterval = PlaylistTranslatorConstant.TIME_REFRESH_SEC;
            // In CloudServer mode the refresh interval is PlayerCheckFrequency times 60, but never
            // less than TIME_REFRESH_SEC; a frequency of 5 gives 300 unless the constant is
            // larger.
            if (CurrentExportMode == ExportMode.CloudServer)
            {
                var pp = ExportParams as ICloudServerProperty;
                if (pp != null)
                    refreshInterval = Math.Max(pp.PlayerCheckFrequency * 60, refreshInterval);
            }
            _smil.Root.Header.Add(Smil_Meta.CreateRefreshMeta(refreshInterval));

            var ml = new Smil_RootLayout("display:0", resolution.Width, resolution.Height);
            _smil.Root.Header.Layout.RootLayout = ml;

            _smil.Root.Header.Add(Smil_Transition.CreateFadeCrossTransition(1, System.Drawing.Color.Black));

            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeLRTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeRLTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeTBTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeBTTransition(1, System.Drawing.Color.Black));

            var rs232Mgr = RS232Manager.GetInstance();
            // The protocol is looked up by the playlist's selected name, and its baud rate plus
            // the protocol's default repeat count and interval become the RS232 defaults.
            if (Source.IsRS232Enable)
            {
                RS232Protocol ptcl = rs232Mgr.GetProtocol(Source.SelectedRS232ProtcolName);
                _smil.Root.Header.Metadata = new Smil_Metadata();

                _smil.Root.Header.Metadata.X_RS232 = new Smil_RS232()
                {
                    DefaultBaudrate = ptcl.BaudRate,
                    DefaultRepeatCout = RS232Protocol.DEFAULT_REPEAT_COUNT,
                    DefaultRepeatInterval = RS232Protocol.DEFAULT_REPEAT_INTERVAL
                };
                // Each command can add up to three controls, one for each of its on, off and value
                // strings that is not empty, all using the protocol's data format, EOL and repeat
                // settings.
                foreach (RS232Command cmd in ptcl.Commands.Values)
                {
                    if (!string.IsNullOrEmpty(cmd.Cmd_On))
                        _smil.Root.Header.Metadata.X_RS232.Add(
                            new Smil_RS232_Control(
                                cmd.ID_On,
                                cmd.Cmd_On,
                                ptcl.DataFormat,
                                ptcl.SendEOL,
                                ptcl.RepeatCount,
                                ptcl.RepeatInterval));
                    if (!string.IsNullOrEmpty(cmd.Cmd_Off))
                        _smil.Root.Header.Metadata.X_RS232.Add(
                            new Smil_RS232_Control(
                                cmd.ID_Off,
                                cmd.Cmd_Off,
                                ptcl.DataFormat,
                                ptcl.SendEOL,
                                ptcl.RepeatCount,
                                ptcl.RepeatInterval));
                    if (!string.IsNullOrEmpty(cmd.Cmd_Value))
                        _smil.Root.Header.Metadata.X_RS232.Add(
                            new Smil_RS232_Control(
                                cmd.ID_Value,
                                cmd.Cmd_Value,
                                ptcl.DataFormat,
                                ptcl.SendEOL,
                                ptcl.RepeatCount,
                                ptcl.RepeatInterval));
                }
            }

            return true;
        }

        /// <summary>
        /// Sorts timeslots into five groups and then reverses the concatenation, so specific-day
        /// slots come first, followed by monthly, weekly, default screen-off and finally the
        /// default slot. Default slots with any other name are kept only when their mode is Monthly
        /// or SpecificDay, and any slot matching no group is left out.
        /// </summary>
        protected List<TimeSlotSetting> _get_order_timeslot()
        {
            var listDefault = new List<TimeSlotSetting>();
            var listDefaultNoPlay = new List<TimeSlotSetting>();
            var listDay = new List<TimeSlotSetting>();
            var listMonth = new List<TimeSlotSetting>();
            var listSpecificDay = new List<TimeSlotSetting>();
            foreach (var timeslot in _get_timeslotsetting())
            {
                if (timeslot.IsDefault && timeslot.Name == TimeSlotSetting.STR_DEFAULT)
                    listDefault.Add(timeslot);
                else if (timeslot.IsDefault && timeslot.Name == TimeSlotSetting.STR_DEFAULT_SCREENOFF)
                    listDefaultNoPlay.Add(timeslot);
                else if (!timeslot.IsDefault && timeslot.Mode == TimeSlotMode.Weekly)
                    listDay.Add(timeslot);
                else if (timeslot.Mode == TimeSlotMode.Monthly)
                    listMonth.Add(timeslot);
                else if (timeslot.Mode == TimeSlotMode.SpecificDay)
                    listSpecificDay.Add(timeslot);
            }

            var resultList = new List<TimeSlotSetting>();
            resultList.AddRange(listDefault);
            resultList.AddRange(listDefaultNoPlay);
            resultList.AddRange(listDay);
            resultList.AddRange(listMonth);
            resultList.AddRange(listSpecificDay);

            resultList.Reverse();

            return resultList;
        }

        /// <summary>
        /// The light-off trigger begins whenever any active GPIO element begins. The all-off
        /// control is added only when at least one GPIO is active, so with none the trigger gets no
        /// control.
        /// </summary>
        protected void _append_lightoff_element()
        {
            foreach (string gpio in _activeGPIO)
            {
                if (_dicGPIOElement.ContainsKey(gpio))
                    _smil.Trigger_LightOff.Begin.Add(
                        new Smil_TimingItem_Event(_dicGPIOElement[gpio], Smil_TimingItem_Event.Smil_TimingItem_EventType.Begin));
            }

            if (_activeGPIO.Count > 0)
                _smil.Trigger_LightOff.Add(Smil_API_LightControl.CreateAllTouchButtonOff());
        }

        /// <summary>
        /// The audience seq starts on its access key inside a class that higher classes stop and
        /// lower ones never interrupt. A default priority class is appended after it in the same
        /// exclusive definition.
        /// </summary>
        protected void _append_audience_element()
        {
            var seq = new Smil_TimeContainer_Seq()
            {
                Id = PlaylistTranslatorConstant.ID_AUDIENCE,
                Duration = 0.01,
            };
            seq.Begin.Add(new Smil_TimingItem_AccessKey(PlaylistTranslatorConstant.s_dicAudiencetoAccessKey[PlaylistTranslatorConstant.ID_AUDIENCE]));

            var priority = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop, Smil_PriorityLowerType.Never);
            priority.Add(seq);

            _smil.Definition_Audience.Add(priority);
            _smil.Definition_Audience.Add(Smil_TimeContainer_PriorityClass.CreateDefaultPriorityInExclElemenet());
        }

        protected void _append_led_playlist()
        {
            if (!Source.IsLEDEnable)
            {
                foreach (var presentation in this.Source.GetAllPresentation())
                {
                    // With LEDs disabled, an off-lightbar control starting at 0 is added only if
                    // some presentation is exactly 1280x800 or 800x1280; the method returns at the
                    // first such presentation, so at most one control is added.
                    if ((presentation.PixelWidth == 1280 &&
                        presentation.PixelHeight == 800)
                        ||
                        (presentation.PixelWidth == 800 &&
                        presentation.PixelHeight == 1280))
                    {
                        _smil.LED_Playlist.Add(Smil_API_LightControl.CreateOffLightbar());
                        _smil.LED_Playlist.Begin.Add(0);
                        return;
                    }
                }
            }
            else
            {
                // Nothing is added unless the settings report lightbar support and the playlist
                // uses ByPlaylist mode; static mode adds a blinking control when blink is enabled,
                // otherwise a steady one in the chosen color.
                if (Manager.Settings.GetInstance().SupportFeature.Lightbar == Manager.Setting.FeatureSupportFlag.Support)
                {
                    if (this.Source.LEDMode == LEDMode.ByPlaylist)
                    {
                        if (this.Source.LEDPlaylistMode == LEDPlaylistMode.Static)
                        {
                            if (this.Source.LEDStaticBlinkEnable)
                                _smil.LED_Playlist.Add(Smil_API_LightControl.CreateBlinkLightbar(Source.LEDStaticColorText, Source.LEDStaticBlinkInterval));
                            else
                                _smil.LED_Playlist.Add(Smil_API_LightControl.CreateStaticLightbar(Source.LEDStaticColorText, true));
                        }

                        // In ByPlaylist mode the LED playlist starts at 0 and never ends; in any other
                        // playlist mode it gets no light control here.
                        _smil.LED_Playlist.Duration = Smil_DurationType.Indefinite;
                        _smil.LED_Playlist.Begin.Add(0);
                    }
                }
            }
        }

        /// <summary>
        /// GPIO definitions are emitted in _activeGPIO order, and only for keys that have an
        /// element from the constructor.
        /// </summary>
        protected void _append_gpio_element()
        {
            foreach (string gpio in _activeGPIO)
            {
                if (_dicGPIOElement.ContainsKey(gpio))
                    _smil.Definition_GPIO.Add(_dicGPIOElement[gpio]);
            }
        }
    }
}
