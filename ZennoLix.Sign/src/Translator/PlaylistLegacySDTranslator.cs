/*
 * Translates a playlist into one SMIL script and registers the script and its media files on
 * TransResult. _translate writes the header and the optional GPIO, audience and light-off
 * elements, then walks the ordered timeslots. For each slide it either emits a screen-off command
 * or builds a sequence and fills it with one looping sequence per playloop element via
 * _append_presentation_playloop. Each play item is dispatched by its runtime type through
 * PlayitemTranslatorManager to a registered PlayitemTranslator, which returns a
 * PlayitemTranslateResult holding PlayitemTranslateContent entries. Media with a source file also
 * get a state data entry and a prefetch entry in the shared SMIL object, and the script is
 * serialized after all timeslots are done.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Media;

namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// Builds the SMIL for the LegacySD template; shared state such as SMIL, TransResult, Source
    /// and ExportPath comes from PlaylistBaseTranslator.
    /// </summary>
    public class PlaylistLegacySDTranslator : PlaylistBaseTranslator
    {
        public PlaylistLegacySDTranslator(TranslateParams parameters)
            : base(parameters)
        { }

        /// <summary>
        /// Returns false with errorMessage empty when the header cannot be written or the RS232
        /// protocol has no ScreenPower command. It returns false with the exception message when
        /// any step throws, including NotSupportedException for an unregistered play item type.
        /// </summary>
        protected override bool _translate(out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Both directory names are set before any media is registered, so every
                // AddMediaFile call below goes into this layout.
                TransResult.RootDir = PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME;
                TransResult.ContentDir = PlaylistTranslatorConstant.MEDIA_DIR_NAME;

                ////寫入SMIL屬性
                if (!this._write_smil_header())
                    return false;

                ////如果有GPIO設定，設定Element
                _append_gpio_element();

                ////如果有Audience設定，設定Element
                _append_audience_element();

                ////如果有LightOff設定，設定Element
                _append_lightoff_element();

                // Playlist volume, copied into the SoundLevel of every playloop region created
                // below.
                int soundLevel = this.Source.Volume;
                // Set when an RS232 screen-off command is emitted and never reset afterwards. Once
                // any slide or timeslot turns the screen off, every later playing slide in any
                // timeslot gets a screen-on command. Without RS232 it stays false.
                bool is_screenoff = false;

                ZennoLix.Sign.RS232.RS232Protocol proto = null;
                ZennoLix.Sign.RS232.RS232Command cmdScreenPower = null;
                // The protocol and its ScreenPower command are looked up once here and reused for
                // every off and on command in the loop.
                if (Source.IsRS232Enable)
                {
                    proto = ZennoLix.Sign.RS232.RS232Manager.GetInstance().GetProtocol(Source.SelectedRS232ProtcolName);
                    if (proto != null)
                    {
                        if (!proto.Commands.TryGetValue(
                            ZennoLix.Sign.RS232.RS232_CommandCategory.ScreenPower,
                            out cmdScreenPower))
                        {
                            // A protocol without a ScreenPower command stops the whole translation
                            // before any timeslot is written.
                            return false;
                        }
                    }
                }
                ////依照時段與區塊做transcode
                foreach (var timeslot in this._get_order_timeslot())
                {
                    // Each timeslot gets its own element; slides are then added into it.
                    var ele_timeslot = this._create_smil_element_by_timeslot(timeslot);
                    // An empty list sends the timeslot to the screen-off branch below; a non-empty
                    // one is played slide by slide.
                    var slides = this._get_slidesetting(timeslot.Content);

                    ////空時段的撥出的action與黑底
                    if (slides.Count == 0)
                    {
                        // Only the default timeslot with the default name turns the screen off.
                        // Other empty timeslots keep their element with nothing added to it.
                        if (timeslot.IsDefault &&
                            timeslot.Name == ZennoLix.Sign.Model.TimeSlotSetting.STR_DEFAULT)
                        {
                            if (Source.IsRS232Enable)
                            {
                                // cmdScreenPower is set here: GetProtocol gives the "New" template
                                // for an unknown name, and a protocol without a ScreenPower
                                // command ended the translation above.
                                ele_timeslot.Add(Smil.API.Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmdScreenPower.ID_Off));
                                is_screenoff = true;
                            }
                            else
                            {
                                ele_timeslot.Add(Smil.API.Smil_API_ScreenPowerControl.CreateDefaultScreenOff(
                                    (Smil.Attribute.Smil_Attr_Duration)Smil.Attribute.Smil_DurationType.Indefinite));
                            }
                            // An indefinite duration with no repeat keeps the screen-off command
                            // in force for the rest of the timeslot.
                            ele_timeslot.RepeatCount = Smil.Attribute.Smil_RepeatCountType.None;
                            ele_timeslot.Duration = new Smil.Attribute.Smil_Attr_Duration()
                            {
                                Type = Smil.Attribute.Smil_DurationType.Indefinite
                            };
                        }
                    }
                    else
                    {
                        ////依照投片片數製作撥放
                        foreach (var slide in slides)
                        {
                            // Slides without a default activity, or whose content is not a
                            // Presentation, add nothing.
                            var da = slide.DefaultActivity;
                            if (da != null)
                            {
                                var presentation = da.Content as ZennoLix.Sign.Model.Presentation;
                                if (presentation != null)
                                {
                                    // A screen-off slide does not build a slide sequence. It sets
                                    // the timeslot's repeat and duration, so a later screen-off
                                    // slide in the same timeslot overwrites them.
                                    if (presentation.IsScreenOff)
                                    {
                                        if (Source.IsRS232Enable)
                                        {
                                            ele_timeslot.Add(Smil.API.Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmdScreenPower.ID_Off));
                                            is_screenoff = true;
                                        }
                                        else
                                        {
                                            ele_timeslot.Add(Smil.API.Smil_API_ScreenPowerControl.CreateDefaultScreenOff(
                                                (Smil.Attribute.Smil_Attr_Duration)Smil.Attribute.Smil_DurationType.Indefinite));
                                        }
                                        ele_timeslot.RepeatCount = Smil.Attribute.Smil_RepeatCountType.None;
                                        // Duration -1 means indefinite; any other value is cast
                                        // directly, for example 30 becomes a duration built from
                                        // 30.
                                        if (slide.Duration == -1)
                                            ele_timeslot.Duration = new Smil.Attribute.Smil_Attr_Duration()
                                            {
                                                Type = Smil.Attribute.Smil_DurationType.Indefinite
                                            };
                                        else
                                            ele_timeslot.Duration = (Smil.Attribute.Smil_Attr_Duration)slide.Duration;
                                    }
                                    else
                                    {
                                        // After the call, timeline_prio and default_slide_root
                                        // both refer to the same par element inside the slide's
                                        // excl and priorityClass.
                                        Smil.Element.TimeContainerElement.Smil_TimeContainer_Base timeline_prio = null;
                                        Smil.Element.TimeContainerElement.Smil_TimeContainer_Base default_slide_root = null;
                                        Smil.Element.TimeContainerElement.Smil_TimeContainer_Base only_default_slide_root = null;
                                        ////製作投片的part(sequence)
                                        only_default_slide_root = _create_smil_element_by_slide(
                                            slide,
                                            out timeline_prio,
                                            out default_slide_root);

                                        ////投片如果為表演Play Presentation或Play Widget
                                        ////將Presentation內容加入
                                        this._prepare_presentation(ref presentation);

                                        // Returns false when the presentation has no positive
                                        // pixel size. In that case the slide sequence is not added
                                        // to the timeslot, but the screen-on branch below still
                                        // runs.
                                        if (this._generate_presentation_smil(
                                            presentation,
                                            default_slide_root,
                                            soundLevel))
                                        {
                                            // The returned root sequence is what goes into the
                                            // timeslot; the par it contains was already filled by
                                            // _generate_presentation_smil.
                                            ele_timeslot.Add(only_default_slide_root);
                                        }

                                        ////螢幕曾被關閉時，撥投片時開啟螢幕
                                        if (is_screenoff && !presentation.IsScreenOff)
                                        {
                                            // The screen-on command sits in its own sequence
                                            // inside the slide's par, so it starts with the slide
                                            // content at begin 0.
                                            var timeline_prio_low = new Smil.Element.TimeContainerElement.Smil_TimeContainer_Seq();

                                            timeline_prio_low.Add(Smil.API.Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmdScreenPower.ID_On));

                                            // This runs only when an RS232 off command was emitted
                                            // earlier, so cmdScreenPower is the command used for
                                            // that off.
                                            timeline_prio.Add(timeline_prio_low);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs only after every timeslot is built, because it adjusts the finished SMIL
                // tree.
                this._adjust_smil_by_content();
                var out_smil_file_path = Path.Combine(
                    ExportPath,
                    PlaylistTranslatorConstant.SCRIPT_FILENAME);
                // The script path is registered before serialization writes the file at the same
                // path.
                TransResult.AddScriptFile(out_smil_file_path, PlaylistTranslatorConstant.SCRIPT_FILENAME);
                ZennoLix.Utility.Xml.SerializeToXml(SMIL.Root, out_smil_file_path);

                return true;
            }
            catch (Exception e)
            {
                // Only the message survives; the caller gets false and this text.
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds a seq, then an excl that repeats indefinitely and begins at 0, then a
        /// priorityClass, then a par that begins at 0. It returns the seq, and both out parameters
        /// receive that same par. The seq carries the slide duration, so it bounds the otherwise
        /// endless excl loop.
        /// </summary>
        private Smil.Element.TimeContainerElement.Smil_TimeContainer_Base _create_smil_element_by_slide(
            ZennoLix.Sign.Model.SlideSetting slide,
            out Smil.Element.TimeContainerElement.Smil_TimeContainer_Base ele_default_root,
            out Smil.Element.TimeContainerElement.Smil_TimeContainer_Base ele_default_content)
        {
            var ele_root = new Smil.Element.TimeContainerElement.Smil_TimeContainer_Seq();
            // For example, slide.Duration 30 gives the seq a duration cast from 30, while -1 makes
            // the slide play until its parent ends it.
            if (slide.Duration == -1)
                ele_root.Duration = new Smil.Attribute.Smil_Attr_Duration()
                {
                    Type = Smil.Attribute.Smil_DurationType.Indefinite
                };
            else
                ele_root.Duration = (Smil.Attribute.Smil_Attr_Duration)slide.Duration;

            // RepeatCount is indefinite so the slide content restarts whenever it finishes before
            // the seq's duration runs out.
            var ele_exl = new Smil.Element.TimeContainerElement.Smil_TimeContainer_Excl()
            {
                RepeatCount = Smil.Attribute.Smil_RepeatCountType.Indefinite
            };
            ele_exl.Begin.Add(0);
            ele_root.Add(ele_exl);

            // The priority settings are higher stop, lower never and peer stop, applied to
            // children of this class within the excl.
            var ele_priotity = new Smil.Element.Smil_TimeContainer_PriorityClass(
                Smil.Attribute.Smil_PriorityHigherType.Stop,
                Smil.Attribute.Smil_PriorityLowerType.Never,
                Smil.Attribute.Smil_PriorityPeerType.Stop);
            ele_exl.Add(ele_priotity);

            // This par is where presentation playloops and the screen-on sequence are added.
            ele_default_root = new Smil.Element.TimeContainerElement.Smil_TimeContainer_Par();
            ele_default_root.Begin.Add(0);
            ele_priotity.Add(ele_default_root);
            ele_default_content = ele_default_root;

            return ele_root;
        }

        /// <summary>
        /// Returns false only for a non-positive pixel width or height; exceptions propagate to
        /// _translate's catch. The z-index range from _append_presentation_playloop is not used
        /// here.
        /// </summary>
        private bool _generate_presentation_smil(
            ZennoLix.Sign.Model.Presentation presentation,
            Smil.Element.TimeContainerElement.Smil_TimeContainer_Base default_slide_root,
            int soundLevel)
        {
            try
            {
                // PixelWidth is the divisor in the region scaling below, so zero must be excluded
                // here.
                if (presentation.PixelWidth <= 0 || presentation.PixelHeight <= 0)
                {
                    return false;
                }

                Smil.Element.TimeContainerElement.Smil_TimeContainer_Base _default_smil_container = null;
                _default_smil_container = default_slide_root;

                int min_zindex, max_zindex;
                // Adds one looping sequence per processed element to default_slide_root and one
                // layout region per playloop element.
                _append_presentation_playloop(out min_zindex, out max_zindex, ref _default_smil_container, ref presentation, soundLevel);


                return true;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Creates a layout region for every Playloop element with a non-empty rectangle and marks
        /// enabled background music for processing. Each marked element's play items become one
        /// looping seq added to par_presentation. Regions and prefetch entries go into the shared
        /// SMIL header, so they accumulate across all presentations.
        /// </summary>
        private void _append_presentation_playloop(
            out int minzindex,
            out int maxzindex,
            ref Smil.Element.TimeContainerElement.Smil_TimeContainer_Base par_presentation,
            ref ZennoLix.Sign.Model.Presentation presentation,
            int soundLevel)
        {
            // The extremes let the first region's z-index replace both values. If no region is
            // created, they stay at int.MaxValue and int.MinValue.
            minzindex = int.MaxValue;
            maxzindex = int.MinValue;

            // Elements are handled in ElementIDs order, which is the order their sequences are
            // added to the par.
            foreach (var elemen_id in presentation.ElementIDs)
            {
                Model.ElementBaseInfo ele_info = null;
                // IDs without base info are skipped entirely.
                if (presentation.GetElementBaseInfo(elemen_id, out ele_info))
                {
                    var elementPos = ele_info.Rect;
                    // For example, element 3 of a presentation gets the ID "<UUID>.3". The region
                    // and every media item of that element use this ID.
                    var region_playloop_id = string.Format("{0}.{1}", presentation.UUID, elemen_id);
                    bool need_process_ele = false;
                    // Only Playloop and BackgroundMusic elements can be processed; every other
                    // type leaves need_process_ele false.
                    switch (ele_info.ElementType)
                    {
                        case Model.ELEMENT_TYPE.Playloop:
                        {
                                if (elementPos != Rectangle.Empty)
                            {
                                    // Scale from presentation pixels to output pixels; each value
                                    // is multiplied by the root width before dividing by the
                                    // presentation width, so non-integer ratios are kept.
                                    var out_root_width = SMIL.Root.Header.Layout.RootLayout.Width;
                                    // Example: presentation PixelWidth 1920 and root width 1280
                                    // give a ratio of 2/3. A rectangle with Left 300, Top 150,
                                    // Width 960 and Height 540 becomes a region with left 200, top
                                    // 100, width 640 and height 360.
                                    var r = new Smil.Element.Smil_Region(
                                        elementPos.Width * out_root_width / presentation.PixelWidth,
                                        elementPos.Height * out_root_width / presentation.PixelWidth,
                                        elementPos.Left * out_root_width / presentation.PixelWidth,
                                        elementPos.Top * out_root_width / presentation.PixelWidth)
                                    {
                                        Id = region_playloop_id,
                                        BackgroundColor = Colors.Black,
                                        MediaAlign = Smil.Attribute.Smil_MediaAlignType.Center,
                                        Fit = Smil.Attribute.Smil_FitType.Meet,
                                        ZIndex = ele_info.ZIndex,
                                        SoundLevel = soundLevel
                                    };

                                    // The region is added to the shared layout whether or not the
                                    // playloop below exists or yields any media.
                                    SMIL.Root.Header.Layout.Add(r);

                                    // Only Playloop regions update the z-index range; background
                                    // music never does.
                                    maxzindex = System.Math.Max(ele_info.ZIndex, maxzindex);
                                    minzindex = System.Math.Min(ele_info.ZIndex, minzindex);

                                    need_process_ele = true;
                                }
                            }
                            break;
                            case Model.ELEMENT_TYPE.BackgroundMusic:
                            {
                                // Background music gets no region here, but its items still
                                // receive the region ID and element rectangle.
                                if (presentation.IsBGMEnable)
                                {
                                    need_process_ele = true;
                                }
                            }
                            break;
                            default:
                            break;
                        }

                        // Processing also needs a playloop for the element; a null playloop adds
                        // nothing.
                        if (need_process_ele)
                        {
                        // The lookup uses the element ID taken from ElementIDs.
                        var playloop = presentation.GetPlayloop(elemen_id);
                        if (playloop != null)
                        {
                            // Items play one after another and the sequence repeats indefinitely
                            // inside the slide's par.
                            var srl = new Smil.Element.TimeContainerElement.Smil_TimeContainer_Seq()
                            {
                                RepeatCount = Smil.Attribute.Smil_RepeatCountType.Indefinite
                            };

                            int total_duration = 0;
                            bool single_pixel = false;
                            bool need_empty_smil_seq = false;
                            // A deferred query: each enumeration calls Translate again for every
                            // item, and items whose result is null are dropped. An unregistered
                            // item type throws NotSupportedException out of this method.
                            var playloopResults = playloop.Items.Select(
                                playitem =>
                                new KeyValuePair<Model.Playloops.Playitem, PlayitemTranslateResult>(
                                playitem,
                                PlayitemTranslatorManager.Translate(
                                playitem,
                                elementPos,
                                region_playloop_id,
                                new GetWellNameCallback(this.GetFileWellName),
                                playloop.Items.Count,
                                Model.TemplateSpecialType.LegacySD,
                                false)))
                                .Where(kvp => kvp.Value != null);

                            foreach (var playloopResult in playloopResults)
                            {
                                var _playitem = playloopResult.Key;
                                var playResult = playloopResult.Value;
                                // special case: there is one and only one media
                                // in playitem translate result, we should set
                                // media duration as indefinite.
                                bool single_data = (playloopResults.Count() == 1 &&
                                    playResult.MediaItems.Count() == 1);

                                foreach (var mediaItem in playResult.MediaItems)
                                {
                                    // single_data is true only when exactly one item yields a
                                    // result and that result has exactly one media item. Then the
                                    // media duration is made indefinite. With two results, each
                                    // media keeps the duration its translator set.
                                    if (single_data)
                                    {
                                        mediaItem.MediaSmil.Duration = new Smil.Attribute.Smil_Attr_Duration()
                                        {
                                            Type = Smil.Attribute.Smil_DurationType.Indefinite
                                        };
                                    }
                                    srl.Add(mediaItem.MediaSmil);

                                    // Media added through the media-only AddMediaItem overload
                                    // have empty SourcePath and TranslateName. They are played but
                                    // not exported, stored in state data or prefetched.
                                    if (!string.IsNullOrEmpty(mediaItem.SourcePath) &&
                                        !string.IsNullOrEmpty(mediaItem.TranslateName))
                                    {
                                        var needChangeMediaSrcMedia = mediaItem.MediaSmil;
                                        // The default implementation sets the media's Source to
                                        // SMIL.MediaUsageID; translators may override it.
                                        PlayitemTranslatorManager.ModifySmilMediaSrc(_playitem,
                                            SMIL.MediaUsageID,
                                            ref needChangeMediaSrcMedia);

                                        // The source file is exported under its translated name.
                                        TransResult.AddMediaFile(mediaItem.SourcePath, mediaItem.TranslateName);

                                        string mediaPath = null;
                                        // Server export asks the web service for the media path;
                                        // every other mode builds it locally.
                                        if (this.CurrentExportMode == Synchronizer.ExportMode.SERVER)
                                        {
                                            mediaPath = ((Weblib.SAWebServiceManager)Weblib.SAGoogleServiceManager.GetInstance()).GetMediaWebPath(
                                                this.PlaylistAlias,
                                                mediaItem.TranslateName);
                                        }
                                        else
                                        {
                                            // An absolute URI is used as is. Any other name is
                                            // placed under the media directory, for example
                                            // "a.mp4" becomes MEDIA_DIR_NAME followed by "/a.mp4".
                                            if (Uri.IsWellFormedUriString(
                                                mediaItem.TranslateName,
                                                UriKind.Absolute))
                                            {
                                                mediaPath = mediaItem.TranslateName;
                                            }
                                            else
                                            {
                                                mediaPath = string.Format(
                                                    "{0}/{1}",
                                                    PlaylistTranslatorConstant.MEDIA_DIR_NAME,
                                                    mediaItem.TranslateName);
                                            }
                                        }
                                        // The header state maps SMIL.MediaID to the path the
                                        // player loads the media from.
                                        SMIL.Root.Header.State.Data.Add(SMIL.MediaID, mediaPath);

                                        Smil.Element.TimeContainerElement.Smil_TimeContainer_Base fetch = SMIL.Prefetch;
                                        // The prefetch entry's source and cache condition both use
                                        // SMIL.MediaUsageID, the same value ModifySmilMediaSrc
                                        // received above.
                                        var pc = new Smil.Element.Smil_Prefetch();
                                        pc.Source = SMIL.MediaUsageID;
                                        pc.Condition = Smil.SmilHelper.CreateSmilCacheCondition(
                                            false,
                                            Smil.SmilCacheConditionType.All,
                                            new string[] { SMIL.MediaUsageID });
                                        fetch.Add(pc);

                                        // Counts each media item that got state data and a
                                        // prefetch entry.
                                        SMIL.MediaCount += 1;
                                    }
                                }
                                // These totals are combined over every result of the playloop.
                                total_duration += playResult.Duration;
                                single_pixel = (single_pixel || playResult.NeedBlackBg);
                                need_empty_smil_seq = (need_empty_smil_seq ||
                                                       playResult.NeedEmptySmilSeqAtPlayloop);
                            }

                            if (need_empty_smil_seq)
                            {
                                // Append zero-duration suqence in order to
                                // separate weblive content and next content when
                                // play loop by hand.
                                srl.Add(new Smil.Element.TimeContainerElement.Smil_TimeContainer_Seq()
                                {
                                    Duration = new Smil.Attribute.Smil_Attr_Duration(Smil.Attribute.Smil_DurationType.ClockValue, 0.01)
                                });
                            }

                            // The sequence is added even when no item produced a result.
                            par_presentation.Add(srl);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Output of one play item translation: a duration, flags for a black background and a trailing
    /// separator sequence, and the media elements in the order they were added.
    /// </summary>
    class PlayitemTranslateResult
    {
        /// <summary>
        /// 播放這個組件需要的時間
        /// </summary>
        internal int Duration { get; set; }

        /// <summary>
        /// 因Page轉場的小撥放元件是否需要一個黑底
        /// </summary>
        internal bool NeedBlackBg { get; set; }

        /// <summary>
        /// 輸出的Key值
        /// </summary>
        internal string TranslateName { get; private set; }

        internal bool NeedEmptySmilSeqAtPlayloop { get; set; }

        /// <summary>
        /// Created empty in the parameterless constructor, so MediaItems is never null.
        /// </summary>
        private List<PlayitemTranslateContent> _mediaItems;

        /// <summary>
        /// Exposes the list read-only as an enumeration; the playloop code adds each entry to its
        /// sequence in this order.
        /// </summary>
        internal IEnumerable<PlayitemTranslateContent> MediaItems
        {
            get
            {
                return this._mediaItems;
            }
        }

        /// <summary>
        /// Defaults are a duration of 0 with both flags false and no media.
        /// </summary>
        internal PlayitemTranslateResult()
        {
            this.Duration = 0;
            this.NeedBlackBg = false;
            this.NeedEmptySmilSeqAtPlayloop = false;
            this._mediaItems = new List<PlayitemTranslateContent>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the media list exists before duration
        /// and flag are set.
        /// </summary>
        internal PlayitemTranslateResult(int duration, bool needBlackBg = false)
            : this()
        {
            this.Duration = duration;
            this.NeedBlackBg = needBlackBg;
        }

        /// <summary>
        /// 加入多媒體需要的資訊
        /// </summary>
        /// <param name="mediaSmil">Media相關的SMIL</param>
        internal void AddMediaItem(
            Smil.Element.MediaElement.Smil_Media_Base mediaSmil)
        {
            // Source path and translated name stay empty, so this media is played but never
            // exported or prefetched.
            var mc = new PlayitemTranslateContent(
                mediaSmil);
            _mediaItems.Add(mc);
        }

        /// <summary>
        /// 加入含來源檔案與轉換名稱的多媒體資訊
        /// </summary>
        /// <param name="mediaSrcPath">媒體的檔案路徑</param>
        /// <param name="mediaTranslateName">轉換後的名稱</param>
        /// <param name="mediaSmil">Media相關的SMIL</param>
        internal void AddMediaItem(
            string mediaSrcPath,
            string mediaTranslateName,
            Smil.Element.MediaElement.Smil_Media_Base mediaSmil)
        {
            var mc = new PlayitemTranslateContent(
                mediaSrcPath,
                mediaTranslateName,
                mediaSmil);
            _mediaItems.Add(mc);
        }
    }

    /// <summary>
    /// One media element with the source file and output name used for export, state data and
    /// prefetch.
    /// </summary>
    class PlayitemTranslateContent
    {
        /// <summary>
        /// 輸出的Key值
        /// </summary>
        internal string TranslateName { get; private set; }

        /// <summary>
        /// 記錄來源檔案所在
        /// </summary>
        internal string SourcePath { get; private set; }

        /// <summary>
        /// 媒體檔的Smil服裝
        /// </summary>
        internal Smil.Element.MediaElement.Smil_Media_Base MediaSmil { get; private set; }

        /// <summary>
        /// Empty strings rather than null, so string.IsNullOrEmpty checks treat media-only entries
        /// as having no file.
        /// </summary>
        internal PlayitemTranslateContent()
        {
            this.TranslateName = string.Empty;
            this.SourcePath = string.Empty;
            this.MediaSmil = null;
        }

        internal PlayitemTranslateContent(
            string srcFilePath,
            string translateName,
            Smil.Element.MediaElement.Smil_Media_Base mediaSmil)
            : this()
        {
            this.SourcePath = srcFilePath;
            this.TranslateName = translateName;
            this.MediaSmil = mediaSmil;
        }

        /// <summary>
        /// Sets only the media element; SourcePath and TranslateName keep their empty defaults.
        /// </summary>
        internal PlayitemTranslateContent(
            Smil.Element.MediaElement.Smil_Media_Base mediaSmil)
            : this()
        {
            this.MediaSmil = mediaSmil;
        }
    }

    /// <summary>
    /// Base for per-item translators; PlayItemType is the exact runtime type under which
    /// PlayitemTranslatorManager registers an instance.
    /// </summary>
    abstract class PlayitemTranslator
    {
        /// <summary>
        /// Must equal the GetType() of the items the translator handles, because lookups compare
        /// exact types.
        /// </summary>
        public abstract Type PlayItemType { get; }

        public abstract PlayitemTranslateResult Translate(
            Model.Playloops.Playitem playitem,
            Rectangle elementPos,
            string regionID,
            GetWellNameCallback wellname,
            int playloopItemCount,
            Model.TemplateSpecialType templateSpecialType,
            bool calc_play_time);

        /// <summary>
        /// Default behavior points the media element at smilSrc; overriding translators can take
        /// the play item into account.
        /// </summary>
        public virtual void ModifySmilMediaSrc(
            Model.Playloops.Playitem playitem,
            string smilSrc,
            ref Smil.Element.MediaElement.Smil_Media_Base media)
        {
            media.Source = smilSrc;
        }
    }

    /// <summary>
    /// Static registry mapping play item types to one shared translator instance each.
    /// </summary>
    class PlayitemTranslatorManager
    {
        protected PlayitemTranslatorManager() { }

        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<Type, PlayitemTranslator> s_translator;

        /// <summary>
        /// Runs before the first Translate or ModifySmilMediaSrc call, so every listed translator
        /// is available from the start.
        /// </summary>
        static PlayitemTranslatorManager()
        {
            s_translator = new Dictionary<Type, PlayitemTranslator>();

            _add_translator(new Item.ImageTranslator());
            _add_translator(new Item.VideoTranslator());
            _add_translator(new Item.VideoInTranslator());
            _add_translator(new Item.AudioTranslator());
            _add_translator(new Item.PowerPointTranslator());
            _add_translator(new Item.WidgetTranslator());
            _add_translator(new Item.TickerTranslator());
            _add_translator(new Item.IPTVTranslator());
            _add_translator(new Item.WebImageTranslator());
            _add_translator(new Item.WebVideoTranslator());
        }

        /// <summary>
        /// Uses the indexer, so a later translator with the same PlayItemType replaces an earlier
        /// one instead of throwing.
        /// </summary>
        private static void _add_translator(PlayitemTranslator trans)
        {
            s_translator[trans.PlayItemType] = trans;
        }

        /// <summary>
        /// Forwards all arguments unchanged to the translator registered for the item's runtime
        /// type.
        /// </summary>
        public static PlayitemTranslateResult Translate(
            Model.Playloops.Playitem playitem,
            Rectangle elementPos,
            string regionID,
            GetWellNameCallback wellname,
            int playloopItemCount,
            Model.TemplateSpecialType templateSpecialType,
            bool calc_play_time)
        {
            PlayitemTranslator translator = null;
            // The lookup uses the exact runtime type, so an item of a subclass of a registered
            // type is not found.
            if (s_translator.TryGetValue(playitem.GetType(), out translator))
            {
                return translator.Translate(
                    playitem,
                    elementPos,
                    regionID,
                    wellname,
                    playloopItemCount,
                    templateSpecialType,
                    calc_play_time);
            }
            // Reached for any item type without a registered translator.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same exact-type lookup as Translate and throws NotSupportedException the same
        /// way.
        /// </summary>
        public static void ModifySmilMediaSrc(
            Model.Playloops.Playitem playitem,
            string smilSrc,
            ref Smil.Element.MediaElement.Smil_Media_Base media)
        {
            PlayitemTranslator translator;
            if (s_translator.TryGetValue(playitem.GetType(), out translator))
            {
                translator.ModifySmilMediaSrc(
                    playitem,
                    smilSrc,
                    ref media);
                return;
            }
            throw new NotSupportedException();
        }
    }
}
