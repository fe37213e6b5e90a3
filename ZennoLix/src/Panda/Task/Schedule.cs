/*
 * Holds a schedule in memory and converts it to and from XML. The in-memory part is document-level
 * metadata plus layout, content, playlist and timeslot pools, and Reset replaces all of them with
 * fresh pools that each receive this Schedule. SaveFile always writes the namespaced task format
 * in a fixed order: document metas, layoutInfo, playlistInfo, then schedule. In that format,
 * timeslots refer to layouts, regions and playlists by GUID. LoadFile tries that format first and
 * falls back to an older document format that keeps a separate content library. Both loaders build
 * layouts before playlists and playlists before timeslots, because later sections look earlier
 * objects up by GUID. Clone saves to a temporary file and loads it back.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using ZennoLix.Utility;
using System.Windows.Media;
using System.Globalization;

namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Owns the four pools and the document-level metadata map. The properties hand out the live
    /// pool instances, but Reset and both loaders replace them, so a pool reference taken before
    /// LoadFile or Clone points at a discarded pool afterwards.
    /// </summary>
    public class Schedule
    {
        #region constant

        /// <summary>
        /// Namespace of the older document format; only _load_file_v0 reads it, bound to the prefix
        /// "ad".
        /// </summary>
        private const string c_XmlNs_0 = @"urn:schemas-adfotain-org:adfotain-manager-1-0";
        /// <summary>
        /// Namespace of the task format. SaveFile declares it on the root task element and
        /// _load_file_v1 binds it to the prefix "ad", so both uses must stay identical for a saved
        /// file to load again.
        /// </summary>
        private const string c_XmlNs_1 = @"http://schemas.adfotain.org/manager-express-1.1";

        private const string c_XmlStr_Id = "id";
        /// <summary>
        /// Names for key/value metadata entries. insert_xml_element_meta writes them as a meta
        /// element with name and value attributes, and every loader section reads them back the
        /// same way.
        /// </summary>
        private const string c_XmlStr_Meta = "meta";
        private const string c_XmlStr_Name = "name";
        private const string c_XmlStr_Value = "value";

        private const string c_XmlStr_Root = "root";
        private const string c_XmlStr_Document = "document";
        private const string c_XmlStr_Layout = "layout";
        /// <summary>
        /// Element and attribute names for layouts and regions, shared by SaveFile and both
        /// loaders; renaming one changes the file format in both directions.
        /// </summary>
        private const string c_XmlStr_Region = "region";
        private const string c_XmlStr_Width = "width";
        private const string c_XmlStr_Height = "height";
        private const string c_XmlStr_Rotation = "screenRotation";
        private const string c_XmlStr_Left = "left";
        private const string c_XmlStr_Top = "top";

        private const string c_XmlStr_ContentInfo = "contentInfo";
        private const string c_XmlStr_PlaylistInfo = "playlistInfo";

        private const string c_XmlStr_Schedule = "schedule";
        private const string c_XmlStr_Content = "content";
        private const string c_XmlStr_Source = "src";
        /// <summary>
        /// Duration attribute, used both for playitems and for animate child elements.
        /// </summary>
        private const string c_XmlStr_Duration = "dur";

        private const string c_XmlStr_Playlist = "playlist";
        private const string c_XmlStr_Timeslot = "timeslot";
        private const string c_XmlStr_BeginTime = "beginTime";
        private const string c_XmlStr_EndTime = "endTime";

        private const string c_XmlStr_Animate = "animate";

        #endregion

        #region constant - 20150928

        /// <summary>
        /// Names that exist only in the task format: the task root, channel groups inside a
        /// timeslot, the default flag, the accesskey trigger list and a region's soundLevel.
        /// </summary>
        private const string c_XmlStr_1_Task = "task";
        private const string c_XmlStr_1_Channel = "channel";
        private const string c_XmlStr_1_Default = "default";
        private const string c_XmlStr_1_AccessKey = "accesskey";
        private const string c_XmlStr_1_SoundLevel = "soundLevel";

        #endregion

        #region field

        /// <summary>
        /// Pools are created in Reset, never here, so every pool always carries a back-reference to
        /// its owning Schedule.
        /// </summary>
        private LayoutPool m_LayoutPool;
        private ContentLibrary m_ContentInfo;
        private PlaylistPool m_PlaylistPool;
        private TimeslotPool m_TimeslotPool;
        /// <summary>
        /// Document-level metadata. The constructor's Reset replaces this initial dictionary, so
        /// the initializer only matters until the constructor body runs.
        /// </summary>
        private Dictionary<string, string> m_Metas = new Dictionary<string, string>();

        #endregion

        #region property

        public LayoutPool LayoutPool { get { return m_LayoutPool; } }
        public ContentLibrary ContentInfo { get { return m_ContentInfo; } }
        public PlaylistPool PlaylistPool { get { return m_PlaylistPool; } }
        public TimeslotPool TimeslotPool { get { return m_TimeslotPool; } }

        #endregion

        #region method

        public Schedule()
        {
            // Going through Reset means a new Schedule has the same empty, non-null pools as one
            // that has just been reset or reloaded.
            Reset();
        }

        /// <summary>
        /// Discards everything held so far. Both loaders call this first, so a failed or partial
        /// load never leaves data mixed in from before.
        /// </summary>
        public void Reset()
        {
            m_Metas = new Dictionary<string, string>();
            // Each pool receives this Schedule, so objects it creates can reach the other pools
            // through their owner.
            m_ContentInfo = new ContentLibrary(this);
            m_TimeslotPool = new TimeslotPool(this);
            m_PlaylistPool = new PlaylistPool(this);
            m_LayoutPool = new LayoutPool(this);
        }

        public void SetMetaValue(string name, string value)
        {
            try
            {
                // The indexer setter adds a missing key and overwrites an existing one. Setting
                // "a" to "1" and then to "2" leaves one entry with the value "2", which is why a
                // meta name repeated in a file keeps its last value.
                this.m_Metas[name] = value;
            }
            catch
            {
                this.m_Metas.Add(name, value);
            }
        }

        /// <summary>
        /// Returns the stored value, or an empty string when the name was never set. The caller
        /// cannot tell an absent name from one stored with an empty value.
        /// </summary>
        public string GetMetaValue(string name)
        {
            try
            {
                // A missing key makes the indexer throw KeyNotFoundException, which the catch
                // below turns into the empty result.
                return this.m_Metas[name];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the whole schedule as a task document and returns false only when the file cannot
        /// be opened. A negative indentation gives compact output with no line breaks; zero or more
        /// gives indented output with that many indent characters per level. Later steps run
        /// outside any try, so an exception while writing leaves this method instead of producing
        /// false.
        /// </summary>
        public bool SaveFile(string path, int indentation)
        {
            if (indentation < 0)
            {
                // Folds every negative value into -1, the single marker the check below uses for
                // "no formatting".
                indentation = -1;
            }

            XmlTextWriter xml_writer;
            try
            {
                // XmlTextWriter creates or overwrites the file at path. A bad path or denied
                // access throws here, and that is the only failure this method reports as false.
                xml_writer = new XmlTextWriter(path, System.Text.Encoding.UTF8);
            }
            catch
            {
                return false;
            }

            // With -1 the writer keeps its default non-indented formatting; Clone relies on this
            // with -1.
            if (indentation > -1)
            {
                xml_writer.Formatting = Formatting.Indented;
                xml_writer.Indentation = indentation;
            }

            xml_writer.WriteStartDocument();
            // The root element is the only one written with an explicit namespace. Children
            // written without one inherit it as the default namespace, which is what lets
            // _load_file_v1's "/ad:task/ad:..." paths match.
            xml_writer.WriteStartElement(c_XmlStr_1_Task, c_XmlNs_1);
            // Document metas go first inside their own document element; _load_file_v1 requires
            // that element and fails the load without it.
            xml_writer.WriteStartElement(c_XmlStr_Document);
            foreach (var pair in this.m_Metas)
            {
                this.insert_xml_element_meta(ref xml_writer, pair.Key, pair.Value);
            }
            xml_writer.WriteEndElement(); // document

            // Each layout is written with its GUID, pixel size and rotation, and holds its
            // regions. Timeslots and play entries later refer to these GUIDs, so a region's UUID
            // written here must match the defaultRegion written under the schedule.
            xml_writer.WriteStartElement("layoutInfo");
            foreach (Layout layout in this.m_LayoutPool.Layouts)
            {
                xml_writer.WriteStartElement(c_XmlStr_Layout);
                xml_writer.WriteAttributeString(c_XmlStr_Id, layout.UUID.ToString());
                xml_writer.WriteAttributeString(c_XmlStr_Width, layout.Size.Width.ToString());
                xml_writer.WriteAttributeString(c_XmlStr_Height, layout.Size.Height.ToString());
                xml_writer.WriteAttributeString(c_XmlStr_Rotation, layout.ScreenRotation.ToString());

                foreach (Region region in layout.Regions)
                {
                    xml_writer.WriteStartElement(c_XmlStr_Region);
                    xml_writer.WriteAttributeString(c_XmlStr_Id, region.UUID.ToString());
                    xml_writer.WriteAttributeString(c_XmlStr_Left, region.Location.X.ToString());
                    xml_writer.WriteAttributeString(c_XmlStr_Top, region.Location.Y.ToString());
                    xml_writer.WriteAttributeString(c_XmlStr_Width, region.Size.Width.ToString());
                    xml_writer.WriteAttributeString(c_XmlStr_Height, region.Size.Height.ToString());
                    // Regions carry z-index and soundLevel in addition to their rectangle; only
                    // _load_file_v1 reads soundLevel back.
                    xml_writer.WriteAttributeString("z-index", region.ZIndex.ToString());
                    // SoundLevel is written as a whole-number percentage with the invariant
                    // culture. For example, 0.75 becomes (short)75 and is written as "75%"; 0.333
                    // is truncated to "33%".
                    xml_writer.WriteAttributeString(c_XmlStr_1_SoundLevel, ((short)(region.SoundLevel * 100)).ToString(CultureInfo.InvariantCulture) + "%");

                    // Region metas are nested inside the region element, after its attributes and
                    // before the region is closed.
                    foreach (var pair in region.Metas)
                    {
                        this.insert_xml_element_meta(ref xml_writer, pair.Key, pair.Value);
                    }

                    xml_writer.WriteEndElement();
                }

                // Closes the layout element opened before its region loop.
                xml_writer.WriteEndElement();
            }
            xml_writer.WriteEndElement();

            xml_writer.WriteStartElement(c_XmlStr_PlaylistInfo);
            // Each playlist becomes a playlist element carrying its GUID, with one child element
            // per playitem followed by the playlist's own metas.
            foreach (var playlist in this.m_PlaylistPool.PlaylistsCopy)
            {
                xml_writer.WriteStartElement(c_XmlStr_Playlist);
                xml_writer.WriteAttributeString(c_XmlStr_Id, playlist.UUID.ToString());

                foreach (var playitem in playlist.PlayitemsCopy)
                {
                    // Every handled case must open exactly one element, because the shared code
                    // after the switch writes the animate element and metas into it and then
                    // closes it.
                    switch (playitem.Type)
                    {
                        case PlayitemType.Video:
                            VideoPlayitem video = playitem as VideoPlayitem;
                            xml_writer.WriteStartElement(@"video");
                            // The item's content file path is written directly as src, so the task
                            // format needs no separate content library.
                            xml_writer.WriteAttributeString(c_XmlStr_Source, video.Content.FilePath);
                            // A duration equal to NullDuration is left out, and the loaders then
                            // fall back to NullDuration for a missing dur.
                            if (video.Duration != Playitem.NullDuration)
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, video.Duration.ToString());
                            }
                            // Enum values are written by name through ToString, and the loaders
                            // parse them back as enumerations with a default.
                            xml_writer.WriteAttributeString(@"displayMode", video.DisplayMode.ToString());
                            break;

                        case PlayitemType.Image:
                            ImagePlayitem image = playitem as ImagePlayitem;
                            xml_writer.WriteStartElement(@"img");
                            xml_writer.WriteAttributeString(c_XmlStr_Source, image.Content.FilePath);
                            if (image.Duration != Playitem.NullDuration)
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, image.Duration.ToString());
                            }
                            xml_writer.WriteAttributeString(@"displayMode", image.DisplayMode.ToString());
                            // The transition type is always written; its integer parameter is
                            // written only when it differs from ImageTransition.NullParamInt,
                            // matching the loaders' default for a missing transitionParamInt.
                            xml_writer.WriteAttributeString(@"transition", image.Transition.Type.ToString());
                            if (image.Transition.ParamInt != ImageTransition.NullParamInt)
                            {
                                xml_writer.WriteAttributeString(@"transitionParamInt", image.Transition.ParamInt.ToString());
                            }
                            break;

                        case PlayitemType.Text:
                            TextPlayitem text = playitem as TextPlayitem;
                            xml_writer.WriteStartElement(@"text");
                            xml_writer.WriteAttributeString(c_XmlStr_Source, text.Content.FilePath);
                            // Colors are written as "#AARRGGBB" with two uppercase hex digits per
                            // channel. For example, opaque red (A=255, R=255, G=0, B=0) becomes
                            // "#FFFF0000".
                            xml_writer.WriteAttributeString(@"foregroundColor", '#' + text.Foreground.A.ToString(@"X2") + text.Foreground.R.ToString(@"X2") + text.Foreground.G.ToString(@"X2") + text.Foreground.B.ToString(@"X2"));
                            xml_writer.WriteAttributeString(@"backgroundColor", '#' + text.Background.A.ToString(@"X2") + text.Background.R.ToString(@"X2") + text.Background.G.ToString(@"X2") + text.Background.B.ToString(@"X2"));
                            xml_writer.WriteAttributeString(@"effect", text.Effect.ToString());
                            xml_writer.WriteAttributeString(@"speed", text.Speed.ToString());
                            // Besides NullDuration, a text duration of Int32.MaxValue or more is
                            // also left out, so on load it comes back as NullDuration.
                            if ((text.Duration != Playitem.NullDuration) && (text.Duration < Int32.MaxValue))
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, text.Duration.ToString());
                            }
                            break;

                        case PlayitemType.PPT:
                            PPTPlayitem ppt = playitem as PPTPlayitem;
                            xml_writer.WriteStartElement(@"ppt");
                            xml_writer.WriteAttributeString(c_XmlStr_Source, ppt.Content.FilePath);
                            // A PPT item stores a slide click duration instead of dur, and it is
                            // omitted when equal to PPTPlayitem.NullSlideClickDuration.
                            if (ppt.SlideClickDuration != PPTPlayitem.NullSlideClickDuration)
                            {
                                xml_writer.WriteAttributeString(@"slideClickDuration", ppt.SlideClickDuration.ToString());
                            }
                            xml_writer.WriteAttributeString(@"displayMode", ppt.DisplayMode.ToString());
                            break;

                        case PlayitemType.Internal:
                            InternalPlayitem internalPlayitem = playitem as InternalPlayitem;
                            // Internal items have no src. _load_file_v1 recognizes them by element
                            // name and rebuilds them through AddPlayitem(PlayitemType.Internal).
                            xml_writer.WriteStartElement(@"internal");
                            xml_writer.WriteAttributeString(@"type", internalPlayitem.InternalPlayitemType.ToString());
                            // typeId is written only for Widget items whose TypeId is not
                            // Guid.Empty.
                            if ((internalPlayitem.InternalPlayitemType == InternalPlayitemType.Widget) && // 20160531 - for Widget
                                (internalPlayitem.TypeId != Guid.Empty))
                            {
                                xml_writer.WriteAttributeString(@"typeId", internalPlayitem.TypeId.ToString());
                            }
                            if (internalPlayitem.Duration != Playitem.NullDuration)
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, internalPlayitem.Duration.ToString());
                            }
                            break;

                        case PlayitemType.Audio:
                            AudioPlayitem audio = playitem as AudioPlayitem;
                            xml_writer.WriteStartElement(@"audio");
                            xml_writer.WriteAttributeString(c_XmlStr_Source, audio.Content.FilePath);
                            if (audio.Duration != Playitem.NullDuration)
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, audio.Duration.ToString());
                            }
                            break;

                        case PlayitemType.VideoInput:
                            VideoInputPlayitem videoInput = playitem as VideoInputPlayitem;
                            // Video input items are written with no src, which matches
                            // _load_file_v1 creating them by element name alone.
                            xml_writer.WriteStartElement("videoinput");
                            if (videoInput.Duration != Playitem.NullDuration)
                            {
                                xml_writer.WriteAttributeString(c_XmlStr_Duration, videoInput.Duration.ToString());
                            }
                            xml_writer.WriteAttributeString("displayMode", videoInput.DisplayMode.ToString());
                            break;

                        default:
                            // An unhandled type skips the rest of this iteration before any
                            // element is opened, so the item is left out of the file and the
                            // element nesting stays balanced.
                            continue;
                    }

                    // Only items implementing IAnimation whose attribute is not None get an
                    // animate child. Its numbers are formatted with the en-US culture, so the
                    // decimal separator is always a period whatever the machine's culture is.
                    IAnimation animated = playitem as IAnimation;
                    if ((animated != null) && (animated.Animation.Attribute != AnimationAttribute.None))
                    {
                        xml_writer.WriteStartElement(c_XmlStr_Animate);
                        xml_writer.WriteAttributeString("attributeName", animated.Animation.Attribute.ToString());
                        xml_writer.WriteAttributeString("from", animated.Animation.FromPosition.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                        xml_writer.WriteAttributeString("to", animated.Animation.ToPosition.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                        xml_writer.WriteAttributeString("begin", animated.Animation.StartTime.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                        xml_writer.WriteAttributeString(c_XmlStr_Duration, animated.Animation.Duration.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                        xml_writer.WriteEndElement();
                    }

                    // Playitem metas are written after the animate element, as further children of
                    // the item element.
                    foreach (var pair in playitem.GetMetas())
                    {
                        this.insert_xml_element_meta(ref xml_writer, pair.Key, pair.Value);
                    }

                    // Closes the item element opened in the switch above.
                    xml_writer.WriteEndElement();
                }

                // Playlist metas follow all of its items inside the playlist element.
                foreach (var pair in playlist.GetMetas())
                {
                    this.insert_xml_element_meta(ref xml_writer, pair.Key, pair.Value);
                }

                xml_writer.WriteEndElement();
            }
            xml_writer.WriteEndElement();

            xml_writer.WriteStartElement(c_XmlStr_Schedule);
            // The schedule element always targets "display:0"; neither loader reads this
            // attribute.
            xml_writer.WriteAttributeString(@"target", @"display:0");
            // Each timeslot is written with its time range, weekdays, layout GUID, optional mode,
            // and its children grouped into channels.
            foreach (var timeslot in m_TimeslotPool.TimeslotList)
            {
                xml_writer.WriteStartElement(c_XmlStr_Timeslot);
                // Hours come from TotalHours, so times of a day or more are not wrapped. For
                // example, a TimeSpan of one day becomes "24:00:00", which is also the loaders'
                // default end time, and 26 h 5 min becomes "26:05:00".
                xml_writer.WriteAttributeString(c_XmlStr_BeginTime, Math.Floor(timeslot.StartTime.TotalHours).ToString("00") + ":" + timeslot.StartTime.Minutes.ToString("00") + ":" + timeslot.StartTime.Seconds.ToString("00"));
                xml_writer.WriteAttributeString(c_XmlStr_EndTime, Math.Floor(timeslot.EndTime.TotalHours).ToString("00") + ":" + timeslot.EndTime.Minutes.ToString("00") + ":" + timeslot.EndTime.Seconds.ToString("00"));
                // A single weekday is written alone, such as "MON"; a range is written as
                // "MON-FRI". The loaders upper-case this string and pass it to NewTimeslot.
                if (timeslot.BeginWeekday == timeslot.EndWeekday)
                {
                    xml_writer.WriteAttributeString("days", timeslot.BeginWeekday);
                }
                else
                {
                    xml_writer.WriteAttributeString("days", timeslot.BeginWeekday + "-" + timeslot.EndWeekday);
                }
                // The layout is referenced by GUID, so it must also appear under layoutInfo for
                // the loader's SelectLayout lookup to find it.
                xml_writer.WriteAttributeString(c_XmlStr_Layout, timeslot.Layout.UUID.ToString());
                // Modes without a case here write no mode attribute; TimeSlotMode.Loop is one of
                // them, and _load_file_v1 reads a missing mode as Loop.
                switch (timeslot.Mode)
                {
                    case TimeSlotMode.GpioOnceNoneInterruptible:
                        xml_writer.WriteAttributeString(@"mode", @"gpio:onceNoneInterruptible");
                        break;
                    case TimeSlotMode.GpioOnceInterruptible:
                        xml_writer.WriteAttributeString(@"mode", @"gpio:onceInterruptible");
                        break;
                    case TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience:
                        xml_writer.WriteAttributeString(@"mode", @"gpio:onceNoneInterruptibleTriggerWhenAudience");
                        break;
                    case TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience:
                        xml_writer.WriteAttributeString(@"mode", @"gpio:onceInterruptibleTriggerWhenAudience");
                        break;
                    case TimeSlotMode.GpioLoop:
                        xml_writer.WriteAttributeString(@"mode", @"gpio:loop");
                        break;
                    case TimeSlotMode.AudienceLoop:
                        xml_writer.WriteAttributeString(@"mode", @"audience:loop");
                        break;
                    default: break;
                }

                // Splits the children into channels, one per distinct pair of BeginGpio and
                // BeginDefault, in the order each pair first appears. For example, children
                // [A(GPI0,false), B(None,true), C(GPI0,false)] become a channel {A, C} followed by
                // a channel {B}. The loop ends because each pass removes at least the first child.
                List<TimeslotChild> childsCopy = timeslot.ChildsCopy;
                while (childsCopy.Count > 0)
                {
                    // The first remaining child fixes the key of the group being built in this
                    // pass.
                    ChannelBeginType beginGpio = childsCopy[0].BeginGpio;
                    bool beginDefault = childsCopy[0].BeginDefault;
                    List<TimeslotChild> newChildsCopy = new List<TimeslotChild>();
                    newChildsCopy.Add(childsCopy[0]);
                    childsCopy.RemoveAt(0);

                    for (Int32 index = 0; index < childsCopy.Count; ++index)
                    {
                        if ((childsCopy[index].BeginDefault == beginDefault) && (childsCopy[index].BeginGpio == beginGpio))
                        {
                            newChildsCopy.Add(childsCopy[index]);
                            // After RemoveAt the next element moves into this index, so the index
                            // is stepped back; without that, a matching child directly after a
                            // removed one would be skipped and end up in a separate channel.
                            childsCopy.RemoveAt(index);
                            --index;
                        }
                    }

                    // A channel element holds the shared trigger settings as attributes and one
                    // play element per child in the group.
                    xml_writer.WriteStartElement(c_XmlStr_1_Channel);
                {
                    // This inner block only scopes accessKeys. Every set flag appends ";Name" in a
                    // fixed order, and the leading separator is trimmed afterwards. For example,
                    // GPI0 together with A gives ";GPI0;A", which becomes "GPI0;A".
                    string accessKeys = string.Empty;
                    if ((beginGpio & ChannelBeginType.GPI0) == ChannelBeginType.GPI0)
                    {
                        accessKeys += ";GPI0";
                    }
                    if ((beginGpio & ChannelBeginType.GPI1) == ChannelBeginType.GPI1)
                    {
                        accessKeys += ";GPI1";
                    }
                    if ((beginGpio & ChannelBeginType.GPI2) == ChannelBeginType.GPI2)
                    {
                        accessKeys += ";GPI2";
                    }
                    if ((beginGpio & ChannelBeginType.GPI3) == ChannelBeginType.GPI3)
                    {
                        accessKeys += ";GPI3";
                    }
                    if ((beginGpio & ChannelBeginType.GPI4) == ChannelBeginType.GPI4)
                    {
                        accessKeys += ";GPI4";
                    }
                    if ((beginGpio & ChannelBeginType.GPI5) == ChannelBeginType.GPI5)
                    {
                        accessKeys += ";GPI5";
                    }
                    if ((beginGpio & ChannelBeginType.GPI6) == ChannelBeginType.GPI6)
                    {
                        accessKeys += ";GPI6";
                    }
                    if ((beginGpio & ChannelBeginType.GPI7) == ChannelBeginType.GPI7)
                    {
                        accessKeys += ";GPI7";
                    }
                    if ((beginGpio & ChannelBeginType.GPI8) == ChannelBeginType.GPI8)
                    {
                        accessKeys += ";GPI8";
                    }
                    if ((beginGpio & ChannelBeginType.GPI9) == ChannelBeginType.GPI9)
                    {
                        accessKeys += ";GPI9";
                    }
                    if ((beginGpio & ChannelBeginType.GPI10) == ChannelBeginType.GPI10)
                    {
                        accessKeys += ";GPI10";
                    }
                    if ((beginGpio & ChannelBeginType.GPI11) == ChannelBeginType.GPI11)
                    {
                        accessKeys += ";GPI11";
                    }
                    // The flags A to F and Audience use the same check as the GPI flags. Each test
                    // requires all bits of the flag to be set, which is a plain single-bit test
                    // only when each flag is one bit.
                    if ((beginGpio & ChannelBeginType.A) == ChannelBeginType.A)
                    {
                        accessKeys += ";A";
                    }
                    if ((beginGpio & ChannelBeginType.B) == ChannelBeginType.B)
                    {
                        accessKeys += ";B";
                    }
                    if ((beginGpio & ChannelBeginType.C) == ChannelBeginType.C)
                    {
                        accessKeys += ";C";
                    }
                    if ((beginGpio & ChannelBeginType.D) == ChannelBeginType.D)
                    {
                        accessKeys += ";D";
                    }
                    if ((beginGpio & ChannelBeginType.E) == ChannelBeginType.E)
                    {
                        accessKeys += ";E";
                    }
                    if ((beginGpio & ChannelBeginType.F) == ChannelBeginType.F)
                    {
                        accessKeys += ";F";
                    }
                    if ((beginGpio & ChannelBeginType.Audience) == ChannelBeginType.Audience)
                    {
                        accessKeys += ";Audience";
                    }
                    accessKeys = accessKeys.TrimStart(new char[] { ';' });
                    // With no flags set the string is empty and accesskey is left out.
                    // _load_file_v1 then splits an empty string, matches no key, and keeps
                    // ChannelBeginType.None.
                    if (accessKeys.Length > 0)
                    {
                        xml_writer.WriteAttributeString(c_XmlStr_1_AccessKey, accessKeys);
                    }
                }
                    // The default attribute is written only when true; the loader's boolean read
                    // treats a missing attribute as not default.
                    if (beginDefault)
                    {
                        xml_writer.WriteAttributeString(c_XmlStr_1_Default, @"true");
                    }

                    // Each child becomes a play element naming its playlist and region by GUID. On
                    // load the child's rectangle is recreated from that region, so any separate
                    // position a child had is not stored.
                    foreach (TimeslotChild child in newChildsCopy)
                    {
                        xml_writer.WriteStartElement(@"play");
                        xml_writer.WriteAttributeString(c_XmlStr_Playlist, child.Playlist.UUID.ToString());
                        xml_writer.WriteAttributeString(@"defaultRegion", child.Region.UUID.ToString());
                        xml_writer.WriteEndElement(); // play
                    }

                    xml_writer.WriteEndElement(); // channel
                }

                // Timeslot metas come after all channels, still inside the timeslot element.
                foreach (var pair in timeslot.Metas)
                {
                    this.insert_xml_element_meta(ref xml_writer, pair.Key, pair.Value);
                }

                xml_writer.WriteEndElement();
            }
            xml_writer.WriteEndElement();

            xml_writer.WriteEndDocument();
            // Closing the writer flushes and releases the file; nothing after this point can fail
            // back to the caller as false.
            xml_writer.Close();

            return true;
        }

        /// <summary>
        /// Tries the task format first and then the older document format. It returns true as soon
        /// as one succeeds and false when both fail. Each reader starts with Reset, so the older
        /// reader does not inherit anything the failed attempt loaded. Exceptions raised while
        /// parsing values are not caught here and leave this method.
        /// </summary>
        public bool LoadFile(string path)
        {
            if (this._load_file_v1(path))
            {
                return true;
            }
            else if (this._load_file_v0(path))
            {
                // Reached only after the task-format reader has returned false, for example
                // because the file lacks a task root in the task namespace.
                return true;
            }
            else
            {
                // When both readers fail, the schedule holds whatever the older reader built
                // before it stopped, which starts from a Reset state.
                return false;
            }
        }

        /// <summary>
        /// Reads the older format, which has a contentInfo library mapping content ids to file
        /// paths; playitems refer to those ids. The document, contentInfo, playlistInfo and
        /// schedule sections are required, and a missing one returns false. layoutInfo is optional.
        /// Because the XPath starts with "//", each section is found at any depth, not only under a
        /// fixed root.
        /// </summary>
        private bool _load_file_v0(string path)
        {
            this.Reset();

            XmlDocument xml_document = new XmlDocument();
            // Base folder, "Digital Signage" under the user's Personal folder, for content paths
            // that name a file with no directory.
            string content_root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Digital Signage");

            try
            {
                xml_document.Load(path);
            }
            catch
            {
                // Any failure to read or parse the XML, including a missing file, counts as "not
                // this format" rather than an error.
                return false;
            }

            XmlNamespaceManager xml_namespace_manager = new XmlNamespaceManager(xml_document.NameTable);
            xml_namespace_manager.AddNamespace(@"ad", c_XmlNs_0);

            XmlNode xml_root = xml_document.SelectSingleNode(@"//ad:document", xml_namespace_manager);

            if (xml_root == null)
            {
                return false;
            }

            // Only direct meta children of the document element are read; a meta with an empty or
            // missing name is ignored.
            foreach (XmlNode xml_node1 in xml_root)
            {
                if (xml_node1.Name == c_XmlStr_Meta)
                {
                    string name = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Name);
                    if (name.Length > 0)
                    {
                        this.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Value));
                    }
                }
            }

            XmlNode xml_layout = xml_document.SelectSingleNode(@"//ad:layoutInfo", xml_namespace_manager);
            if (xml_layout != null)
            {
                foreach (XmlNode xml_node1 in xml_layout)
                {
                    if (xml_node1.Name == c_XmlStr_Layout)
                    {
                        // Unlike the task-format reader, the layout id and size go through new
                        // Guid and Int32.Parse with no fallback, so malformed or missing text here
                        // throws instead of defaulting.
                        Layout layout = this.m_LayoutPool.RegisterLayout(new Guid(Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Id)));
                        layout.Size = new System.Drawing.Size(Int32.Parse(Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Width)), Int32.Parse(Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Height)));
                        int rotation = 0;
                        // A rotation that does not parse as an integer becomes 0.
                        if (!Int32.TryParse(Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Rotation), out rotation))
                        {
                            rotation = 0;
                        }
                        layout.ScreenRotation = rotation;

                        foreach (XmlNode xml_node2 in xml_node1)
                        {
                            if (xml_node2.Name == c_XmlStr_Region)
                            {
                                // A region with missing attributes defaults to position (0,0) and
                                // size 1280x720.
                                Int32 location_x = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Left, 0);
                                Int32 location_y = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Top, 0);
                                Int32 size_x = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Width, 1280);
                                Int32 size_y = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Height, 720);
                                Region region = layout.RegisterRegion(Xml.GetXmlNodeAttributeGuid(xml_node2, c_XmlStr_Id), location_x, location_y, size_x, size_y);
                                region.ZIndex = Xml.GetXmlNodeAttributeInteger(xml_node2, "z-index", 0);

                                // Every child of a region that has a non-empty name attribute is
                                // taken as a meta entry, whatever its element name is.
                                foreach (XmlNode xml_node3 in xml_node2)
                                {
                                    string name = Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Name);
                                    if (name.Length > 0)
                                    {
                                        region.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Value));
                                    }
                                }
                            }
                        } // for (enumerate region)
                    }
                } // for (enumerate layout)
            }

            XmlNode xml_content = xml_document.SelectSingleNode(@"//ad:contentInfo", xml_namespace_manager);
            if (xml_content == null)
            {
                return false;
            }
            // Each contentInfo child with an id registers one content entry. Children without an
            // id are skipped, and so is the single id tested below.
            foreach (XmlNode xml_node1 in xml_content)
            {
                string uuid = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Id);
                if (uuid.Length == 0)
                {
                    continue;
                }

                // 20151127 - ignore UUID 6af6a6d5-f379-48a9-b588-dce8ce000000
                //
                if (uuid == "6af6a6d5-f379-48a9-b588-dce8ce000000")
                {
                    continue;
                }

                string path1 = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Source);
                if (path1.Length > 0)
                {
                    // A path with no directory part is made absolute under content_root. For
                    // example, "clip.mp4" becomes "<Personal>\Digital Signage\clip.mp4", while
                    // "D:\media\clip.mp4" is kept as it is.
                    if (Path.GetDirectoryName(path1).Length == 0)
                    {
                        path1 = Path.Combine(content_root, path1);
                    }
                }

                Content content;
                // Entries with a src are registered with their file path; entries without one are
                // registered by id alone.
                if (path1.Length > 0)
                {
                    content = this.m_ContentInfo.AddContent(uuid, path1);
                }
                else
                {
                    content = this.m_ContentInfo.AddContent(uuid);
                }
            }

            XmlNode xml_playlist = xml_document.SelectSingleNode(@"//ad:playlistInfo", xml_namespace_manager);
            if (xml_playlist == null)
            {
                return false;
            }
            // Each playlistInfo child with an id becomes a playlist; its children are metas or
            // playitems, and a child that is neither is ignored.
            foreach (XmlNode xml_node1 in xml_playlist)
            {
                string uuid = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Id);
                if (uuid.Length == 0)
                {
                    continue;
                }

                Playlist playlist = this.m_PlaylistPool.NewPlaylist(uuid);
                foreach (XmlNode xml_node2 in xml_node1)
                {
                    if (xml_node2.Name == c_XmlStr_Meta)
                    {
                        string name = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            playlist.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Value));
                        }
                        continue;
                    }

                    // Stays null for unknown elements and for items whose content id is not in the
                    // library, so that nothing is attached to them below.
                    Playitem playitem = null;

                    // A generic play element refers to content by id. The playlist picks the item
                    // type from the content's file path, and the duration is applied afterwards
                    // according to that type.
                    if (xml_node2.Name == @"play")
                    {
                        // -1 marks a missing dur, so only values of 0 or more overwrite the item's
                        // default.
                        Int32 duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, -1);
                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            playitem = playlist.AddPlayitem(content.FilePath);
                            if (playitem == null)
                            {
                                // Nothing is attached when the playlist produces no item for this
                                // file path.
                                continue;
                            }

                            switch (playitem.Type)
                            {
                                case PlayitemType.Video: if (duration > -1) { (playitem as VideoPlayitem).Duration = duration; } break;
                                case PlayitemType.Image: if (duration > -1) { (playitem as ImagePlayitem).Duration = duration; } break;
                                // For PPT items the play element's dur is used as the slide click
                                // duration; other types ignore it.
                                case PlayitemType.PPT: if (duration > -1) { (playitem as PPTPlayitem).SlideClickDuration = duration; } break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // A play element whose content id is not in the library becomes an
                            // internal VideOff item instead of being dropped.
                            playitem = playlist.AddPlayitem(PlayitemType.Internal);
                            (playitem as InternalPlayitem).InternalPlayitemType = InternalPlayitemType.VideOff;
                        }
                    }
                    else if (xml_node2.Name == @"video")                // " <video src=\"video2\" dur=\"10\" displayMode=\"FullScreen\" />"
                    {
                        // The typed elements look content up by its id in the "content" attribute;
                        // when the id is not found, no item is added.
                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            VideoPlayitem video = playlist.AddPlayitem(PlayitemType.Video) as VideoPlayitem;
                            video.Content = content;
                            video.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                            video.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), VideoPlayitem.DefaultDisplayMode);
                            playitem = video;
                        }
                    }
                    else if (xml_node2.Name == @"img")                  // " <img src=\"image1\" dur=\"3.1\" displayMode = \"FullScreen\"/>" + "\r\n" +
                    {
                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            ImagePlayitem image = playlist.AddPlayitem(PlayitemType.Image) as ImagePlayitem;
                            image.Content = content;
                            image.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                            image.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), ImagePlayitem.DefaultDisplayMode);
                            // The transition type and its parameter fall back to ImageTransition's
                            // defaults when absent.
                            image.Transition.Type = (TransitionType)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "transition", typeof(TransitionType), ImageTransition.DefaultType);
                            image.Transition.ParamInt = Xml.GetXmlNodeAttributeInteger(xml_node2, "transitionParamInt", ImageTransition.NullParamInt);
                            playitem = image;
                        }
                    }
                    else if (xml_node2.Name == "ppt")                   // "<ppt src=\"ppt1\" slideClickDuration=\"10.0\" displayMode = \"FullScreen\"/>" + "\r\n" +
                    {
                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            PPTPlayitem ppt = playlist.AddPlayitem(PlayitemType.PPT) as PPTPlayitem;
                            ppt.Content = content;
                            ppt.SlideClickDuration = Xml.GetXmlNodeAttributeDuration(xml_node2, "slideClickDuration", PPTPlayitem.NullSlideClickDuration);
                            playitem = ppt;
                        }
                    }
                    else if (xml_node2.Name == "text")                  // " <text src=\"text1\" dur=\"2.2\"/>" + "\r\n" +
                    {
                        // A text item is always added. It takes content when the id resolves, and
                        // otherwise takes its text from the element's own "text" attribute.
                        TextPlayitem text = playlist.AddPlayitem(PlayitemType.Text) as TextPlayitem;

                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            text.Content = content;
                        }
                        else
                        {
                            text.Text = Xml.GetXmlNodeAttributeString(xml_node2, "text");
                        }

                        // Colors, effect, speed and duration each fall back to TextPlayitem's
                        // defaults or NullDuration when missing or unreadable.
                        text.Foreground = Xml.GetXmlNodeAttributeColor(xml_node2, "foregroundColor", TextPlayitem.DefaultForeground);
                        text.Background = Xml.GetXmlNodeAttributeColor(xml_node2, "backgroundColor", TextPlayitem.DefaultBackground);
                        text.Effect = (TextEffect)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "effect", typeof(TextEffect), TextPlayitem.DefaultEffect);
                        text.Speed = (TextSpeed)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "speed", typeof(TextSpeed), TextPlayitem.DefaultSpeed);
                        text.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);

                        playitem = text;
                    }
                    else if (xml_node2.Name == @"internal")             // " <internal type=\"clock\" timezoneOffset=\"420\" timezoneDst=\"1\" format=\"H:mm:ss\" dur=\"6\"/>" + "\r\n" +
                    {
                        // Internal items need no content. A missing type becomes VideOff, and
                        // typeId is read for any type, not only widgets.
                        InternalPlayitem internalPlayitem = playlist.AddPlayitem(PlayitemType.Internal) as InternalPlayitem;
                        internalPlayitem.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        internalPlayitem.InternalPlayitemType = (InternalPlayitemType)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "type", typeof(InternalPlayitemType), InternalPlayitemType.VideOff);
                        internalPlayitem.TypeId = Xml.GetXmlNodeAttributeGuid(xml_node2, "typeId");
                        playitem = internalPlayitem;
                    }
                    else if (xml_node2.Name == @"audio")                // " <audio src=\"audio1\" dur=\"2.2\"/>" + "\r\n" +
                    {
                        Content content = this.ContentInfo.GetContent(Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content));
                        if (content != null)
                        {
                            AudioPlayitem audio = playlist.AddPlayitem(PlayitemType.Audio) as AudioPlayitem;
                            audio.Content = content;
                            audio.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                            playitem = audio;
                        }
                    }
                    else if (xml_node2.Name == "videoinput")                // " <videoinput src=\"audio1\"/>" + "\r\n" +
                    {
                        // A video input item is added with no content reference.
                        VideoInputPlayitem videoInput = playlist.AddPlayitem(PlayitemType.VideoInput) as VideoInputPlayitem;

                        videoInput.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        videoInput.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), VideoInputPlayitem.DefaultDisplayMode);

                        playitem = videoInput;
                    }

                    // Metas and an animate child are attached only to items that were actually
                    // added. An animate element on an item that does not implement IAnimation is
                    // skipped.
                    if (playitem != null)
                    {
                        foreach (XmlNode xml_node3 in xml_node2)
                        {
                            switch (xml_node3.Name)
                            {
                                case c_XmlStr_Meta:
                                    {
                                        string name = Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Name);
                                        if (name.Length > 0)
                                        {
                                            playitem.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Value));
                                        }
                                    }
                                    break;

                                case c_XmlStr_Animate:
                                    {
                                        IAnimation animated = playitem as IAnimation;
                                        if (animated != null)
                                        {
                                            // Each animation field falls back to its Animation
                                            // default when absent or unreadable.
                                            animated.Animation.Attribute = (AnimationAttribute)Xml.GetXmlNodeAttributeEnumeration(xml_node3, "attributeName", typeof(AnimationAttribute), Animation.DefaultAttribute);
                                            animated.Animation.FromPosition = Xml.GetXmlNodeAttributeInteger(xml_node3, "from", Animation.DefaultFromPosition);
                                            animated.Animation.ToPosition = Xml.GetXmlNodeAttributeInteger(xml_node3, "to", Animation.DefaultToPosition);
                                            animated.Animation.StartTime = Xml.GetXmlNodeAttributeInteger(xml_node3, "begin", Animation.DefaultStartTime);
                                            animated.Animation.Duration = Xml.GetXmlNodeAttributeDuration(xml_node3, c_XmlStr_Duration, Animation.DefaultDuration);
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            XmlNode xml_schedule = xml_document.SelectSingleNode(@"//ad:schedule", xml_namespace_manager);
            if (xml_schedule == null)
            {
                return false;
            }

            // Each schedule child is a timeslot. A missing begin time defaults to "00:00:00", a
            // missing end time to "24:00:00" and missing days to "SUN-SAT".
            foreach (XmlNode xml_node1 in xml_schedule)
            {
                string t1 = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_BeginTime, "00:00:00");
                string t2 = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_EndTime, "24:00:00");
                string w = Xml.GetXmlNodeAttributeString(xml_node1, "days", "SUN-SAT");
                string l = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Layout);
                if (l == string.Empty)
                {
                    // A timeslot without a layout gets a newly created empty layout, whose GUID is
                    // then used for the lookup below.
                    l = m_LayoutPool.NewLayout().UUID.ToString();
                }
                // Days are upper-cased, so "mon-fri" is stored as "MON-FRI".
                TimeSlot time_slot = this.m_TimeslotPool.NewTimeslot(t1, t2, w.ToUpper(), m_LayoutPool.SelectLayout(new Guid(l)));
                foreach (XmlNode xml_node2 in xml_node1)
                {
                    if (xml_node2.Name == c_XmlStr_Meta)
                    {
                        string name = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            time_slot.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Value));
                        }
                        continue;
                    }

                    // Apart from metas, only play children are read; any other element inside a
                    // timeslot is skipped.
                    if (xml_node2.Name != @"play")
                    {
                        continue;
                    }

                    // A play element with a "content" attribute is treated as a playlist GUID and
                    // added as a child without a region. Otherwise the child takes the rectangle
                    // of its defaultRegion in the timeslot's layout.
                    string playlist_type = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Content);
                    if (playlist_type.Length > 0)
                    {
                        time_slot.NewChild(this.PlaylistPool.SelectPlaylist(new Guid(playlist_type)));
                        continue;
                    }

                    Playlist playlist1 = this.m_PlaylistPool.SelectPlaylist(Xml.GetXmlNodeAttributeGuid(xml_node2, c_XmlStr_Playlist));
                    Region region = time_slot.Layout.SelectRegion(Xml.GetXmlNodeAttributeGuid(xml_node2, @"defaultRegion"));

                    // The rectangle is copied from the region at load time, so later changes to
                    // the region do not reach this child through this call.
                    time_slot.NewChild(playlist1, region.Location.X, region.Location.Y, region.Size.Width, region.Size.Height);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the format SaveFile writes. Document, playlistInfo and schedule must sit directly
        /// under the task root in the task namespace, or the method returns false; layoutInfo is
        /// optional. Playitems carry their file path in src instead of going through a content
        /// library.
        /// </summary>
        private bool _load_file_v1(string path)
        {
            this.Reset();

            XmlDocument xml_document = new XmlDocument();
            string content_root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Digital Signage");

            try
            {
                xml_document.Load(path);
            }
            catch
            {
                return false;
            }

            XmlNamespaceManager xml_namespace_manager = new XmlNamespaceManager(xml_document.NameTable);
            xml_namespace_manager.AddNamespace("ad", c_XmlNs_1);

            // The absolute path requires task to be the root element, so an older-format file
            // fails here and LoadFile falls back to _load_file_v0.
            XmlNode xml_root = xml_document.SelectSingleNode(@"/ad:task/ad:document", xml_namespace_manager);

            if (xml_root == null)
            {
                return false;
            }

            foreach (XmlNode xml_node1 in xml_root)
            {
                if (xml_node1.Name == c_XmlStr_Meta)
                {
                    string name = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Name);
                    if (name.Length > 0)
                    {
                        this.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Value));
                    }
                }
            }

            XmlNode xml_layout = xml_document.SelectSingleNode(@"/ad:task/ad:layoutInfo", xml_namespace_manager);
            if (xml_layout != null)
            {
                foreach (XmlNode xml_node1 in xml_layout)
                {
                    if (xml_node1.Name == c_XmlStr_Layout)
                    {
                        // The layout id, size and rotation go through the defaulting readers, so
                        // missing values become zero instead of throwing as in _load_file_v0.
                        Layout layout = this.m_LayoutPool.RegisterLayout(Xml.GetXmlNodeAttributeGuid(xml_node1, c_XmlStr_Id));
                        layout.Size = new System.Drawing.Size(Xml.GetXmlNodeAttributeInteger(xml_node1, c_XmlStr_Width, 0), Xml.GetXmlNodeAttributeInteger(xml_node1, c_XmlStr_Height, 0));
                        layout.ScreenRotation = Xml.GetXmlNodeAttributeInteger(xml_node1, c_XmlStr_Rotation, 0);

                        foreach (XmlNode xml_node2 in xml_node1)
                        {
                            if (xml_node2.Name == c_XmlStr_Region)
                            {
                                Int32 location_x = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Left, 0);
                                Int32 location_y = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Top, 0);
                                Int32 size_x = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Width, 1280);
                                Int32 size_y = Xml.GetXmlNodeAttributeInteger(xml_node2, c_XmlStr_Height, 720);
                                Region region = layout.RegisterRegion(Xml.GetXmlNodeAttributeGuid(xml_node2, c_XmlStr_Id), location_x, location_y, size_x, size_y);
                                region.ZIndex = Xml.GetXmlNodeAttributeInteger(xml_node2, "z-index", 0);
                                // A missing soundLevel means full level, 1.0.
                                region.SoundLevel = Xml.GetXmlNodeAttributeDouble(xml_node2, c_XmlStr_1_SoundLevel, 1.0);

                                foreach (XmlNode xml_node3 in xml_node2)
                                {
                                    string name = Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Name);
                                    if (name.Length > 0)
                                    {
                                        region.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Value));
                                    }
                                }
                            }
                        } // for (enumerate region)
                    }
                } // for (enumerate layout)
            }

            XmlNode xml_playlist = xml_document.SelectSingleNode(@"/ad:task/ad:playlistInfo", xml_namespace_manager);
            if (xml_playlist == null)
            {
                return false;
            }
            foreach (XmlNode xml_node1 in xml_playlist)
            {
                string uuid = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_Id);
                if (uuid.Length == 0)
                {
                    continue;
                }

                // Playlists keep the GUID they were saved with, so timeslot play entries read
                // later can find them through SelectPlaylist.
                Playlist playlist = this.m_PlaylistPool.NewPlaylist(uuid);
                foreach (XmlNode xml_node2 in xml_node1)
                {
                    if (xml_node2.Name == c_XmlStr_Meta)
                    {
                        string name = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            playlist.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Value));
                        }
                        continue;
                    }

                    Playitem playitem = null;

                    Int32 duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, -1);

                    // An item with a src is created from its file path, and the playlist decides
                    // its type. The element name must then match that type, or the attribute and
                    // child reading for this element is skipped.
                    string source = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Source);
                    if (source.Length > 0)
                    {
                        playitem = playlist.AddPlayitem(source);

                        if (xml_node2.Name == @"video")                // " <video dur=\"10\" displayMode=\"FullScreen\" />"
                        {
                            VideoPlayitem video = playitem as VideoPlayitem;
                            if (video == null)
                            {
                                continue;
                            }
                            video.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                            video.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), VideoPlayitem.DefaultDisplayMode);
                        }
                        else if (xml_node2.Name == @"img")                  // " <img dur=\"3.1\" displayMode = \"FullScreen\"/>" + "\r\n" +
                        {
                            ImagePlayitem image = playitem as ImagePlayitem;
                            if (image == null)
                            {
                                continue;
                            }
                            image.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                            image.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), ImagePlayitem.DefaultDisplayMode);
                            image.Transition.Type = (TransitionType)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "transition", typeof(TransitionType), ImageTransition.DefaultType);
                            image.Transition.ParamInt = Xml.GetXmlNodeAttributeInteger(xml_node2, "transitionParamInt", ImageTransition.NullParamInt);
                        }
                        else if (xml_node2.Name == "ppt")                   // "<ppt slideClickDuration=\"10.0\" displayMode = \"FullScreen\"/>" + "\r\n" +
                        {
                            PPTPlayitem ppt = playitem as PPTPlayitem;
                            if (ppt == null)
                            {
                                continue;
                            }
                            ppt.SlideClickDuration = Xml.GetXmlNodeAttributeDuration(xml_node2, "slideClickDuration", PPTPlayitem.NullSlideClickDuration);
                            ppt.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), ImagePlayitem.DefaultDisplayMode);
                        }
                        else if (xml_node2.Name == "text")                  // " <text dur=\"2.2\"/>" + "\r\n" +
                        {
                            TextPlayitem text = playitem as TextPlayitem;
                            if (text == null)
                            {
                                continue;
                            }

                            text.Foreground = Xml.GetXmlNodeAttributeColor(xml_node2, "foregroundColor", TextPlayitem.DefaultForeground);
                            text.Background = Xml.GetXmlNodeAttributeColor(xml_node2, "backgroundColor", TextPlayitem.DefaultBackground);
                            text.Effect = (TextEffect)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "effect", typeof(TextEffect), TextPlayitem.DefaultEffect);
                            text.Speed = (TextSpeed)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "speed", typeof(TextSpeed), TextPlayitem.DefaultSpeed);
                            text.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        }
                        else if (xml_node2.Name == @"audio")                // " <audio dur=\"2.2\"/>" + "\r\n" +
                        {
                            AudioPlayitem audio = playitem as AudioPlayitem;
                            if (audio == null)
                            {
                                continue;
                            }

                            audio.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        }
                        else
                        {
                            // An element with a src but an unrecognized name gets no attributes,
                            // metas or animation from the file.
                            continue;
                        }
                    }
                    else if (xml_node2.Name == @"internal")                // " <internal type=\"clock\" timezoneOffset=\"420\" timezoneDst=\"1\" format=\"H:mm:ss\" dur=\"6\"/>" + "\r\n" +
                    {
                        // Internal and videoinput items have no src and are created from their
                        // element name alone; any other element without a src leaves playitem null
                        // and is ignored.
                        InternalPlayitem internalPlayitem = playlist.AddPlayitem(PlayitemType.Internal) as InternalPlayitem;
                        internalPlayitem.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        internalPlayitem.InternalPlayitemType = (InternalPlayitemType)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "type", typeof(InternalPlayitemType), InternalPlayitemType.VideOff);
                        internalPlayitem.TypeId = Xml.GetXmlNodeAttributeGuid(xml_node2, "typeId");
                        playitem = internalPlayitem;
                    }
                    else if (xml_node2.Name == "videoinput")                // " <videoinput/>" + "\r\n" +
                    {
                        // 20160128 - Make videoinput Playitem as builtin content which will not appear in Content Library.
                        VideoInputPlayitem videoInput = playlist.AddPlayitem(PlayitemType.VideoInput) as VideoInputPlayitem;

                        videoInput.Duration = Xml.GetXmlNodeAttributeDuration(xml_node2, c_XmlStr_Duration, Playitem.NullDuration);
                        videoInput.DisplayMode = (DisplayMode)Xml.GetXmlNodeAttributeEnumeration(xml_node2, "displayMode", typeof(DisplayMode), VideoInputPlayitem.DefaultDisplayMode);

                        playitem = videoInput;
                    }

                    // Metas and animation are attached only when an item was produced; see
                    // _load_file_v0 for the same rules.
                    if (playitem != null)
                    {
                        foreach (XmlNode xml_node3 in xml_node2)
                        {
                            switch (xml_node3.Name)
                            {
                                case c_XmlStr_Meta:
                                    {
                                        string name = Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Name);
                                        if (name.Length > 0)
                                        {
                                            playitem.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node3, c_XmlStr_Value));
                                        }
                                    }
                                    break;

                                case c_XmlStr_Animate:
                                    {
                                        IAnimation animated = playitem as IAnimation;
                                        if (animated != null)
                                        {
                                            animated.Animation.Attribute = (AnimationAttribute)Xml.GetXmlNodeAttributeEnumeration(xml_node3, "attributeName", typeof(AnimationAttribute), Animation.DefaultAttribute);
                                            animated.Animation.FromPosition = Xml.GetXmlNodeAttributeInteger(xml_node3, "from", Animation.DefaultFromPosition);
                                            animated.Animation.ToPosition = Xml.GetXmlNodeAttributeInteger(xml_node3, "to", Animation.DefaultToPosition);
                                            animated.Animation.StartTime = Xml.GetXmlNodeAttributeInteger(xml_node3, "begin", Animation.DefaultStartTime);
                                            animated.Animation.Duration = Xml.GetXmlNodeAttributeDuration(xml_node3, c_XmlStr_Duration, Animation.DefaultDuration);
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            XmlNode xml_schedule = xml_document.SelectSingleNode(@"/ad:task/ad:schedule", xml_namespace_manager);
            if (xml_schedule == null)
            {
                return false;
            }

            // Timeslot defaults match _load_file_v0: from "00:00:00" to "24:00:00" on "SUN-SAT",
            // with a new layout when none is given.
            foreach (XmlNode xml_node1 in xml_schedule)
            {
                String t1 = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_BeginTime, "00:00:00");
                String t2 = Xml.GetXmlNodeAttributeString(xml_node1, c_XmlStr_EndTime, "24:00:00");
                String w = Xml.GetXmlNodeAttributeString(xml_node1, "days", "SUN-SAT");
                Guid l = Xml.GetXmlNodeAttributeGuid(xml_node1, c_XmlStr_Layout);
                if (l == Guid.Empty)
                {
                    l = m_LayoutPool.NewLayout().UUID;
                }
                TimeSlot time_slot = this.m_TimeslotPool.NewTimeslot(t1, t2, w.ToUpper(), m_LayoutPool.SelectLayout(l));
                string mode = Xml.GetXmlNodeAttributeString(xml_node1, "mode");
                // The default label shares the "loop" branch, so a missing or unknown mode is read
                // as TimeSlotMode.Loop. This matches SaveFile, which writes no mode attribute for
                // Loop.
                switch (mode)
                {
                    default:
                    case "loop":
                        time_slot.Mode = TimeSlotMode.Loop;
                        break;
                    case "gpio:once":
                        time_slot.Mode = TimeSlotMode.GpioOnceUndefine;
                        break;
                    case "gpio:onceNoneInterruptible":
                        time_slot.Mode = TimeSlotMode.GpioOnceNoneInterruptible;
                        break;
                    case "gpio:onceInterruptible":
                        time_slot.Mode = TimeSlotMode.GpioOnceInterruptible;
                        break;
                    case "gpio:onceNoneInterruptibleTriggerWhenAudience":
                        time_slot.Mode = TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience;
                        break;
                    case "gpio:onceInterruptibleTriggerWhenAudience":
                        time_slot.Mode = TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience;
                        break;
                    case "gpio:loop":
                        time_slot.Mode = TimeSlotMode.GpioLoop;
                        break;
                    case "audience:loop":
                        time_slot.Mode = TimeSlotMode.AudienceLoop;
                        break;
                }

                foreach (XmlNode xml_node2 in xml_node1)
                {
                    if (xml_node2.Name == c_XmlStr_Meta)
                    {
                        string name = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            time_slot.SetMetaValue(name, Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_Value));
                        }
                        continue;
                    }

                    // Each channel rebuilds the trigger flags and default flag that SaveFile
                    // grouped by, then gives them to every play child of that channel.
                    if (xml_node2.Name == c_XmlStr_1_Channel)
                    {
                        String keys = Xml.GetXmlNodeAttributeString(xml_node2, c_XmlStr_1_AccessKey);
                        ChannelBeginType beginGpio = ChannelBeginType.None;
                        // Splitting "GPI0;A" yields "GPI0" and "A", which are OR-ed into one flag
                        // set. Unknown names and the empty piece from a missing attribute are
                        // ignored, leaving None.
                        foreach (string key in keys.Split(new char[] { ';' }))
                        {
                            switch (key)
                            {
                                case "GPI0": beginGpio |= ChannelBeginType.GPI0; break;
                                case "GPI1": beginGpio |= ChannelBeginType.GPI1; break;
                                case "GPI2": beginGpio |= ChannelBeginType.GPI2; break;
                                case "GPI3": beginGpio |= ChannelBeginType.GPI3; break;
                                case "GPI4": beginGpio |= ChannelBeginType.GPI4; break;
                                case "GPI5": beginGpio |= ChannelBeginType.GPI5; break;
                                case "GPI6": beginGpio |= ChannelBeginType.GPI6; break;
                                case "GPI7": beginGpio |= ChannelBeginType.GPI7; break;
                                case "GPI8": beginGpio |= ChannelBeginType.GPI8; break;
                                case "GPI9": beginGpio |= ChannelBeginType.GPI9; break;
                                case "GPI10": beginGpio |= ChannelBeginType.GPI10; break;
                                case "GPI11": beginGpio |= ChannelBeginType.GPI11; break;
                                case "A": beginGpio |= ChannelBeginType.A; break;
                                case "B": beginGpio |= ChannelBeginType.B; break;
                                case "C": beginGpio |= ChannelBeginType.C; break;
                                case "D": beginGpio |= ChannelBeginType.D; break;
                                case "E": beginGpio |= ChannelBeginType.E; break;
                                case "F": beginGpio |= ChannelBeginType.F; break;
                                case "Audience": beginGpio |= ChannelBeginType.Audience; break;
                                default:
                                    break;
                            }
                        }

                        bool beginDefault = Xml.GetXmlNodeAttributeBoolean(xml_node2, c_XmlStr_1_Default);

                        // The play children are selected with the "ad" prefix because they inherit
                        // the task namespace; an unprefixed "play" path would match nothing.
                        foreach (XmlNode xml_node3 in xml_node2.SelectNodes("ad:play", xml_namespace_manager))
                        {
                            Playlist playlist = this.m_PlaylistPool.SelectPlaylist(Xml.GetXmlNodeAttributeGuid(xml_node3, c_XmlStr_Playlist));
                            Region region = time_slot.Layout.SelectRegion(Xml.GetXmlNodeAttributeGuid(xml_node3, @"defaultRegion"));
                            // Each child takes its defaultRegion's rectangle from the timeslot's
                            // layout and then the channel's shared trigger settings. This reverses
                            // the grouping done in SaveFile.
                            TimeslotChild child = time_slot.NewChild(playlist, region.Location.X, region.Location.Y, region.Size.Width, region.Size.Height);
                            child.BeginGpio = beginGpio;
                            child.BeginDefault = beginDefault;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds an independent copy by writing this schedule to a temporary file and reading it
        /// into a new Schedule. Only what SaveFile writes and _load_file_v1 reads survives the
        /// round trip, and GUIDs are kept. The copy shares no pool instances with this schedule.
        /// </summary>
        public Schedule Clone()
        {
            Schedule ret = new Schedule();

            // GetTempFileName creates an empty file and returns its path; SaveFile then overwrites
            // it.
            string temp = Path.GetTempFileName();

            // -1 gives compact output; the return values of the save and the load are not checked.
            this.SaveFile(temp, -1);
            ret.LoadFile(temp);

            // The temporary file is removed once loading has finished reading it.
            System.IO.File.Delete(temp);

            return ret;
        }

        /// <summary>
        /// Writes one meta element with name and value attributes at the writer's current position.
        /// Callers use it for the document, regions, playitems, playlists and timeslots, each time
        /// before closing the enclosing element so the meta lands inside it.
        /// </summary>
        private void insert_xml_element_meta(ref XmlTextWriter xml_writer, string name, string value)
        {
            xml_writer.WriteStartElement(c_XmlStr_Meta);
            xml_writer.WriteAttributeString(c_XmlStr_Name, name);
            xml_writer.WriteAttributeString(c_XmlStr_Value, value);
            xml_writer.WriteEndElement();
        }

        #endregion
    }
}
