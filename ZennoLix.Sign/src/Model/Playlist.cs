/*
 * Keeps one playlist in memory and stores it as config.xml in the playlist's own folder, next to
 * one .tsk package for each presentation it uses. Load reads the settings and then rebuilds a tree
 * of time slots, slides and activities whose leaves are Presentation objects, using a reader
 * chosen by the file's version. Property setters, AddTimeSlot and the Update callback from
 * attached components set IsContentChanged, which raises ContentChanged. Save clears that flag,
 * stamps a new time and key, writes config.xml, repacks changed presentations on parallel tasks
 * and deletes .tsk files nothing refers to any more. Duplicate, ContentSnapshoot and Backup walk
 * the same tree to copy it.
 */
using ZennoLix.Localization;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using ZipFile = System.IO.Compression.ZipFile;
using File = System.IO.File;
using ZennoLixID = ZennoLix.Utility.Id;

namespace ZennoLix.Sign.Model
{
    /// <summary>
    /// Derives from Observer. Each composite, time slot and activity this class attaches itself to
    /// can report changes through the Update override below.
    /// </summary>
    public class Playlist : Observer, IPlaylist
    {
        #region const data
        /// <summary>
        /// The Name setter cuts longer names to this many characters. For example, a 130-character
        /// name keeps its first 100.
        /// </summary>
        private const int MAX_PLAYLIST_NAME_LENGTH = 100;
        /// <summary>
        /// File name of the settings document. Both the reader and Save join it to _dirpath, and it
        /// is internal so other classes in the assembly can build the same path.
        /// </summary>
        internal static readonly String STR_CONFIG_FILENAME = "config.xml";
        /// <summary>
        /// Save writes this value into root/version. On load, _load_content accepts 1.0.0, 1.0.1
        /// and 1.0.2 and throws on any other value, so every file this class writes is read back by
        /// the 1.0.2 reader.
        /// </summary>
        private static readonly String STR_CONFIG_VERSION = "1.0.2";
        #endregion

        #region definition of public event handlers
        /// <summary>
        /// Raised from the IsContentChanged setter with this playlist's ID, only when the flag
        /// actually flips, in either direction.
        /// </summary>
        public event EventHandler<Guid> ContentChanged;
        /// <summary>
        /// Raised from Update when an attached subject reports a thumbnail-only change. That path
        /// leaves IsContentChanged untouched.
        /// </summary>
        public event EventHandler<Guid> ThumbnailChanged;
        public delegate void LEDSettingUpdateEventHandler(object sender, LEDSettingUpdateEventArgs args);
        public event LEDSettingUpdateEventHandler LEDSettingUpdated;
        /// <summary>
        /// Both LED setters call this with the current pair of values, so a handler always sees the
        /// enabled flag and the mode together, not only the one that changed. Load writes the LED
        /// fields directly and raises nothing.
        /// </summary>
        private void OnLEDSettingUpdated(Boolean isEnabled, LEDMode newMode)
        {
            if (LEDSettingUpdated != null)
            {
                LEDSettingUpdated(this, new LEDSettingUpdateEventArgs(isEnabled, newMode));
            }
        }
        public event EventHandler<PlaylistBackupEventArgs> BackupProgressUpdated;
        /// <summary>
        /// Backup reports each step through here, and the status defaults to InProgress. The last
        /// call of a run carries either Fail with an error text or Success with the full path of
        /// the written .pls file.
        /// </summary>
        private void OnBackupProgressChanged(String message, BackupStatus status = BackupStatus.InProgress)
        {
            if (BackupProgressUpdated != null)
            {
                BackupProgressUpdated(this, new PlaylistBackupEventArgs(status, message));
            }
        }
        public event EventHandler ExportSettingsChanged;
        /// <summary>
        /// Raised by the ExportSettings setter only when the stored settings report a change. The
        /// event arguments are null.
        /// </summary>
        private void OnExportSettingsChanged()
        {
            if (ExportSettingsChanged != null)
            {
                ExportSettingsChanged(this, null);
            }
        }
        #endregion

        #region Public members
        /// <summary>
        /// 提供給何人(Client or Creative application)來判斷以載入的子物件是否需要被再次更新，以避免每次互動都不斷重新產生
        /// </summary>
        public Guid UpdatedKey
        {
            // Save replaces the key with a new Guid whenever IsContentChanged is set, and Load
            // restores the stored one. Equal keys therefore mean the same saved content. The
            // private setter is used when a snapshot copies this value.
            get
            {
                return this._updatedKey;
            }
            private set { this._updatedKey = value; }
        }
        public Guid ID
        {
            // Set only by the full constructor or read from root/guid by Load.
            // GetPlaylistCacheFolderName also derives the cache folder name from it.
            get
            {
                return this._id;
            }
        }
        public DateTime UpdatedTime
        {
            // Local time taken from DateTime.Now and refreshed by Save only when content has
            // changed. Save writes it in the round-trip "o" format and Load reads it back with the
            // invariant culture.
            get
            {
                return _updatedTime;
            }
            private set { _updatedTime = value; }
        }
        public DateTime ModifyTimeUtc
        {
            // Returns UpdatedTime as it is; no conversion to UTC is performed here.
            get
            {
                return this.UpdatedTime;
            }
        }
        /// <summary>
        /// Root of the time-slot tree. The setter detaches this playlist from the old root but does
        /// not attach it to the new one. _addTimeSlot attaches the root when it creates it, so code
        /// that assigns a root directly must call Attach itself to get Update callbacks.
        /// </summary>
        public Component Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (_content != value)
                {
                    if (_content != null) { _content.Detach(this); }
                    _content = value;
                }
            }
        }
        public System.Drawing.Image Thumbnail
        {
            // Null while no content tree exists; otherwise the thumbnail of the root component.
            get
            {
                System.Drawing.Image image = null;
                if (this.Content != null)
                {
                    image = this.Content.Thumbnail;
                }
                return image;
            }
        }
        public Uri ThumbnailPath
        {
            // Null while no content tree exists, matching Thumbnail.
            get
            {
                if (this.Content == null)
                {
                    return null;
                }
                return this.Content.ThumbnailPath;
            }
        }
        /// <summary>
        /// Plain field access. Unlike most settings here, changing it does not mark the playlist
        /// changed. Save persists it and Load parses it back with Enum.Parse.
        /// </summary>
        public TemplateSpecialType TemplateSpecialType
        {
            get { return _templateSpecialType; }
            set { _templateSpecialType = value; }
        }
        /// <summary>內容變更註記，此設定會牽動Update Time的動態修改及時間點</summary>
        public bool IsContentChanged
        {
            get
            {
                return this._contentChanged;
            }
            // Events fire only on a real transition. The first setter call during Load that sets
            // the flag raises ContentChanged, and the reset to false at the end of Load raises it
            // again.
            private set
            {
                if(_contentChanged != value)
                {
                    this._contentChanged = value;
                    if( this.ContentChanged != null )
                    {
                        this.ContentChanged(this, this.ID);
                    }
                }
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            // The value must not be null, because its Length is read first. Save stores the name
            // in a CDATA section, so markup characters in it are written as they are.
            set
            {
                if (value.Length > Playlist.MAX_PLAYLIST_NAME_LENGTH)
                {
                    value = value.Substring(0, Playlist.MAX_PLAYLIST_NAME_LENGTH);
                }
                _name = value;
            }
        }
        public string RootDirectory { get { return this._dirpath; } }
        /// <summary>
        /// False after the path-only constructor until Load or LoadContent builds the tree. The
        /// full constructor sets it to true because a new playlist has nothing on disk to read.
        /// </summary>
        public bool IsContentLoaded { get; private set; }
        /// <summary>
        /// Replaced only by the full constructor or by root/FuncFilter in Load. Save writes back
        /// its FuncFilterType.
        /// </summary>
        private PlaylistFuncFilter _funcFilter = PlaylistFuncFilter.NoFuncFilter;
        public PlaylistFuncFilter FuncFilter
        {
            get { return this._funcFilter; }
        }
        public bool IsRS232Enable
        {
            get { return _isRS232Enabled; }
            set
            {
                // Only a real change marks the playlist changed. Load assigns this through the
                // setter, and the reset at the end of Load clears the flag again.
                if(_isRS232Enabled != value)
                {
                    _isRS232Enabled = value;
                    IsContentChanged = true;
                }
            }
        }
        public string SelectedRS232ProtcolName
        {
            get { return _selectRS232ProtcolName; }
            // Unlike the other setters, this one marks the playlist changed even when the same
            // name is assigned again.
            set
            {
                _selectRS232ProtcolName = value;
                IsContentChanged = true;
            }
        }
        public Boolean IsLEDEnable
        {
            get { return this._enableLED; }
            set
            {
                // The change flag is set before LEDSettingUpdated is raised, so handlers already
                // see IsContentChanged as true.
                if (this._enableLED != value)
                {
                    this._enableLED = value;
                    this.IsContentChanged = true;
                    this.OnLEDSettingUpdated(this._enableLED, this._ledMode);
                }
            }
        }
        public LEDMode LEDMode
        {
            get { return this._ledMode; }
            set
            {
                // Same order as IsLEDEnable: flag first, then the event carrying both the enabled
                // state and the new mode.
                if (this._ledMode != value)
                {
                    this._ledMode = value;
                    this.IsContentChanged = true;
                    this.OnLEDSettingUpdated(this._enableLED, this._ledMode);
                }
            }
        }
        public LEDPlaylistMode LEDPlaylistMode
        {
            get { return this._ledPlaylistMode; }
            set
            {
                // Selects which extra attributes Save writes under the ByPlaylist element and
                // which ones Load reads: interval for Random, color and blink settings for Static.
                if (this._ledPlaylistMode != value)
                {
                    this._ledPlaylistMode = value;
                    this.IsContentChanged = true;
                }
            }
        }
        public Double LEDRandomInterval
        {
            // Used only when LEDPlaylistMode is Random. Save writes it then, and Load reads it
            // only then, otherwise leaving the default.
            get { return this._ledRandomInterval; }
            set
            {
                if (this._ledRandomInterval != value)
                {
                    this._ledRandomInterval = value;
                    this.IsContentChanged = true;
                }
            }
        }
        public Double LEDStaticBlinkInterval
        {
            // Used only in Static mode, together with LEDStaticBlinkEnable and the color. In
            // Random mode Save omits it and Load keeps the current value.
            get
            {
                return this._ledStaticBlinkInterval;
            }
            set
            {
                if (this._ledStaticBlinkInterval != value)
                {
                    this._ledStaticBlinkInterval = value;
                    this.IsContentChanged = true;
                }
            }
        }
        public Boolean LEDStaticBlinkEnable
        {
            get
            {
                return this._ledStaticBlinkEnable;
            }
            set
            {
                if (this._ledStaticBlinkEnable != value)
                {
                    this._ledStaticBlinkEnable = value;
                    this.IsContentChanged = true;
                }
            }
        }
        public String LEDStaticColorText
        {
            // The color as text, the form stored in the Lightbar element. Load copies the
            // attribute straight into this field without converting it.
            get { return this._ledStaticColorText; }
        }
        public System.Windows.Media.Brush LEDStaticColor
        {
            // Each read parses the text into a new brush. The as-cast gives null when the parsed
            // brush is not a SolidColorBrush.
            get { return new BrushConverter().ConvertFromString(this._ledStaticColorText) as SolidColorBrush; }
            set
            {
                // The brush is turned back into text and compared ignoring case. Assigning a brush
                // of the stored color therefore leaves IsContentChanged alone.
                String colorString = new BrushConverter().ConvertToString(value);

                if (!this._ledStaticColorText.Equals(colorString, System.StringComparison.OrdinalIgnoreCase))
                {
                    this._ledStaticColorText = colorString;
                    this.IsContentChanged = true;
                }
            }
        }
        /// <summary>
        /// Returns a new array on each call. Callers change the list only through AddPlayer and
        /// RemovePlayer.
        /// </summary>
        public Guid[] PlayerID { get { return this._player.ToArray(); } }
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                // Values outside 0..100 are dropped without error; for example, 150 leaves the old
                // volume in place. Any value in range marks the playlist changed, even the current
                // one.
                if( value >= 0 && value <= 100 )
                {
                    _volume = value;
                    IsContentChanged = true;
                }
            }
        }
        public Boolean IsSyncronizePlaybackEnable
        {
            get { return this._bSyncronizePlayback; }
            set
            {
                if (value != this._bSyncronizePlayback)
                {
                    this._bSyncronizePlayback = value;
                    this.IsContentChanged = true;
                }
            }
        }
        public ExportSettings ExportSettings
        {
            // Each read builds a new ExportSettings from the stored field. The setter passes the
            // value to the stored object's Update and raises ExportSettingsChanged only when
            // Update returns true.
            get { return new ExportSettings(this._exportsettings); }
            set
            {
                if (this._exportsettings.Update(value))
                    OnExportSettingsChanged();
            }
        }
        #endregion

        #region member functions
        /// <summary>
        /// Rebuilds only the time-slot tree from config.xml and leaves the other settings as they
        /// are. Unlike Load, it does not set Content to null first, so time slots are added onto
        /// the current root. Any failure, including an exception while loading, leaves Content null
        /// and returns false.
        /// </summary>
        public Boolean LoadContent()
        {
            XmlDocument xmldoc;
            if ( _get_config_xml( out xmldoc ).IsFault )
            {
                return false;
            }

            try // memory cache maybe failed and raise exception
            {
                CommonResult loadResult = this._load_content( xmldoc );
                IsContentChanged = false;
                if ( !loadResult.IsFault )
                {
                    IsContentLoaded = true;
                    return true;
                }
                else
                {
                    Content = null;
                    return false;
                }
            }
            catch { Content = null; return false; }
        }
        public void ReleaseMemoryCachedData()
        {
            // Lets the content tree drop its cached data, then clears the change flag without
            // saving, so edits not yet saved are no longer flagged.
            if (this.Content != null) { this.Content.ReleaseCache(); }
            IsContentChanged = false;
        }
        //
        // Summary:
        //     Change contents of the associated objects(aggregated objects)
        //
        // Parameters:
        //   theChangedSubject:
        //     Subject theChangedSubject
        //
        //   param:
        //     Parameters to pass to "the associated subjects" through “Attach,” the
        //     purpose is the "the associated subjects" can invoke their own methods according
        //     to the circumstance
        public override void Update(Subject theChangedSubject, object param)
        {
            // Only a payload that implements IPresentationDataChanged with ChangedType.Thumbnail
            // takes this branch. Every other notification, including a null param, marks the
            // playlist changed.
            if (param is IPresentationDataChanged && (param as IPresentationDataChanged).ChangedType == ChangedType.Thumbnail) // thumbnail changed(only)
            {
                if (ThumbnailChanged != null)
                {
                    ThumbnailChanged(this, this.ID);
                }
            }
            else
            {
                IsContentChanged = true;
            }
        }

        /// <summary>
        /// Reads the whole config.xml. The version, guid, name, updatedTime, updatedKey and player
        /// tags are required, and an absent one returns Fail naming the tag. The remaining settings
        /// are optional and keep their current values when absent. Any exception, such as a
        /// malformed Guid or unknown enum text, is caught and returned as Fail with the full
        /// exception text.
        /// </summary>
        internal CommonResult Load(Boolean loadContent = true)
        {
            try
            {
                XmlDocument xmldoc;
                CommonResult getDocResult = _get_config_xml(out xmldoc);
                if ( getDocResult.IsFault )
                {
                    return getDocResult;
                }

                // Checked here as well as in _load_content, so a file without a version fails
                // before any field of this object is overwritten.
                string version = this._get_config_version(xmldoc);
                if ( string.IsNullOrEmpty( version ) )
                {
                    return CommonResult.Fail("Config.xml format error. No root/version tag");
                }
                

                // Fields are assigned as each tag is read, so a failure part-way through leaves
                // the earlier fields already replaced; nothing is rolled back.
                XmlNode xnode_name = null;
                // load id(guid)
                {
                    XmlNode xnode_id = null;
                    if ( ( xnode_id = xmldoc.SelectSingleNode( "root/guid" ) ) == null )
                    {
                        return CommonResult.Fail("Config.xml format error. No root/guid tag");
                    }
                    this._id = new Guid(xnode_id.InnerText);
                }
                // load name
                {
                    if ( ( xnode_name = xmldoc.SelectSingleNode( "root/name" ) ) == null )
                    {
                        return CommonResult.Fail("Config.xml format error. No root/name tag");
                    }
                    // Goes through the Name setter, so a stored name longer than 100 characters is
                    // cut on load.
                    this.Name = xnode_name.InnerText;
                }
                // load updated time
                {
                    XmlNode xnode_updatetime = null;
                    if ( ( xnode_updatetime = xmldoc.SelectSingleNode( "root/updatedTime" ) ) == null )
                    {
                        return CommonResult.Fail("Config.xml format error. No root/updatedTime tag");
                    }
                    // Parsed with the invariant culture to match the "o" format that Save writes.
                    this._updatedTime = Convert.ToDateTime( xnode_updatetime.InnerText, System.Globalization.CultureInfo.InvariantCulture );
                }
                // load updated key
                {
                    XmlNode xnode_updatekey = null;
                    if ( ( xnode_updatekey = xmldoc.SelectSingleNode( "root/updatedKey" ) ) == null )
                    {
                        return CommonResult.Fail("Config.xml format error. No root/updatedKey tag");
                    }
                    this._updatedKey = new Guid( xnode_updatekey.InnerText );
                }
                // load players
                {
                    XmlNode xnode_playerlist = null;
                    if ( ( xnode_playerlist = xmldoc.SelectSingleNode( "root/player" ) ) == null )
                    {
                        return CommonResult.Fail("Config.xml format error. No root/player tag");
                    }
                    this._player.Clear();
                    // Entries that are not valid GUIDs are skipped. An empty player element splits
                    // into one empty string and so yields an empty list. IDs are added to the list
                    // directly rather than through AddPlayer, so repeats in the file are kept and
                    // no change is flagged.
                    foreach ( String playerString in xnode_playerlist.InnerText.Split( new char[] { ',' } ) )
                    {
                        Guid eachPlayerID;
                        if ( Guid.TryParse( playerString, out eachPlayerID ) )
                        {
                            this._player.Add( eachPlayerID );
                        }
                    }
                }
                // load exportsettings
                {
                    XmlNode xnode_exportsettings = null;
                    if ((xnode_exportsettings = xmldoc.SelectSingleNode("root/exportsettings")) != null)
                    {
                        XmlNode xnode_mode = xnode_exportsettings.SelectSingleNode("mode");
                        PlaylistExportMode mode;
                        // Only CloudServer mode is applied to the playlist here; any other parsed
                        // mode is built and then dropped. A serverid that is not a GUID turns the
                        // mode into Unknow and skips the assignment. An absent serverid keeps
                        // CloudServer with Parameters not assigned.
                        if (xnode_mode != null
                            && Enum.TryParse(xnode_mode.InnerText, out mode))
                        {
                            ExportSettings exportsettings = new Sign.Model.ExportSettings();
                            exportsettings.Mode = mode;
                            if (mode == PlaylistExportMode.CloudServer)
                            {
                                Guid cssid = Guid.Empty;
                                XmlNode xnode_cssid = xnode_exportsettings.SelectSingleNode("serverid");
                                if (xnode_cssid != null)
                                {
                                    if (Guid.TryParse(xnode_cssid.InnerText, out cssid))
                                        exportsettings.Parameters = cssid;
                                    else exportsettings.Mode = PlaylistExportMode.Unknow;
                                }
                                if (exportsettings.Mode != PlaylistExportMode.Unknow)
                                    this.ExportSettings = exportsettings;
                            }
                        }
                    }
                }
                // load volume
                {
                    // From here on, optional settings go through their public setters, which set
                    // IsContentChanged and raise ContentChanged. The reset near the end of Load
                    // clears the flag again.
                    XmlNode xnode_volume = null;
                    if ((xnode_volume = xmldoc.SelectSingleNode("root/volume")) != null)
                    {
                        // Convert.ToInt32 throws on non-numeric text, which fails the whole Load
                        // through the catch. A number outside 0..100 is dropped by the Volume
                        // setter.
                        Volume = Convert.ToInt32(xnode_volume.InnerText);
                    }
                }
                // load syncronize playback
                {
                    XmlNode xnode_syncronize_playback = null;
                    if ((xnode_syncronize_playback = xmldoc.SelectSingleNode("root/SyncronizePlayback")) != null)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case, the form
                        // that bool.ToString writes in Save.
                        IsSyncronizePlaybackEnable = Convert.ToBoolean(xnode_syncronize_playback.InnerText);
                    }
                }
                // load rs232
                {
                    XmlNode xnode_RS232Enable = null;
                    if ((xnode_RS232Enable = xmldoc.SelectSingleNode("root/RS232Enable")) != null)
                    {
                        IsRS232Enable = Convert.ToBoolean(xnode_RS232Enable.InnerText);
                    }
                }
                // load last selected rs232
                {
                    XmlNode xnode_selectRS232 = null;
                    if ((xnode_selectRS232 = xmldoc.SelectSingleNode("root/LastRS232Protocol")) != null)
                    {
                        SelectedRS232ProtcolName = xnode_selectRS232.InnerText;
                    }
                }
                // load led lightbar
                {
                    XmlNode xnode_LEDLightbar = null;
                    if ((xnode_LEDLightbar = xmldoc.SelectSingleNode("root/Lightbar")) != null)
                    {
                        // LED values are written to the fields, not the properties, so loading
                        // raises no LEDSettingUpdated event and sets no change flag. Enum.Parse
                        // throws on unknown text, which fails the whole Load.
                        if (xnode_LEDLightbar.Attributes["mode"] != null)
                        {
                            this._ledMode = (LEDMode)Enum.Parse(typeof(LEDMode), xnode_LEDLightbar.Attributes["mode"].Value);
                        }
                        if (xnode_LEDLightbar.Attributes["enabled"] != null)
                        {
                            this._enableLED = Convert.ToBoolean(xnode_LEDLightbar.Attributes["enabled"].Value);
                        }
                        // The child element is named after the enum member, so it is ByPlaylist,
                        // the same element Save creates. Only the attributes for the stored
                        // LEDPlaylistMode are read.
                        if ((xnode_LEDLightbar = xnode_LEDLightbar.SelectSingleNode(LEDMode.ByPlaylist.ToString())) != null)
                        {
                            if (xnode_LEDLightbar.Attributes["type"] != null)
                            {
                                this._ledPlaylistMode = (LEDPlaylistMode)Enum.Parse(typeof(LEDPlaylistMode), xnode_LEDLightbar.Attributes["type"].Value);
                            }
                            if (this.LEDPlaylistMode == LEDPlaylistMode.Random)
                            {
                                if (xnode_LEDLightbar.Attributes["interval"] != null)
                                {
                                    this._ledRandomInterval = Double.Parse(xnode_LEDLightbar.Attributes["interval"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (this.LEDPlaylistMode == LEDPlaylistMode.Static)
                            {
                                if (xnode_LEDLightbar.Attributes["color"] != null)
                                {
                                    // The text is stored without conversion. It is first parsed
                                    // into a brush when LEDStaticColor is read.
                                    this._ledStaticColorText = xnode_LEDLightbar.Attributes["color"].Value;
                                }
                                if (xnode_LEDLightbar.Attributes["blinkEnable"] != null)
                                {
                                    this._ledStaticBlinkEnable = Convert.ToBoolean(xnode_LEDLightbar.Attributes["blinkEnable"].Value);
                                }
                                if (xnode_LEDLightbar.Attributes["blinkInterval"] != null)
                                {
                                    this._ledStaticBlinkInterval = Double.Parse(xnode_LEDLightbar.Attributes["blinkInterval"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }

                // load TemplateSpecialType
                {
                    XmlNode xnode_templatespecialtype = null;
                    if ((xnode_templatespecialtype = xmldoc.SelectSingleNode("root/TemplateSpecialType")) != null)
                    {
                        // Assigned through the property, which flags no change. An unknown name
                        // makes Enum.Parse throw, and Load fails.
                        TemplateSpecialType = (TemplateSpecialType)Enum.Parse(typeof(TemplateSpecialType), xnode_templatespecialtype.InnerText);
                    }
                }
                // load func filter
                {
                    XmlNode xnode_funcfilter = null;
                    if ((xnode_funcfilter = xmldoc.SelectSingleNode("root/FuncFilter")) != null)
                    {
                        this._funcFilter = new PlaylistFuncFilter(xnode_funcfilter.InnerText);
                    }
                }

                // Setting Content to null detaches this playlist from the old tree before a new
                // one is built, so a second Load does not add time slots onto the first load's
                // tree.
                this.Content = null;
                CommonResult loadContentResult = CommonResult.Success();
                if ( loadContent )
                {
                    // When loadContent is false, only the settings are read, Content stays null
                    // and the result is Success.
                    loadContentResult = this._load_content(xmldoc);
                }
                // Leaves IsContentLoaded false when only the settings were read, so a later
                // LoadContent is still needed for the tree.
                this.IsContentLoaded = loadContent; // Issue 2011.06.21: Set IsContentLoaded before set IsContentChanged, let Marker can detect the playlist is loaded and then re-use it!
                IsContentChanged = false;
                return loadContentResult;
            }
            catch (Exception exp)
            {
                return CommonResult.Fail("Load playlist failed. Error = " + exp.ToString());
            }
        }

        /// <summary>
        /// Loads &lt;dir&gt;\config.xml. An empty _dirpath, a file that cannot be opened or
        /// malformed XML comes back as Fail with the exception message and xmldoc set to null.
        /// </summary>
        private CommonResult _get_config_xml(out XmlDocument xmldoc)
        {
            try
            {
                if ( this._dirpath == string.Empty )
                {
                    throw new Exception("'_dirpath' is not assigned");
                }
                xmldoc = new XmlDocument();
                xmldoc.Load(Path.Combine(this._dirpath, Playlist.STR_CONFIG_FILENAME));
                return CommonResult.Success();
            }
            catch (Exception exp)
            {
                xmldoc = null;
                return CommonResult.Fail(exp.Message);
            }
        }
        private string _get_config_version(XmlDocument xmldoc)
        {
            XmlNode version = xmldoc.SelectSingleNode("root/version");
            if (version == null)
                return null;
            return version.InnerText;
        }
        /// <summary>
        /// Adds one TimeSlotSetting for each root/timeslot element, in document order, through
        /// AddTimeSlot. A time slot whose own settings fail to load returns at once. A failure
        /// inside its content stops the loop and is returned, but slots added before it stay in the
        /// tree. An unknown version throws instead of returning.
        /// </summary>
        private CommonResult _load_content(XmlDocument xmldoc)
        {
            string version = this._get_config_version(xmldoc);
            if (string.IsNullOrEmpty(version) == true)
            {
                return CommonResult.Fail("Config.xml format error. No root/version tag");
            }

            CommonResult result = CommonResult.Success();
            // if playlist has no timeslot, it's content is null.
            foreach ( XmlNode xnode_timeslot in xmldoc.SelectNodes( "root/timeslot" ) )
            {
                TimeSlotSetting timesetting = new TimeSlotSetting();
                result = timesetting.Load(xnode_timeslot, System.Globalization.CultureInfo.InvariantCulture, version);
                if (result.IsFault)
                    return CommonResult.Fail(result);

                // Each version has its own reader because the layout under a time slot differs. In
                // 1.0.0 the slot holds one presentation; in 1.0.1 it holds slides with one
                // presentation each; in 1.0.2 it holds slides that contain typed activity
                // elements.
                if (version == "1.0.0")
                {
                    result = _loadTimeSlotContentVer100(ref timesetting, xnode_timeslot, System.Globalization.CultureInfo.InvariantCulture, version);
                }
                else if (version == "1.0.1")
                {
                    result = _loadTimeSlotContentVer101(ref timesetting, xnode_timeslot, System.Globalization.CultureInfo.InvariantCulture, version);
                }
                else if (version == "1.0.2")
                {
                    result = _loadTimeSlotContentVer102(ref timesetting, xnode_timeslot, System.Globalization.CultureInfo.InvariantCulture, version);
                }
                else
                    throw new Exception("playlist config version is unknow");
                if (result.IsFault)
                    break;
                this.AddTimeSlot(timesetting);
            }
            return result;
        }
        /// <summary>
        /// The resulting tree is an attached composite holding one SlideSetting, whose content is a
        /// second attached composite with the activity. Slide settings are not read from the file,
        /// and no Duration is assigned, unlike the 1.0.1 reader.
        /// </summary>
        private CommonResult _loadTimeSlotContentVer100(ref TimeSlotSetting timesetting
            , XmlNode xnode_timeslot, System.Globalization.CultureInfo culture, string version)
        {
            Presentation presentation = null;
            CommonResult loadResult = _loadPresentation(out presentation, xnode_timeslot, culture, version);
            if (loadResult.IsFault)
                return CommonResult.Fail(loadResult);

            DefaultActivitySetting actsetting = new DefaultActivitySetting();
            Composite acts = new Composite();
            acts.Attach(this);
            // Version 1.0.0 keeps one presentation per time slot; it becomes the default activity
            // of the slot's only slide.
            actsetting.Content = presentation;
            Composite tmp = new Composite();
            tmp.Attach(this);
            tmp.Add(actsetting);
            acts.Add(new SlideSetting { Content = tmp });
            timesetting.Content = acts;
            return CommonResult.Success();
        }
        /// <summary>
        /// Each slide element yields one slide whose content is an attached composite with a single
        /// default activity of duration DUR_DEFAULT. The slide's own settings come from
        /// SlideSetting.Load on the same element. An absent content element, or any presentation
        /// that fails to resolve, fails the whole time slot.
        /// </summary>
        private CommonResult _loadTimeSlotContentVer101(ref TimeSlotSetting timesetting
            , XmlNode xnode_timeslot, System.Globalization.CultureInfo culture, string version)
        {
            XmlNode cnode = xnode_timeslot.SelectSingleNode("content");
            if (cnode == null)
                return CommonResult.Fail("[_loadTimeSlotContentVer101] Format error. No content tag");

            XmlNodeList slideNodeList = cnode.SelectNodes("slide");
            Composite acts = new Composite();
            acts.Attach(this);
            foreach (XmlNode eachNode in slideNodeList)
            {
                Presentation presentation = null;
                CommonResult loadPresentationResult = _loadPresentation(out presentation, eachNode, culture, version);
                if (loadPresentationResult.IsFault)
                    return CommonResult.Fail(loadPresentationResult);

                DefaultActivitySetting actsetting = new DefaultActivitySetting();
                actsetting.Duration = DefaultActivitySetting.DUR_DEFAULT;
                actsetting.Content = presentation;
                Composite tmp = new Composite();
                tmp.Attach(this);
                tmp.Add(actsetting);
                SlideSetting slidesetting = new SlideSetting();
                slidesetting.Content = tmp;
                slidesetting.Load(eachNode, culture, version);
                acts.Add(slidesetting);
            }
            timesetting.Content = acts;
            return CommonResult.Success();
        }
        /// <summary>
        /// Each activity element needs a type attribute of "default" or "interactivity"; any other
        /// value fails the time slot. The presentation is resolved before the type is checked. Each
        /// activity is attached to this playlist, and its settings are loaded before its Content is
        /// set.
        /// </summary>
        private CommonResult _loadTimeSlotContentVer102(ref TimeSlotSetting timesetting
            , XmlNode xnode_timeslot, System.Globalization.CultureInfo culture, string version)
        {
            XmlNode cnode = xnode_timeslot.SelectSingleNode("content");
            if (cnode == null)
                return CommonResult.Fail("[_loadTimeSlotContentVer102] Format error. No content tag");

            XmlNodeList slideNodeList = cnode.SelectNodes("slide");
            Composite acts = new Composite();
            acts.Attach(this);
            foreach (XmlNode eachNode in slideNodeList)
            {
                SlideSetting slidesetting = new SlideSetting();
                slidesetting.Load(eachNode, culture, version);
                Composite slidesubacts = new Composite();
                slidesubacts.Attach(this);

                XmlNodeList actNodeList = eachNode.SelectNodes("activity");
                foreach (XmlNode eachActNode in actNodeList)
                {
                    Presentation presentation = null;
                    CommonResult loadPresentationResult = _loadPresentation(out presentation, eachActNode, culture, version);
                    if (loadPresentationResult.IsFault)
                        return CommonResult.Fail(loadPresentationResult);

                    String actType = eachActNode.Attributes["type"].Value;
                    Decorator actsetting = null;
                    if (actType == "default") actsetting = new DefaultActivitySetting();
                    else if (actType == "interactivity") actsetting = new InteractivitySetting();

                    if (actsetting == null)
                        return CommonResult.Fail("[_loadTimeSlotContentVer102] Format error. No actsetting tag");

                    actsetting.Attach(this);
                    actsetting.Load(eachActNode, culture, version);
                    actsetting.Content = presentation;
                    slidesubacts.Add(actsetting);
                }
                slidesetting.Content = slidesubacts;
                acts.Add(slidesetting);
            }
            timesetting.Content = acts;
            return CommonResult.Success();
        }
        /// <summary>
        /// The ScreenOff marker text gives the shared Presentation.ScreenOff object; any other text
        /// must be a GUID. The task is looked up first by playlist ID and presentation ID, then as
        /// &lt;guid&gt;.tsk inside the playlist folder with the playlist cache folder name. If both
        /// lookups fail, the message from the second attempt is returned.
        /// </summary>
        private CommonResult _loadPresentation(out Presentation out_presentation
            , XmlNode root, System.Globalization.CultureInfo culture, string version)
        {
            out_presentation = null;

            XmlNode xnode_presentation = root.SelectSingleNode("presentation");
            if (xnode_presentation == null)
            {
                return CommonResult.Fail("Format error. No presentation tag");
            }
            if (xnode_presentation.InnerText == Presentation.STR_SCREENOFF)
            {
                out_presentation = Presentation.ScreenOff;
            }
            else
            {
                Guid presentationID = Guid.Empty;
                if (!Guid.TryParse(xnode_presentation.InnerText, out presentationID))
                {
                    return CommonResult.Fail("Format error. Parse presentation ID from " + xnode_presentation.InnerText + " failed.");
                }
                string resultMessage;
                TaskFileInfo xresource = TaskFileInfo.LoadUserTask(this.ID, presentationID, out resultMessage);
                if ( xresource == null )
                {
                    xresource = TaskFileInfo.LoadUserTask( 
                        Path.Combine( this._dirpath, xnode_presentation.InnerText + ".tsk" ), 
                        this.GetPlaylistCacheFolderName(), 
                        out resultMessage );  // In Playlist folder?
                }
                if ( xresource == null )
                {
                    return CommonResult.Fail(resultMessage);
                }
                out_presentation = new Presentation( new Uri( xresource.UnzipPath ), presentationID, xresource.IsEmptyLayout, xresource.TemplateSpecialType );
            }

            return CommonResult.Success();
        }

        /// <summary>
        /// Creates a playlist with the given id, name and folder (path.LocalPath) and the same
        /// FuncFilter. Only Volume and synchronized playback are copied; LED, RS232, player and
        /// export settings start at their defaults. The tree is rebuilt from Duplicate on each time
        /// slot, slide and activity, each presentation package is copied under a new GUID, and the
        /// new playlist is saved before it is returned.
        /// </summary>
        public Playlist Duplicate(Guid id, string name, Uri path)
        {
            Playlist pl = new Playlist(id, name, path.LocalPath, this._funcFilter, TemplateSpecialType.None);
            pl.Volume = this.Volume;
            pl.IsSyncronizePlaybackEnable = this.IsSyncronizePlaybackEnable;

            if (this.Content != null)
            {
                for (int i = 0; i < this.Content.ChildCount; i++)
                {
                    TimeSlotSetting tS = this.Content.GetChild(i) as TimeSlotSetting;
                    TimeSlotSetting newTS = tS.Duplicate();
                    // Time slots without content are left out of the copy, because AddTimeSlot
                    // runs only inside this branch.
                    if(tS.Content != null)
                    {
                        Composite c = new Composite();
                        c.Attach(pl);
                        newTS.Content = c;

                        for (int j = 0; j < tS.Content.ChildCount; j++)
                        {
                            SlideSetting sSub = tS.Content.GetChild(j) as SlideSetting;
                            SlideSetting newSSub = sSub.Duplicate();

                            Composite cSub = new Composite();
                            cSub.Attach(pl);
                            newSSub.Content = cSub;

                            for (int k = 0; k < sSub.Content.ChildCount; k++)
                            {
                                Decorator dActivity = sSub.Content.GetChild(k) as Decorator;
                                Decorator dNewActivity = null;
                                if(dActivity is DefaultActivitySetting)
                                {
                                    dNewActivity = (dActivity as DefaultActivitySetting).Duplicate() as Decorator;
                                }
                                else if(dActivity is InteractivitySetting)
                                {
                                    dNewActivity = (dActivity as InteractivitySetting).Duplicate() as Decorator;
                                }

                                // Only DefaultActivitySetting and InteractivitySetting can be
                                // copied. Any other decorator stops the duplication with
                                // NotImplementedException.
                                if (dNewActivity == null) throw new NotImplementedException();

                                Presentation prSub = dActivity.Content as Presentation;
                                if(prSub != null)
                                {
                                    if (prSub.IsScreenOff)
                                    {
                                        dNewActivity.Content = Presentation.ScreenOff;
                                    }
                                    else
                                    {
                                        string childPath = RootDirectory;
                                        string oldFilename = Path.Combine(childPath, prSub.UUID.ToString() + ".tsk");
                                        // When the source .tsk does not exist, the copied activity
                                        // is still added, but this code gives it no presentation.
                                        if (File.Exists(oldFilename))
                                        {
                                            Guid newFilenameGuid = Guid.NewGuid();

                                            // For new, always physical copy
                                            string newFilename = Path.Combine(pl.RootDirectory, newFilenameGuid.ToString() + ".tsk");
                                            // The copy goes into the new playlist's folder, which
                                            // must already exist. A file of the same name there is
                                            // overwritten.
                                            File.Copy(oldFilename, newFilename, true);

                                            ZennoLixID newPrZennoLixID = ZennoLixID.NewFromTime(pl.UpdatedTime);
                                            TaskFileInfo resource = TaskFileInfo.LoadUserTask(newFilename, newPrZennoLixID.ToString(), out newFilename);
                                            // When the copied package cannot be loaded, continue
                                            // skips cSub.Add, so this activity is left out of the
                                            // copied slide.
                                            if (resource == null) continue;
                                            Presentation newPr = new Presentation(new Uri(resource.UnzipPath), newFilenameGuid, resource.IsEmptyLayout, resource.TemplateSpecialType);
                                            dNewActivity.Content = newPr;
                                        }
                                    }
                                }

                                cSub.Add(dNewActivity);
                            }
                            c.Add(newSSub);
                        }
                        pl.AddTimeSlot(newTS);
                    }
                }
            }

            // Save writes the new config.xml and also deletes any .tsk in the new folder that the
            // copied tree does not refer to.
            pl.Save();
            return pl;
        }
        /// <summary>
        /// Builds an in-memory copy with this playlist's ID, folder and every setting, and rebuilds
        /// the tree from Clone on each node. Presentations are cloned in memory rather than copied
        /// on disk, and ScreenOff stays the shared object. The copy's IsContentChanged ends up
        /// true, because the Volume setter and AddTimeSlot set it, while its time and key match
        /// this playlist's.
        /// </summary>
        private Playlist _get_content_snapshoot()
        {
            Playlist pl = new Playlist(this.ID, this.Name, this.RootDirectory, this._funcFilter);
            pl.LEDMode = this.LEDMode;
            pl.IsLEDEnable = this.IsLEDEnable;
            pl.LEDPlaylistMode = this.LEDPlaylistMode;
            pl.LEDRandomInterval = this.LEDRandomInterval;
            pl.LEDStaticBlinkEnable = this.LEDStaticBlinkEnable;
            pl.LEDStaticBlinkInterval = this.LEDStaticBlinkInterval;
            // The color goes through a brush and back to text, so the copy holds the converter's
            // spelling of the same color.
            pl.LEDStaticColor = this.LEDStaticColor;
            pl.UpdatedTime = this.UpdatedTime;
            pl.UpdatedKey = this.UpdatedKey;
            pl.ExportSettings = new ExportSettings(ExportSettings); 
            foreach (Guid playerID in this.PlayerID)
            {
                pl.AddPlayer(playerID);
            }
            pl.Volume = this.Volume;
            pl.IsSyncronizePlaybackEnable = this.IsSyncronizePlaybackEnable;
            pl.IsRS232Enable = this.IsRS232Enable;
            pl.SelectedRS232ProtcolName = this.SelectedRS232ProtcolName;
            pl.TemplateSpecialType = this.TemplateSpecialType;
            if (this.Content != null)
            {
                for (int i = 0; i < this.Content.ChildCount; i++)
                {
                    TimeSlotSetting tS = this.Content.GetChild(i) as TimeSlotSetting;
                    TimeSlotSetting new_tS = tS.Clone() as TimeSlotSetting;
                    if (tS.Content != null)
                    {
                        Composite c = new Composite();
                        c.Attach(pl);
                        new_tS.Content = c;

                        for (int j = 0; j < tS.Content.ChildCount; j++)
                        {
                            SlideSetting sSub = tS.Content.GetChild(j) as SlideSetting;
                            SlideSetting new_sSub = sSub.Clone() as SlideSetting;

                            Composite cSub = new Composite();
                            cSub.Attach(pl);
                            new_sSub.Content = cSub;

                            for (int k = 0; k < sSub.Content.ChildCount; k++)
                            {
                                Decorator dActivity = sSub.Content.GetChild(k) as Decorator;
                                Decorator clonedActivity = null;

                                if (dActivity is DefaultActivitySetting)
                                {
                                    clonedActivity = (dActivity as DefaultActivitySetting).Clone() as Decorator;
                                }
                                else if (dActivity is InteractivitySetting)
                                {
                                    clonedActivity = (dActivity as InteractivitySetting).Clone() as Decorator;
                                }

                                if (clonedActivity == null) throw new NotImplementedException();

                                Presentation prSub = dActivity.Content as Presentation;
                                if(prSub != null)
                                    clonedActivity.Content = prSub.IsScreenOff ? Presentation.ScreenOff : prSub.Clone() as Presentation;

                                cSub.Add(clonedActivity);
                            }
                            c.Add(new_sSub);
                        }
                        pl.AddTimeSlot(new_tS);
                    }
                }
            }
            return pl;
        }
        /// <summary>
        /// Collects what each presentation's RemoveInvalidFile returns as local paths, keeping each
        /// path once when several presentations report the same file.
        /// </summary>
        public IEnumerable<string> RemoveInvalidFile()
        {
            List<string> removeFiles = new List<string>();
            foreach (Presentation pr in GetAllPresentation())
            {
                foreach (Uri path in pr.RemoveInvalidFile())
                {
                    removeFiles.Add(path.LocalPath);
                }
            }
            return removeFiles.Distinct();
        }
        /// <summary>
        /// Packs a copy of the playlist folder into &lt;backupFolder&gt;\&lt;backupName&gt;.pls.
        /// The folder is copied to a sibling folder and each package in the copy is unpacked. The
        /// non-image media files it references are copied into UserResource\backup, its content.xml
        /// is pointed there, and the package is repacked. The copy's player list is emptied before
        /// everything is zipped. Any failure reports Fail and returns false, and the finally block
        /// tries to delete the temporary folder.
        /// </summary>
        public bool Backup(string backupName, string backupFolder)
        {
            LangManager lang = LangManager.GetInstance();
            if (String.IsNullOrEmpty(this._dirpath) || Directory.Exists(_dirpath) == false)
            {
                OnBackupProgressChanged("Playlist location is missing.", BackupStatus.Fail);
                return false;
            }
            // For a playlist folder ...\A, the copy is staged in ...\A-backup, beside it.
            string localTemp = _dirpath + "-backup";
            Dictionary<Guid, List<Uri>> presentations = new Dictionary<Guid, List<Uri>>();
            try
            {   
                string error;
                if (CommonAPIs.CopyAllDirectory(_dirpath, localTemp, out error, true, true))
                {
                    // 先遍歷打包檔的資料，取出任務檔中資料、定義及資源檔名稱
                    XNamespace xsiNS = "http://www.w3.org/2001/XMLSchema-instance";
                    // This pass reads the live presentation folders, not the copy. A presentation
                    // whose folder or content.xml does not exist gets an empty list; it is later
                    // unpacked and repacked with no files added.
                    foreach (Presentation pr in GetAllPresentation())
                    {
                        presentations[pr.UUID] = new List<Uri>();
                        string filePath = pr.FullPath;
                        if (!Directory.Exists(filePath))
                        {
                            continue;
                        }
                        string filename = Path.Combine(filePath, "UserResource", "content.xml");
                        if (!File.Exists(filename))
                        {
                            continue;
                        }
                        var items = XElement.Parse(File.ReadAllText(filename, Encoding.UTF8)).Descendants("Playitem");
                        if (items != null)
                        {
                            foreach (var pItem in items)
                            {
                                // Items whose xsi:type is absent or is ImagePlayitem are skipped,
                                // so only the other media kinds are collected.
                                var type = pItem.Attribute(xsiNS + "type");
                                if (type == null || type.Value.Equals("ImagePlayitem", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                var fileNameItem = pItem.Element("filepath");
                                if (fileNameItem == null)
                                {
                                    continue;
                                }
                                // A path starting with "." is relative to the presentation folder,
                                // and the dot is replaced by that folder. For example, folder
                                // ...\P and ".\UserResource\a.mp4" give ...\P\UserResource\a.mp4.
                                // Any other value is used as given and must form an absolute Uri.
                                string srcFile = fileNameItem.Value.StartsWith(".") ? filePath + fileNameItem.Value.Substring(1) : fileNameItem.Value;
                                presentations[pr.UUID].Add(new Uri(srcFile));
                            }
                        }
                    }
                    // 個別檢查任務檔資訊並備份資源檔
                    foreach (var item in presentations)
                    {
                        // Only presentations whose package <guid>.tsk exists in the copy are
                        // processed. The rest are zipped as they are.
                        string task = Path.Combine(localTemp, item.Key + ".tsk");
                        if (!File.Exists(task)) 
                        {
                            continue;
                        }
                        string taskPath = Path.Combine(localTemp, item.Key.ToString());
                        OnBackupProgressChanged(String.Format(lang.Text("Text.Playlist.ExtractPresentation", true), item.Key.ToString()), BackupStatus.InProgress);
                        if (!CommonAPIs.ExtractZip(new Uri(task), new DirectoryInfo(taskPath), out error))
                        {
                            OnBackupProgressChanged(String.Format(lang.Text("Text.Playlist.ExtractPresentationFail", true), item.Key.ToString()) + " ( " + error + " )", BackupStatus.Fail);
                            return false;
                        }

                        // Any old backup folder in the unpacked package is replaced with an empty
                        // one. The .tsk is deleted so that CreateZip below writes a new one from
                        // the edited folder.
                        string bkPath = Path.Combine(localTemp, item.Key.ToString(), "UserResource", "backup");
                        if (Directory.Exists(bkPath))
                        {
                            Directory.Delete(bkPath, true);
                        }
                        Directory.CreateDirectory(bkPath);
                        File.Delete(task); 

                        foreach (Uri file in item.Value)
                        {
                            // Files are stored by name alone. Two referenced files with the same
                            // name from different folders end up as one file, the later copy
                            // overwriting the earlier.
                            string fileName = Path.GetFileName(file.LocalPath);
                            string destFile = Path.Combine(bkPath, fileName);
                            OnBackupProgressChanged(String.Format(lang.Text("Text.Global.CopyFile", true), fileName), BackupStatus.InProgress);
                            File.Copy(file.LocalPath, destFile, true);
                            Thread.Sleep(1000); // 等待檔案複製完成
                            // A copy that is not found afterwards fails the whole backup.
                            if (!File.Exists(destFile))
                            {
                                OnBackupProgressChanged(String.Format(lang.Text("Text.Global.CopyFileFail", true), file.LocalPath), BackupStatus.Fail);
                                return false;
                            }
                        }
                        if (item.Value.Count() > 0)
                        {
                            // 修改 content.xml，更改檔案路徑為 backup/*.*
                            string filename = Path.Combine(localTemp, item.Key.ToString(), "UserResource", "content.xml");
                            XElement content = XElement.Parse(File.ReadAllText(filename, Encoding.UTF8));
                            var filePathItems = content.Descendants("filepath");
                            foreach (var item2 in filePathItems)
                            {
                                try
                                {
                                    Uri originUri = new Uri(item2.Value);
                                    string newValue = Path.Combine(".", "UserResource", "backup", Path.GetFileName(originUri.LocalPath));
                                    item2.SetValue(newValue);
                                }
                                catch { }
                            }
                            content.Save(filename);
                        }

                        OnBackupProgressChanged(String.Format(lang.Text("Text.Playlist.CompressPresentation", true), item.Key.ToString()), BackupStatus.InProgress);
                        if (!CommonAPIs.CreateZip(new Uri(task), new DirectoryInfo(Path.Combine(localTemp, item.Key.ToString())), out error))
                        {
                            OnBackupProgressChanged(String.Format(lang.Text("Text.Playlist.CompressPresentationFail", true), item.Key.ToString()) + " ( " + error + " )", BackupStatus.Fail);
                            return false;
                        }
                        // The unpacked folder is removed after repacking, so only the .tsk file
                        // reaches the final archive.
                        Directory.Delete(Path.Combine(localTemp, item.Key.ToString()), true);
                    }
                    // 修正 config.xml，清除player內容
                    string filepath = Path.Combine(localTemp, Playlist.STR_CONFIG_FILENAME);
                    if (File.Exists(filepath))
                    {
                        XElement content = XElement.Parse(File.ReadAllText(filepath, Encoding.UTF8));
                        // Element finds a direct child of the config root, the same player element
                        // Load requires. Emptying it means a restored playlist starts with no
                        // players, because Load skips the empty entry.
                        XElement playerElement = content.Element("player");
                        if (playerElement != null)
                        {
                            playerElement.Value = "";
                        }
                        content.Save(filepath);
                    }
                    // 將所有檔案包成 pls
                    OnBackupProgressChanged(lang.Text("Text.Playlist.CompressAll", true), BackupStatus.InProgress);
                    // The archive is written into backupFolder as <backupName>.pls, and the
                    // Success message carries this full path.
                    string outputfilename = Path.Combine(backupFolder, backupName + @".pls");
                    if (!CommonAPIs.CreateZip(new Uri(outputfilename), new DirectoryInfo(localTemp), out error))
                    {
                        OnBackupProgressChanged(error, BackupStatus.Fail);
                        return false;
                    }
                    Directory.Delete(localTemp, true);
                    OnBackupProgressChanged(outputfilename, BackupStatus.Success);
                }
                else
                {
                    OnBackupProgressChanged(error, BackupStatus.Fail);
                    return false;
                }
            }
            catch (Exception ex)
            {
                OnBackupProgressChanged(ex.Message, BackupStatus.Fail);
                return false;
            }
            finally
            {
                try
                {
                    // Cleanup errors are swallowed, so the result already chosen by the try or
                    // catch block stands.
                    if (Directory.Exists(localTemp))
                    {
                        Directory.Delete(localTemp, true);
                    }
                }
                catch { }
                if (presentations.Count() > 0)
                {
                    foreach (List<Uri> data in presentations.Values)
                    {
                        data.Clear();
                    }
                    presentations.Clear();
                }
            }
            return true;
        }
        /// <summary>
        /// Lets every presentation update the modification time of its files and returns each
        /// touched file once. Save calls this on every run before it writes.
        /// </summary>
        public IEnumerable<Uri> UpdateFileModifyTime()
        {
            List<Uri> touchFiles = new List<Uri>();
            foreach (Presentation pr in GetAllPresentation())
            {
                var touchResult = pr.UpdateFileModifyTime();
                touchFiles.AddRange(touchResult);
            }
            return touchFiles.Distinct();
        }

        /// <summary>
        /// Walks time slots, slides and activities in tree order and returns the first activity
        /// content that is a Presentation, which may be the shared ScreenOff object. If none is
        /// found the result is null.
        /// </summary>
        public Presentation GetFirstPresentation()
        {
            Presentation p = null;
            List<TimeSlotSetting> ltimeslot = Component.GetComponentList<TimeSlotSetting>(this.Content);
            foreach (var tslot in ltimeslot)
            {
                List<SlideSetting> lslide = Component.GetComponentList<SlideSetting>(tslot.Content);
                foreach (var slide in lslide)
                {
                    List<Decorator> lacts = Component.GetComponentList<Decorator>(slide.Content);
                    foreach (var act in lacts)
                    {
                        p = act.Content as Presentation;
                        if (p != null)
                        {
                            return p;
                        }
                    }
                }
            }
            return p;
        }
        /// <summary>
        /// Same walk as GetFirstPresentation, but it collects every match in order. A presentation
        /// used by several activities appears once for each use, and ScreenOff entries are
        /// included.
        /// </summary>
        public IEnumerable<Presentation> GetAllPresentation()
        {
            List<Presentation> prs = new List<Presentation>();
            List<TimeSlotSetting> ltimeslot = Component.GetComponentList<TimeSlotSetting>(this.Content);
            foreach (var tslot in ltimeslot)
            {
                List<SlideSetting> lslide = Component.GetComponentList<SlideSetting>(tslot.Content);
                foreach (var slide in lslide)
                {
                    List<Decorator> lacts = Component.GetComponentList<Decorator>(slide.Content);
                    foreach (var act in lacts)
                    {
                        Presentation p = act.Content as Presentation;
                        if (p != null)
                        {
                            prs.Add(p);
                        }
                    }
                }
            }
            return prs;
        }
        #endregion

        #region private data members
        /// <summary>
        /// Readonly and set only by the path constructor. While it is empty, Save returns false and
        /// reading config.xml fails.
        /// </summary>
        private readonly String _dirpath = String.Empty;
        /// <summary>
        /// 儲存狀況，為是否有調整或變更
        /// </summary>
        private bool _contentChanged = false;
        private String _name = String.Empty;
        private Component _content = null;
        private Guid _id = Guid.Empty;
        private TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;
        /// <summary>
        /// 最後異動時間
        /// </summary>
        private DateTime _updatedTime = DateTime.Now;
        private Guid _updatedKey = Guid.NewGuid();
        /// <summary>
        /// LED defaults used until Load finds a Lightbar element or a setter changes them.
        /// </summary>
        private bool _enableLED = false;
        private LEDMode _ledMode = LEDMode.ByContent;
        private LEDPlaylistMode _ledPlaylistMode = LEDPlaylistMode.Static;
        private Double _ledRandomInterval = 7;
        private bool _ledStaticBlinkEnable = false;
        private Double _ledStaticBlinkInterval = 0.5;
        private String _ledStaticColorText = "#FFFF0000";
        /// <summary>
        /// Player GUIDs in insertion order. AddPlayer keeps the list free of repeats, but Load does
        /// not check.
        /// </summary>
        private List<Guid> _player = new List<Guid>();
        private int _volume = 100;
        private bool _bSyncronizePlayback = false;
        private bool _isRS232Enabled = false;
        private string _selectRS232ProtcolName = String.Empty;
        private ExportSettings _exportsettings = new ExportSettings();
        #endregion

        #region Construction / Deconstruction
        /// <summary>
        /// Base constructor shared by the public ones; content counts as not loaded.
        /// </summary>
        private Playlist()
        {
            this.IsContentLoaded = false;
        }
        /// <summary>
        /// Constructor for a new playlist. Name goes through its setter, so it is cut to 100
        /// characters, and the tree starts empty until AddTimeSlot is called.
        /// </summary>
        public Playlist(Guid id, String name, String dirpath, PlaylistFuncFilter funcFilter, TemplateSpecialType specialType = TemplateSpecialType.None)
            : this(dirpath)
        {
            this._id = id;
            this._funcFilter = funcFilter;
            this.Name = name;
            this._templateSpecialType = specialType;
            this.IsContentLoaded = true;
        }
        /// <summary>
        /// Path-only constructor for a playlist that already exists on disk. Call Load next to fill
        /// in its ID, settings and tree.
        /// </summary>
        public Playlist(String dirpath)
            : this()
        {
            this._dirpath = dirpath;
        }
        #endregion

        #region save to config.xml
        public bool Show
        {
            // In-memory flag only: Save does not write it and Load does not read it.
            get { return _show; }
            set { _show = value; }
        }
        bool _show = true;
        /// <summary>
        /// Makes concurrent callers of ContentSnapshoot run one after the other, so each
        /// save-then-copy finishes before the next begins.
        /// </summary>
        private readonly object locksave = new object();
        public Playlist ContentSnapshoot
        {
            get
            {
                lock (locksave)
                {
                    // Unsaved edits are saved first so the copy matches config.xml. A failed save
                    // gives null instead of a copy.
                    if (this.IsContentChanged && !this.Save()) return null;
                    return _get_content_snapshoot();
                }
            }
        }
        /// <summary>
        /// Writes the full state to config.xml and brings the .tsk packages in line with the tree.
        /// It returns false for an empty folder path or when a packing task throws.
        /// </summary>
        internal bool Save()
        {
            #region Validation
            if ( this._dirpath == String.Empty ) return false;
            #endregion
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            // Time and key change only when something was edited, so saving an unchanged playlist
            // keeps both.
            if ( this.IsContentChanged == true )
            {
                this._updatedTime = DateTime.Now;
                this._updatedKey = Guid.NewGuid();
            }
            this.UpdateFileModifyTime();
            // Cleared before writing, so ContentChanged is raised with the flag false even if the
            // write later fails. Edits made while Save runs set the flag again.
            this.IsContentChanged = false;
            XmlDocument xmldoc = new XmlDocument();

            String strRootXml =
                "<root>"
            +    "<version>" + Playlist.STR_CONFIG_VERSION + "</version>"
            +"</root>";
            xmldoc.LoadXml(strRootXml);
            //
            XmlNode xnode_root = xmldoc.SelectSingleNode("root");
            XmlNode xnode_subnode = null;
            xnode_subnode = xmldoc.CreateElement("guid");
            xnode_subnode.InnerText = this._id.ToString();
            xnode_root.AppendChild(xnode_subnode);

            xnode_subnode = xmldoc.CreateElement("name");
            // CDATA keeps the name text as it is, without entity escaping.
            xnode_subnode.AppendChild(xmldoc.CreateCDataSection(Name));
            xnode_root.AppendChild(xnode_subnode);
            //
            xnode_subnode = xmldoc.CreateElement( "updatedTime" );
            // "o" is the round-trip format. It is written with the invariant culture so Load can
            // parse it the same way.
            xnode_subnode.InnerText = this._updatedTime.ToString( "o", culture );
            xnode_root.AppendChild( xnode_subnode );
            //
            xnode_subnode = xmldoc.CreateElement("updatedKey");
            xnode_subnode.InnerText = this.UpdatedKey.ToString();
            xnode_root.AppendChild(xnode_subnode);
            //
            xnode_subnode = xmldoc.CreateElement( "player" );
            // The GUIDs joined by commas, the same form Load splits. An empty list writes an empty
            // element.
            xnode_subnode.InnerText = String.Join( ",", this._player );
            xnode_root.AppendChild( xnode_subnode );
            // class ExportSettings
            if (ExportSettings.Mode != PlaylistExportMode.Unknow)
            {
                XmlElement exportElement = xmldoc.CreateElement("exportsettings");
                {
                    XmlElement xnode_mode = xmldoc.CreateElement("mode");
                    xnode_mode.InnerText = ExportSettings.Mode.ToString();
                    exportElement.AppendChild(xnode_mode);
                }
                if (ExportSettings.Mode == PlaylistExportMode.CloudServer)
                {
                    XmlElement xnode_serverid = xmldoc.CreateElement("serverid");
                    xnode_serverid.InnerText = ExportSettings.Parameters.ToString();
                    exportElement.AppendChild(xnode_serverid);
                }
                xnode_root.AppendChild(exportElement);
            }
            //
            xnode_subnode = xmldoc.CreateElement("volume");
            xnode_subnode.InnerText = this._volume.ToString();
            xnode_root.AppendChild(xnode_subnode);
            //
            xnode_subnode = xmldoc.CreateElement("SyncronizePlayback");
            xnode_subnode.InnerText = this.IsSyncronizePlaybackEnable.ToString();
            xnode_root.AppendChild(xnode_subnode);
            //
            xnode_subnode = xmldoc.CreateElement("RS232Enable");
            xnode_subnode.InnerText = this._isRS232Enabled.ToString();
            xnode_root.AppendChild(xnode_subnode);
            //
            xnode_subnode = xmldoc.CreateElement("LastRS232Protocol");
            xnode_subnode.InnerText = this._selectRS232ProtcolName;
            xnode_root.AppendChild(xnode_subnode);
            // lightbar
            xnode_subnode = xmldoc.CreateElement("Lightbar");
                (xnode_subnode as XmlElement).SetAttribute("enabled", this._enableLED.ToString());
                (xnode_subnode as XmlElement).SetAttribute("mode", this._ledMode.ToString());
                    // The Lightbar element carries enabled and mode. Its ByPlaylist child carries
                    // type plus only the attributes of the current playlist mode, the same set
                    // Load reads.
                    XmlElement lightbarElement = xnode_subnode as XmlElement;
                    {
                        xnode_subnode = xmldoc.CreateElement(LEDMode.ByPlaylist.ToString());
                            XmlElement playlistElement = xnode_subnode as XmlElement;
                            playlistElement.SetAttribute("type", this._ledPlaylistMode.ToString());
                            if (this.LEDPlaylistMode == LEDPlaylistMode.Random)
                            {
                                playlistElement.SetAttribute("interval", this._ledRandomInterval.ToString());
                            }
                            else if (this.LEDPlaylistMode == LEDPlaylistMode.Static)
                            {
                                playlistElement.SetAttribute("color", this._ledStaticColorText);
                                playlistElement.SetAttribute("blinkEnable", this._ledStaticBlinkEnable.ToString());
                                playlistElement.SetAttribute("blinkInterval", this._ledStaticBlinkInterval.ToString());
                            }
                            else
                            {
                                // 不須處理
                            }
                        lightbarElement.AppendChild(xnode_subnode);
                    }
                xnode_root.AppendChild(lightbarElement);
            //
            xnode_subnode = xmldoc.CreateElement( "FuncFilter" );
            xnode_subnode.InnerText = this._funcFilter.FuncFilterType.ToString();
            xnode_root.AppendChild( xnode_subnode );
            //
            xnode_subnode = xmldoc.CreateElement( "TemplateSpecialType" );
            xnode_subnode.InnerText = this._templateSpecialType.ToString();
            xnode_root.AppendChild( xnode_subnode );
            //
            List<Guid> listCurrTsk = new List<Guid>();
            List<System.Threading.Tasks.Task> packTasks = new List<System.Threading.Tasks.Task>();
            if ( this.Content != null )
            {
                for ( int tIdx = 0; tIdx < this.Content.ChildCount; tIdx++ ) // all time slot
                {
                    TimeSlotSetting tS = this.Content.GetChild(tIdx) as TimeSlotSetting;
                    XmlElement timeslotElement = xmldoc.CreateElement("timeslot");
                    // Each time slot writes its own settings, then a content element that
                    // _saveTimeSlotContent fills with its slides.
                    tS.Save(xmldoc, timeslotElement, culture);

                    Component tContent = tS.Content;
                    xnode_subnode = xmldoc.CreateElement("content");
                    timeslotElement.AppendChild(xnode_subnode);
                    _saveTimeSlotContent(ref listCurrTsk, packTasks, tContent, xmldoc, xnode_subnode, culture);
                    xnode_root.AppendChild(timeslotElement);
                }
            }
            //
            foreach ( string tskFile in Directory.EnumerateFiles(this._dirpath, "*.tsk").Where( filepath => 
                            {
                                // A .tsk is removed when its name is not a GUID or that GUID was
                                // not written in this save. Packages still being written by
                                // packTasks are in listCurrTsk, so they are kept. ToList takes the
                                // file list before any deletion starts.
                                Guid guid;
                                return !Guid.TryParse(Path.GetFileNameWithoutExtension(filepath), out guid) || !listCurrTsk.Contains(guid);
                            } ).ToList() )
            {   // Remove all old tsk files
                try
                {
                    // The cache folder is derived from the .tsk itself and needs it to exist, so
                    // it is looked up before File.Delete. An error for one file is ignored and the
                    // loop moves on.
                    string cacheFolder = this._get_userunzip_cache_folder(tskFile);
                    if ( Directory.Exists( cacheFolder ) )
                    {
                        Directory.Delete( cacheFolder, true );
                    }
                    File.Delete( tskFile );
                }
                catch
                {
                }
            }

            try
            {
                // File.CreateText truncates and rewrites config.xml; failures are swallowed and
                // Save still returns true.
                using ( System.IO.StreamWriter tw = System.IO.File.CreateText( Path.Combine( this._dirpath, Playlist.STR_CONFIG_FILENAME ) ) )
                {
                    xmldoc.Save( tw );
                }
            }
            catch ( Exception  )
            {
            }
            finally
            {
                xmldoc = null;
                GC.Collect();
            }
            // Save returns once every .tsk is whole, so a later save, duplicate or backup never
            // meets a half-packed file; an exception while packing gives false.
            try
            {
                System.Threading.Tasks.Task.WaitAll(packTasks.ToArray());
            }
            catch (AggregateException)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Walks a time slot's content recursively. Composites are flattened, and each SlideSetting
        /// becomes a slide element under root holding one activity element per child. Every child
        /// must be a DefaultActivitySetting or InteractivitySetting decorator holding a
        /// Presentation; other decorator types throw. listTsk is shared with Save, and packTasks
        /// gets one task for each package that needs packing.
        /// </summary>
        private void _saveTimeSlotContent(ref List<Guid> listTsk, List<System.Threading.Tasks.Task> packTasks, Component obj, XmlDocument xmldoc, XmlNode root, System.Globalization.CultureInfo culture)
        {
            if ( obj is Composite ) // like root
            {
                for ( int i = 0; i < obj.ChildCount; i++ )
                {
                    Component child = obj.GetChild( i );
                    _saveTimeSlotContent(ref listTsk, packTasks, child, xmldoc, root, culture);
                }
            }
            else if ( obj is SlideSetting )
            {
                SlideSetting ss = obj as SlideSetting;
                XmlElement slideElement = xmldoc.CreateElement("slide");
                ss.Save(xmldoc, slideElement, culture);
                
                for ( int i = 0; i < ss.Content.ChildCount; i++ )
                {
                    Decorator d = ss.Content.GetChild( i ) as Decorator;
                    if ( d == null ) throw new NotImplementedException();

                    XmlElement activityElement = xmldoc.CreateElement("activity");
                    if ( d is DefaultActivitySetting ) activityElement.SetAttribute( "type", "default" );
                    else if( d is InteractivitySetting ) activityElement.SetAttribute( "type", "interactivity" );
                    else throw new NotSupportedException();
                    
                    d.Save(xmldoc, activityElement, culture);
                    
                    Presentation p = d.Content as Presentation;
                    XmlNode xnode_presentation = xmldoc.CreateElement("presentation");
                    if ( p.IsScreenOff )
                    {
                        xnode_presentation.InnerText = Presentation.STR_SCREENOFF;
                    }
                    else
                    {
                        listTsk.Add(p.UUID);
                        string targetTskFilePath = Path.Combine(this._dirpath, p.UUID + ".tsk");
                        // A package is rebuilt when the presentation reports changes or when its
                        // .tsk does not yet exist in the playlist folder. Otherwise the existing
                        // file is kept.
                        if (p.IsChanged || !File.Exists(targetTskFilePath))
                        {
                            // p.Save runs on the calling thread, so the folder is complete before
                            // the task packs it.
                            p.Save();
                            // Packing runs on a background task, beside the other presentations'
                            // packing; Save waits for all of them before it returns.
                            packTasks.Add(System.Threading.Tasks.Task.Factory.StartNew( () =>  // Use Task:Parallel: This is very time consume
                            {
                                // p and targetTskFilePath are declared inside the loop, so each
                                // task uses its own values. The .tsk is created before the cache
                                // lookup below, which needs the file to exist.
                                TaskFileInfo.CreateTaskFile(new DirectoryInfo(p.FullPath), targetTskFilePath);
                                // Presentations whose folder is not already inside the userunzip
                                // cache tree also have their folder copied into this playlist's
                                // cache folder for the package.
                                if (p.FullPath.IndexOf(TaskFileInfo.STR_UNZIP_DIR + @"\" + TaskFileInfo.STR_USERUNZIP) < 0)
                                {
                                    string cacheFolder = this._get_userunzip_cache_folder(targetTskFilePath);
                                    this.CopyFolderContents(p.FullPath, cacheFolder);
                                }
                            } ));
                        }
                        xnode_presentation.InnerText = p.UUID.ToString();
                    }
                    activityElement.AppendChild(xnode_presentation);
                    
                    slideElement.AppendChild(activityElement);
                }
                
                root.AppendChild(slideElement);
            }
        }
        #region handle userunzip cache folder
        /// <summary>
        /// Copies files and subfolders recursively, overwriting files of the same name. Both paths
        /// get a trailing backslash so that desFolderPath + dir.Name forms a child path. A source
        /// that does not exist returns true with nothing done. Any exception returns false,
        /// possibly after part of the copy.
        /// </summary>
        private bool CopyFolderContents( string srcFolderPath, string desFolderPath )
        {
            srcFolderPath = ( srcFolderPath.EndsWith( @"\" ) ? srcFolderPath : srcFolderPath + @"\" );
            desFolderPath = ( desFolderPath.EndsWith( @"\" ) ? desFolderPath : desFolderPath + @"\" );

            try
            {
                if ( Directory.Exists( srcFolderPath ) )
                {
                    if ( !Directory.Exists( desFolderPath ) )
                    {
                        Directory.CreateDirectory( desFolderPath );
                    }
                    foreach ( string srcfile in Directory.GetFiles( srcFolderPath ) )
                    {
                        FileInfo file = new FileInfo( srcfile );
                        file.CopyTo( string.Format( @"{0}\{1}", desFolderPath, file.Name ), true );
                    }

                    foreach ( string directoryName in Directory.GetDirectories( srcFolderPath ) )
                    {
                        DirectoryInfo dir = new DirectoryInfo( directoryName );
                        if ( !CopyFolderContents( directoryName, desFolderPath + dir.Name ) )
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }
        #endregion
        #endregion
        #region TimeSlot / Player
        public bool AddTimeSlot( TimeSlotSetting tsl )
        {
            // The change flag is set only when the slot was actually added, that is, not for null.
            bool result = this._addTimeSlot( tsl );
            if ( result == true ) { this.IsContentChanged = true; }
            return result;
        }
        public bool RemoveTimeSlot( TimeSlotSetting tsl )
        {
            // Same rule as AddTimeSlot: the flag is set only when Remove succeeds.
            bool result = this._removeTimeSlot( tsl );
            if ( result == true ) { this.IsContentChanged = true; }
            return result;
        }
        private bool _addTimeSlot( TimeSlotSetting tsl )
        {
            // The slot is attached to this playlist. The root composite is created and attached on
            // the first slot, so Update hears about changes in both.
            if ( tsl == null ) { return false; }
            tsl.Attach( this );
            if ( this.Content == null )
            {
                this.Content = new Composite();
                this.Content.Attach( this );
            }
            this.Content.Add( tsl );
            return true;
        }
        private bool _removeTimeSlot( TimeSlotSetting tsl )
        {
            // Detaches before checking Content, so a slot is detached even when there is no root.
            // The result is what Composite.Remove reports.
            if ( tsl == null ) { return false; }
            tsl.Detach( this );
            if ( this.Content == null ) { return false; }
            return this.Content.Remove( tsl );
        }
        public void AddPlayer( Guid id )
        {
            // Adding an ID already present changes nothing and flags nothing.
            if ( this._player.Contains( id ) == false )
            {
                this._player.Add( id );
                this.IsContentChanged = true;
            }
        }
        public void RemovePlayer( Guid id )
        {
            // Removing an ID that is not present changes nothing and flags nothing.
            if ( this._player.Contains( id ) == true )
            {
                this._player.Remove( id );
                this.IsContentChanged = true;
            }
        }
        #endregion

        #region Path Handle
        /// <summary>
        /// 依原始檔案的路徑取得其解壓縮的UserResource存放目錄
        /// </summary>
        private string _get_userunzip_cache_folder(string srcTskFilePath)
        {
            // Requires an existing file: an empty path throws ArgumentException and an absent file
            // throws FileNotFoundException. The result is DataDir, then the unzip and userunzip
            // folders, then the playlist cache name and the slide cache name. It is empty when
            // either name is empty.
            if ( string.IsNullOrEmpty( srcTskFilePath ) )
            {
                throw new ArgumentException( "srcTskFilePath" );
            }
            if ( !File.Exists(srcTskFilePath))
            {
                throw new FileNotFoundException( "srcTskFilePath" );
            }
            string folderName = this._get_slide_cache_folder_name(srcTskFilePath);
            string playlistFolderName = this.GetPlaylistCacheFolderName();
            if ( !string.IsNullOrEmpty( folderName ) && !string.IsNullOrEmpty(playlistFolderName) )
            {
                return Path.Combine( Manager.Settings.GetInstance().DataDir, TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP, playlistFolderName, folderName );
            }
            return string.Empty;
        }
        private string _get_slide_cache_folder_name( string srcTskFilePath )
        {
            Guid slideID;
            // A GUID file name maps through ConvertToZennoLixID. Any other name gets an ID built
            // from the file's creation time followed by the first four characters of the name, so
            // such names need at least four characters.
            if ( Guid.TryParse( Path.GetFileNameWithoutExtension( srcTskFilePath ), out slideID ) )
            {
                return slideID.ConvertToZennoLixID();
            }
            else // old file name
            {
                string zennolixID = ZennoLixID.NewFromTime( File.GetCreationTime( srcTskFilePath ) ).ToString();
                return string.Format( "{0}{1}", zennolixID, Path.GetFileNameWithoutExtension( srcTskFilePath ).Substring( 0, 4 ) );
            }
        }
        public string GetPlaylistCacheFolderName()
        {
            // Derived from the playlist ID alone, so it does not change when the playlist is
            // renamed or its folder moves.
            return this.ID.ConvertToZennoLixID();
        }
        #endregion
    }
}
