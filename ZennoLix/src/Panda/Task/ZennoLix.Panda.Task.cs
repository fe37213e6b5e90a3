/*
 * Models a schedule's content: a library of files keyed by file name, a pool of layouts divided
 * into pixel regions, and the playitems that fill playlists with files, text, video input or
 * internal items. File playitems store only a content UUID. They resolve it on each read through
 * their owner chain into the schedule's content library, so one library entry can serve many
 * playitems. Removal is guarded across objects: content, layouts and regions stay while any
 * playitem, timeslot or timeslot child still refers to them, and those calls then return false or
 * do nothing. Resizing or rotating a layout recomputes every region from the layout's old size.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;


namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Pairs a GUID with a file path. The file need not exist: FileSize then reports 0, while
    /// FileName and FilePath still come from the path string.
    /// </summary>
    public class Content
    {
        private Guid m_GUID;
        private FileInfo m_File;

        public string UUID      { get { return m_GUID.ToString(); } }
        public string FilePath  { get { if (m_File != null) { return m_File.FullName; } return string.Empty; } }
        public long FileSize    { get { if (m_File != null && m_File.Exists) { return m_File.Length; } return 0; } }
        public string FileName  { get { if (m_File != null) { return m_File.Name; } return string.Empty; } }
        public string ShortFileName  {
            get {
                if (m_File != null)
                {
                    // Takes the first eight characters of the GUID's default hyphenated string,
                    // which is its first hex group. Two contents whose GUIDs share that group get
                    // the same short name.
                    return m_GUID.ToString().Substring(0, 8) + ".dsa";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Assigns a fresh random GUID.
        /// </summary>
        public static Content Create(string filePathName)
        {
            return new Content(Guid.NewGuid(), filePathName);
        }

        /// <summary>
        /// Returns null instead of throwing when the string does not parse as a GUID, so callers
        /// such as ContentLibrary.AddContent must check for null.
        /// </summary>
        public static Content Create(string uuid, string filePathName)
        {
            try
            {
                return new Content(new Guid(uuid), filePathName);
            }
            catch (System.FormatException) { return null; }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so changes made by callers stay in this
        /// content.
        /// </summary>
        public Dictionary<string, string> GetMetas() { return m_Meta; }

        private Dictionary<string, string> m_Meta = new Dictionary<string, string>();

        private Content(Guid uuid, string filePathName)
        {
            m_GUID = uuid;
            m_File = new FileInfo(filePathName);
        }
    }

    /// <summary>
    /// Holds the schedule's contents keyed by bare file name, without the directory. At most one
    /// file per name can be held, whatever folder it lives in.
    /// </summary>
    public class ContentLibrary
    {
        private Schedule m_Owner;
        public Schedule Owner { get { return m_Owner; } }

        public ContentLibrary(Schedule owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Returns the live map, so callers can change the library without going through AddContent
        /// or RemoveContent.
        /// </summary>
        public Dictionary<string, Content> GetAllContents() { return m_ContentMap; }

        /// <summary>
        /// Passes an empty UUID, which makes the other overload generate a new GUID.
        /// </summary>
        public Content AddContent(string contentPathName)
        {
            return AddContent(string.Empty, contentPathName);
        }

        public Content AddContent(string uuid, string contentPathName)
        {
            // An empty uuid picks a new GUID. Any other text must parse as a GUID, or the call
            // ends with null.
            Content content = (uuid == string.Empty) ? Task.Content.Create(contentPathName) : Task.Content.Create(uuid, contentPathName);
            if (content == null) { return null; }

            // A name clash is settled by full path. If the path is the same, the stored entry is
            // returned, its UUID is kept and the uuid argument is dropped. If the path differs,
            // the call returns null. For example, after adding C:\a\clip.mp4, adding D:\b\clip.mp4
            // returns null.
            if (m_ContentMap.ContainsKey(content.FileName))
            {
                // check exist content with same file name and filepath, if true to return, else fail
                if (m_ContentMap[content.FileName].FilePath == content.FilePath)
                { return m_ContentMap[content.FileName]; }
                else
                { return null; }
            }
            // add content
            m_ContentMap.Add(content.FileName, content);
            return content;
        }

        /// <summary>
        /// Scans every entry for a UUID or full-path match first, and the first match in
        /// enumeration order wins. Only then does it try the argument as a bare file name key.
        /// UUIDs are compared as exact strings against Guid.ToString's lowercase hyphenated form,
        /// so an uppercase or brace-wrapped UUID string will not match by UUID.
        /// </summary>
        public Content GetContent(string uuid_or_src)
        {
            foreach (KeyValuePair<string, Content> record in m_ContentMap)
            {
                if (record.Value.UUID == uuid_or_src)
                { return record.Value; }

                if (record.Value.FilePath == uuid_or_src)
                { return record.Value; }
            }
            if (m_ContentMap.ContainsKey(uuid_or_src))
                { return m_ContentMap[uuid_or_src]; }
            return null;
        }

        /// <summary>
        /// Sums FileSize over all entries. Missing files add 0, and an empty library gives 0.
        /// </summary>
        public long GetTotalSize()
        {
            long size = 0;
            foreach (KeyValuePair<string, Content> record in m_ContentMap)
            {
                size += record.Value.FileSize;
            }
            return size;
        }

        /// <summary>
        /// Returns false without removing anything while any file playitem in any playlist of the
        /// owning schedule resolves to content with the same full path. The check compares paths,
        /// not UUIDs.
        /// </summary>
        public bool RemoveContent(Content delContent)
        {            
            foreach (Playlist playlist in m_Owner.PlaylistPool.PlaylistsCopy)
            {
                foreach (Playitem playitem in playlist.PlayitemsCopy)
                {
                    // TextPlayitem reports false when it has no content, and VideoInputPlayitem
                    // and InternalPlayitem always report false, so those are skipped before the
                    // cast.
                    if (playitem.IsFilePlayitem)
                    {
                        // Among the shown types, only FilePlayitem subclasses report
                        // IsFilePlayitem as true, so this cast yields a FilePlayitem.
                        FilePlayitem fplayitem = playitem as FilePlayitem;
                        if (fplayitem.Content != null)
                        {
                            if (fplayitem.Content.FilePath == delContent.FilePath)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            try
            {
                // Removes by file name, the map's key. If the name is not present, the map is left
                // unchanged and the method still returns true.
                m_ContentMap.Remove(delContent.FileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private Dictionary<string, Content> m_ContentMap = new Dictionary<string, Content>();
    }

    /// <summary>
    /// Keeps the schedule's layouts keyed by their UUID.
    /// </summary>
    public class LayoutPool
    {
        private Schedule m_Owner;
        public Schedule Owner { get { return m_Owner; } }

        public LayoutPool(Schedule owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Creates and stores a layout with a fresh GUID and the default 1280x720 size.
        /// </summary>
        public Layout NewLayout()
        {
            Layout layout = new Layout(this);
            m_LayoutMap.Add(layout.UUID, layout);
            return layout;
        }

        /// <summary>
        /// Used when the UUID is already known. Dictionary.Add throws ArgumentException if a layout
        /// with this UUID is already registered.
        /// </summary>
        public Layout RegisterLayout(Guid uuid)
        {
            Layout layout = new Layout(this, uuid);
            m_LayoutMap.Add(layout.UUID, layout);
            return layout;
        }

        public Layout SelectLayout(Guid uuid)
        {
            if (!m_LayoutMap.ContainsKey(uuid))
            {
                return null;
            }
            return m_LayoutMap[uuid];
        }

        /// <summary>
        /// Leaves the layout in place, without any signal, when a timeslot of the owning schedule
        /// uses it (matched by UUID). Callers cannot tell from the call whether removal happened.
        /// </summary>
        public void RemoveLayout(Layout del)
        {
            bool InUse = false;

            foreach (TimeSlot timeslot in m_Owner.TimeslotPool.TimeslotList)
            {
                if (timeslot.Layout.UUID == del.UUID)
                {
                    InUse = true;
                    break;
                }
            }

            if (!InUse)
            {
                m_LayoutMap.Remove(del.UUID);
            }
        }

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from it does not touch the
        /// pool. The Layout objects in it are shared.
        /// </summary>
        public List<Layout> Layouts { get { return new List<Layout>(m_LayoutMap.Values); } }

        private Guid m_UUID = Guid.Empty;

        Dictionary<Guid, Layout> m_LayoutMap = new Dictionary<Guid, Layout>();
    }

    /// <summary>
    /// A screen size in pixels together with its regions, keyed by region UUID. Regions store
    /// absolute pixel coordinates and derive their ratios from the layout's current Size.
    /// </summary>
    public class Layout
    {
        private LayoutPool m_Owner;
        private Size m_Size = R1280x720;
        private int m_ScreenRotation = 0;

        public static Size R1280x720 { get { return new Size(1280, 720); } }
        public static Size R1600x1200 { get { return new Size(1600, 1200); } }

        public LayoutPool Owner { get { return m_Owner; } }
        public Guid UUID { get { return m_UUID; } }
        public Size Size
        {
            get { return m_Size; }
            // Rescales every region by reading its ratios against the old size, which is why
            // m_Size is assigned only after the loop. Assigning it first would make the ratios
            // relative to the new size. Example: a region at (640, 360) sized 640x360 in 1280x720
            // has all ratios at 0.5; setting 1920x1080 moves it to (960, 540) and sizes it
            // 960x540.
            set
            {
                List<Region> regions = new List<Region>(m_RegionMap.Values);
                for (int i = 0; i < regions.Count; i++)
                {
                    // Math.Round without a mode rounds halves to the nearest even number, so 100.5
                    // becomes 100 and 101.5 becomes 102.
                    regions[i].Location = new Point((int)Math.Round(value.Width * regions[i].XRatio, 0), (int)Math.Round(value.Height * regions[i].YRatio, 0));
                    regions[i].Size = new Size((int)Math.Round(value.Width * regions[i].WidthRatio, 0), (int)Math.Round(value.Height * regions[i].HeightRatio, 0));
                }
                m_Size = value;
            }
        }
        /// <summary>
        /// Only stored here and printed by ToString. Neither Rotate nor the Size setter reads or
        /// changes it.
        /// </summary>
        public int ScreenRotation
        {
            get { return m_ScreenRotation; }
            set { m_ScreenRotation = value; }
        }
        /// <summary>
        /// A copy of the region list. Regions added to or removed from it are not added to or
        /// removed from the layout.
        /// </summary>
        public List<Region> Regions
        {
            get { return new List<Region>(m_RegionMap.Values); }
        }

        public override string ToString()
        {
            // A default layout prints as 1280x720 R=0°.
            return m_Size.Width.ToString() + "x" + m_Size.Height.ToString() + " R=" + m_ScreenRotation.ToString() + "°";
        }

        public Layout(LayoutPool owner)
        {
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
        }

        /// <summary>
        /// Keeps a known UUID, as LayoutPool.RegisterLayout needs when restoring a layout.
        /// </summary>
        public Layout(LayoutPool owner, Guid uuid)
        {
            m_Owner = owner;
            m_UUID = uuid;
        }

        /// <summary>
        /// Stores the given geometry as it is, with no check against existing regions or the layout
        /// bounds. A UUID already present makes Dictionary.Add throw.
        /// </summary>
        public Region RegisterRegion(Guid uuid, int x, int y, int width, int height)
        {
            Region region = new Region(this, uuid, x, y, width, height);
            m_RegionMap.Add(uuid, region);
            return region;
        }

        /// <summary>
        /// Finds or creates the region covering the whole layout at its current size. After a
        /// resize or rotation, this returns or creates a region of the new full size.
        /// </summary>
        public Region SelectRegionFullScreen()
        {
            return SelectRegion(0, 0, m_Size.Width, m_Size.Height);
        }

        public Region SelectRegion(Guid UUID)
        {
            if (!m_RegionMap.ContainsKey(UUID))
            {
                return null;
            }
            return m_RegionMap[UUID];
        }

        /// <summary>
        /// Finds or creates a region by exact pixel geometry. The first region with equal location
        /// and size is returned; otherwise a new region with a fresh UUID is added. Two calls with
        /// the same numbers therefore give the same region.
        /// </summary>
        public Region SelectRegion(int x, int y, int width, int height)
        {
            foreach (Region region in m_RegionMap.Values)
            {
                if (region.Location.X == x && region.Location.Y == y && region.Size.Width == width && region.Size.Height == height)
                {
                    return region;
                }
            }
            Region newRegion = new Region(this, x, y, width, height);
            m_RegionMap.Add(newRegion.UUID, newRegion);
            return newRegion;
        }

        /// <summary>
        /// Matches by geometry, not UUID. If another region has identical location and size, that
        /// region may be the one removed instead.
        /// </summary>
        public void RemoveRegion(Region region)
        {
            RemoveRegion(region.Location.X, region.Location.Y, region.Size.Width, region.Size.Height);
        }

        public void RemoveRegion(int x, int y, int width, int height)
        {
            Guid ridTobeRemoved = Guid.Empty;
            // The loop does not stop at a match, so when several regions share the geometry, the
            // last one in enumeration order is chosen.
            foreach (Region region in m_RegionMap.Values)
            {
                if (region.Location.X == x && region.Location.Y == y && region.Size.Width == width && region.Size.Height == height)
                {
                    ridTobeRemoved = region.UUID;
                }
            }

            // When no region matches, the call does nothing.
            if (ridTobeRemoved != Guid.Empty)
            {
                // Checks every timeslot of the schedule reached through LayoutPool.Owner, not only
                // the timeslots using this layout. Any child pointing at the region's UUID stops
                // the removal without signalling it.
                foreach (TimeSlot timeslot in m_Owner.Owner.TimeslotPool.TimeslotList)
                {
                    foreach (TimeslotChild child in timeslot.ChildsCopy)
                    {
                        if (child.Region.UUID == ridTobeRemoved)
                        {
                            return;
                        }
                    }
                }
                m_RegionMap.Remove(ridTobeRemoved);
            }
        }

        /// <summary>
        /// Turns the layout a quarter turn: 90 turns it clockwise and -90 counterclockwise, while
        /// any other value changes nothing. Both branches compute region positions from m_Size
        /// before the swap of width and height, so that swap must stay after the loop.
        /// </summary>
        public void Rotate(int degree)
        {
            if (degree == 90)
            {
                foreach (Region region in m_RegionMap.Values)
                {
                    // Example: in a 1280x720 layout, a region at (0, 0) sized 640x360 becomes (720
                    // - 0 - 360, 0) = (360, 0), sized 360x640, in the new 720x1280 layout. The old
                    // top-left corner ends at the top-right.
                    region.Location = new Point(m_Size.Height - region.Location.Y - region.Size.Height, region.Location.X);
                    region.Size = new Size(region.Size.Height, region.Size.Width);
                }
                m_Size = new Size(m_Size.Height, m_Size.Width);
            }
            else if (degree == -90)
            {
                foreach (Region region in m_RegionMap.Values)
                {
                    // Example: the same region becomes (0, 1280 - 0 - 640) = (0, 640), sized
                    // 360x640, ending at the bottom-left.
                    region.Location = new Point(region.Location.Y, m_Size.Width - region.Location.X - region.Size.Width);
                    region.Size = new Size(region.Size.Height, region.Size.Width);
                }
                m_Size = new Size(m_Size.Height, m_Size.Width);
            }
        }

        private Guid m_UUID = Guid.Empty;

        private Dictionary<Guid, Region> m_RegionMap = new Dictionary<Guid, Region>();
    }

    /// <summary>
    /// A rectangle inside a layout, in absolute pixels, with a stacking index, a sound level and
    /// free-form string metadata.
    /// </summary>
    public class Region
    {
        public const double DefaultSoundLevel = 1.0;

        private Layout m_Owner;
        private int m_Zidx = 0;
        private Size m_Size = Size.Empty;
        private Point m_Location = Point.Empty;

        public Guid UUID { get { return m_UUID; } }
        public Layout Owner { get { return m_Owner; } }

        public int ZIndex { get { return m_Zidx; } set { m_Zidx = value; } }
        /// <summary>
        /// Each ratio is the location or size divided by the owner's current size; for example, X
        /// 320 in a 1280-wide layout gives 0.25. With no owner or a non-positive layout dimension,
        /// the ratios fall back to 0, so a Layout.Size change in that state collapses the region to
        /// size 0 at the origin.
        /// </summary>
        public double XRatio { get { if (m_Owner == null || m_Owner.Size.Width <= 0) { return 0; } return (double) m_Location.X / m_Owner.Size.Width; } }
        public double YRatio { get { if (m_Owner == null || m_Owner.Size.Height <= 0) { return 0; } return (double) m_Location.Y / m_Owner.Size.Height; } }
        public double WidthRatio { get { if (m_Owner == null || m_Owner.Size.Width <= 0) { return 0; } return (double) m_Size.Width / m_Owner.Size.Width; } }
        public double HeightRatio { get { if (m_Owner == null || m_Owner.Size.Height <= 0) { return 0; } return (double) m_Size.Height / m_Owner.Size.Height; } }
        public Size Size { get { return m_Size; } set { m_Size = value; } }
        public Point Location { get { return m_Location; } set { m_Location = value; } }
        /// <summary>
        /// Values outside 0 to 1 are ignored without an error and the previous level is kept.
        /// DefaultSoundLevel also serves as the upper bound.
        /// </summary>
        public double SoundLevel { get { return m_SoundLevel; } set { if (value >= 0.0 && value <= DefaultSoundLevel) { m_SoundLevel = value; } } }
        public Dictionary<string, string> Metas { get { return m_Metas; } }

        public Region(Layout owner, int x, int y, int width, int height)
        {
            _init_region(owner, Guid.NewGuid(), x, y, width, height);
        }

        public Region(Layout owner, Guid uuid, int x, int y, int width, int height)
        {
            _init_region(owner, uuid, x, y, width, height);
        }

        private void _init_region(Layout owner, Guid uuid, int x, int y, int width, int height)
        {
            m_Owner = owner;
            m_UUID = uuid;
            m_Location = new Point(x, y);
            m_Size = new Size(width, height);
        }

        /// <summary>
        /// Adds the key, or overwrites its value if it already exists.
        /// </summary>
        public void SetMetaValue(String name, String value)
        {
            if (m_Metas.ContainsKey(name))
            {
                m_Metas[name] = value;
                return;
            }
            m_Metas.Add(name, value);
        }

        /// <summary>
        /// Returns an empty string for a missing key, so a stored empty value and an absent key
        /// look the same to callers.
        /// </summary>
        public String GetMetaValue(String name)
        {
            if (!m_Metas.ContainsKey(name))
            {
                return String.Empty;
            }
            return m_Metas[name];
        }

        private Guid m_UUID = Guid.Empty;
        private double m_SoundLevel = DefaultSoundLevel;
        private Dictionary<String, String> m_Metas = new Dictionary<string, string>();
    }

    /// <summary>
    /// Base for one playlist entry: UUID, owner, duration and string metadata. Subclasses decide
    /// Type and whether the item is backed by a content file.
    /// </summary>
    public abstract class Playitem
    {
        private const int c_NullDuration = -1;

        private Guid m_UUID = Guid.Empty;
        private Playlist m_Owner;
        private Dictionary<String, String> m_Meta = new Dictionary<string, string>();
        private int m_Duration = c_NullDuration;

        public static int NullDuration { get { return c_NullDuration; } }
        public Playlist Owner { get { return m_Owner; } }
        public Guid UUID { get { return m_UUID; } }
        /// <summary>
        /// Any negative value is stored as -1, the NullDuration marker; for example, setting -5
        /// stores -1. Zero and positive values are kept.
        /// </summary>
        public int Duration { get { return m_Duration; } set { m_Duration = (value < 0) ? c_NullDuration : value; } }
        public abstract PlayitemType Type { get; }
        public abstract bool IsFilePlayitem { get; }

        /// <summary>
        /// A UUID is generated only when an owner is given. A playitem built without an owner keeps
        /// the default UUID.
        /// </summary>
        public Playitem(Playlist owner) {
            m_Owner = owner;
            if (m_Owner != null) {
                m_UUID = Guid.NewGuid();
            }
        }

        public void SetMetaValue(String name, String value) {
            try
            {
                // Assigning through the indexer adds the key or replaces its value.
                m_Meta[name] = value;
            }
            catch
            {
                m_Meta.Add(name, value);
            }
        }

        public String GetMetaValue(String name) {
            try
            {
                // A missing name throws KeyNotFoundException, which the catch turns into an empty
                // string.
                return m_Meta[name];
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the live metadata dictionary rather than a copy.
        /// </summary>
        public Dictionary<string, string> GetMetas() { return m_Meta; }

        /// <summary>
        /// Joins extensions into a file-dialog pattern; for example, { mp3, wav } gives
        /// *.mp3;*.wav. Extensions are used as given, without a leading dot, and an empty array
        /// gives an empty string.
        /// </summary>
        public static String GetOpenFileFilter(String[] extensions)
        {
            String filter = String.Empty;
            foreach (String ext in extensions)
            {
                if (filter.Length > 0)
                {
                    filter += ";";
                }
                filter += "*." + ext;
            }
            return filter;
        }
    }

    /// <summary>
    /// A playitem backed by one entry of the schedule's content library, referenced only by that
    /// content's UUID.
    /// </summary>
    public abstract class FilePlayitem : Playitem
    {
        private Guid m_ContentUUID = Guid.Empty;

        public Content Content
        {
            // Resolves on every read through Owner.Owner.Owner.ContentInfo, so all three owners
            // must be set. Each read scans the library, and the result is null when no entry
            // matches the stored UUID.
            get { return Owner.Owner.Owner.ContentInfo.GetContent(m_ContentUUID.ToString()); }
            // Assigning a different value also tries to remove the previous content from the library. That
            // removal fails quietly while any playitem still uses the content's path.
            set
            {
                Content ctnt = Content;
                // The stored UUID is cleared before RemoveContent runs. Otherwise this playitem's
                // own reference would count as a use and block removal of the content it is
                // letting go.
                m_ContentUUID = Guid.Empty;
                if (ctnt != null && (value == null || ctnt.UUID != value.UUID))
                {
                    Owner.Owner.Owner.ContentInfo.RemoveContent(ctnt);
                }
                if (value != null)
                {
                    // Only the UUID is kept, parsed back from the content's string form. The
                    // Content object itself is not held.
                    m_ContentUUID = new Guid(value.UUID);
                }
            }
        }

        public override bool IsFilePlayitem
        {
            get { return true; }
        }

        public FilePlayitem(Playlist owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// Shows either typed text or a text file. Setting Text detaches any content, and
    /// IsFilePlayitem is true only while the content resolves.
    /// </summary>
    public class TextPlayitem : Task.FilePlayitem
    {
        private const TextEffect c_DefaultEffect = TextEffect.None;
        private const TextSpeed c_DefaultSpeed = TextSpeed.Normal;

        private static readonly String c_OpenFileFilter;
        private static readonly Color c_DefaultForeground = Color.White;
        private static readonly Color c_DefaultBackground = Color.FromArgb(0, 76, 130);

        private String m_Text = String.Empty;
        private FontFamily m_FontFamily = DefaultFont;
        private Color m_Foreground = c_DefaultForeground;
        private Color m_Background = c_DefaultBackground;
        private TextEffect m_Effect = DefaultEffect;
        private TextSpeed m_Speed = DefaultSpeed;

        public static FontFamily DefaultFont { get { return FontFamily.GenericSansSerif; } }
        public static TextEffect DefaultEffect { get { return c_DefaultEffect; } }
        public static TextSpeed DefaultSpeed { get { return c_DefaultSpeed; } }
        public static Color DefaultForeground { get { return c_DefaultForeground; } }
        public static Color DefaultBackground { get { return c_DefaultBackground; } }
        public static String OpenFileFilter { get { return c_OpenFileFilter; } }

        public override PlayitemType Type { get { return PlayitemType.Text; } }
        /// <summary>
        /// Overrides the base value of true, so ContentLibrary.RemoveContent skips text items that
        /// have no file.
        /// </summary>
        public override bool IsFilePlayitem { get { return (this.Content != null); } }

        /// <summary>
        /// Setting Content to null runs the FilePlayitem setter, which may also remove the previous
        /// file from the library. Because of this, setting Text also needs the owner chain to be in
        /// place.
        /// </summary>
        public String Text { get { return m_Text; } set { m_Text = value; Content = null; } }
        public FontFamily FontFamily { get { return m_FontFamily; } set { m_FontFamily = value; } }
        public Color Foreground { get { return m_Foreground; } set { m_Foreground = value; } }
        public Color Background { get { return m_Background; } set { m_Background = value; } }
        public TextEffect Effect { get { return m_Effect; } set { m_Effect = value; } }
        public TextSpeed Speed { get { return m_Speed; } set { m_Speed = value; } }

        public TextPlayitem(Playlist owner) : base(owner)
        {
        }

        static TextPlayitem()
        {
            // Builds the *.txt pattern once for the type.
            c_OpenFileFilter = GetOpenFileFilter(new String[]{ "txt" });
        }
    }

    /// <summary>
    /// Video file playitem whose DisplayMode defaults to Meet.
    /// </summary>
    public class VideoPlayitem : Task.FilePlayitem
    {
        private const DisplayMode c_DefaultDisplayMode = DisplayMode.Meet;

        private static readonly String c_OpenFileFilter;

        private DisplayMode m_DisplayMode = DefaultDisplayMode;

        public static DisplayMode DefaultDisplayMode { get { return c_DefaultDisplayMode; } }
        public static String OpenFileFilter { get { return c_OpenFileFilter; } }

        public override PlayitemType Type { get { return PlayitemType.Video; } }
        public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }

        public VideoPlayitem(Playlist owner) : base(owner)
        {
        }

        static VideoPlayitem()
        {
            c_OpenFileFilter = GetOpenFileFilter(new String[]{ "mpg", "mpeg", "avi", "wmv", "divx", "mov", "mp4", "3gp", "tp", "ts" });
        }
    }

    /// <summary>
    /// Live video input rather than a file, so it never has content and IsFilePlayitem is always
    /// false.
    /// </summary>
    public class VideoInputPlayitem : Playitem
    {
        private const DisplayMode c_DefaultDisplayMode = DisplayMode.Meet;

        private DisplayMode m_DisplayMode = DefaultDisplayMode;

        public static DisplayMode DefaultDisplayMode { get { return c_DefaultDisplayMode; } }
        public override PlayitemType Type { get { return PlayitemType.VideoInput; } }
        public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }
        public override bool IsFilePlayitem { get { return false; } }

        public VideoInputPlayitem(Playlist owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// Image file playitem with its own transition and animation settings, and each instance
    /// creates new ones. The animation is exposed only through the explicit IAnimation
    /// implementation, so callers must cast to IAnimation to reach it.
    /// </summary>
    public class ImagePlayitem : FilePlayitem, IAnimation
    {
        private const DisplayMode c_DefaultDisplayMode = DisplayMode.Fill;

        private static readonly String c_OpenFileFilter;

        private DisplayMode m_DisplayMode = DefaultDisplayMode;
        private ImageTransition m_Transition = new ImageTransition();
        private Animation m_Animation = new Animation();

        public static DisplayMode DefaultDisplayMode { get { return c_DefaultDisplayMode; } }
        public static String OpenFileFilter { get { return c_OpenFileFilter; } }

        public override PlayitemType Type { get { return PlayitemType.Image; } }
        public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }
        public ImageTransition Transition { get { return m_Transition; } }
        Animation IAnimation.Animation { get { return m_Animation; } }

        public ImagePlayitem(Playlist owner) : base(owner)
        {
        }

        static ImagePlayitem()
        {
            c_OpenFileFilter = GetOpenFileFilter(new String[]{ "bmp", "jpg", "jpeg", "jpe", "jfif", "tif", "tiff", "png" });
        }
    }

    /// <summary>
    /// Presentation file playitem whose DisplayMode defaults to Fill.
    /// </summary>
    public class PPTPlayitem : Task.FilePlayitem
    {
        private const String c_OpenFileFilter2003 = "*.ppt";
        private const String c_OpenFileFilter2007 = "*.ppt;*.pptx";
        private const int c_NullSlideClickDuration = -1;
        private const DisplayMode c_DefaultDisplayMode = DisplayMode.Fill;

        private int m_SlideClickDuration = c_NullSlideClickDuration;
        private DisplayMode m_DisplayMode = c_DefaultDisplayMode;

        public static int NullSlideClickDuration { get { return c_NullSlideClickDuration; } }
        /// <summary>
        /// With the flag set, the pattern accepts .pptx as well as .ppt; without it, only .ppt.
        /// </summary>
        public static String OpenFileFilter(bool IsPowerPoint2007Installed)
        {
            if (IsPowerPoint2007Installed)
            {
                return c_OpenFileFilter2007;
            }
            else
            {
                return c_OpenFileFilter2003;
            }
        }

        public override PlayitemType Type { get { return PlayitemType.PPT; } }
        /// <summary>
        /// Negative values are stored as -1, the NullSlideClickDuration marker, the same way
        /// Playitem.Duration handles them.
        /// </summary>
        public int SlideClickDuration { get { return m_SlideClickDuration; } set { m_SlideClickDuration = (value < 0) ? c_NullSlideClickDuration : value; } }
        public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }

        public PPTPlayitem(Playlist owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// A playitem with no file. Its kind comes from InternalPlayitemType, which defaults to
    /// VideOff, and WidgetTranslator uses TypeId as the key into a widget profile.
    /// </summary>
    public class InternalPlayitem : Playitem
    {
        private Guid m_TypeId = Guid.Empty;
        private Task.InternalPlayitemType m_InternalPlayitemType;

        public override PlayitemType Type { get { return PlayitemType.Internal; } }
        public override bool IsFilePlayitem { get { return false; } }
        public InternalPlayitemType InternalPlayitemType { get { return m_InternalPlayitemType; } set { m_InternalPlayitemType = value; } }
        public Guid TypeId { get { return m_TypeId; } set { m_TypeId = value; } }

        public InternalPlayitem(Playlist owner) : base(owner)
        {
            m_InternalPlayitemType = InternalPlayitemType.VideOff;
        }

        /// <summary>
        /// Reports every device type as supported; the argument is not examined.
        /// </summary>
        public static bool DeviceSupported(DeviceType DeviceType)
        {
            return true;
        }
    }

    public class AudioPlayitem : FilePlayitem
    {
        private static readonly string c_OpenFileFilter;

        public static String OpenFileFilter { get { return c_OpenFileFilter; } }
        public override PlayitemType Type { get { return PlayitemType.Audio; } }

        public AudioPlayitem(Playlist owner) : base(owner)
        {
        }

        static AudioPlayitem()
        {
            // Builds the *.mp3;*.wma;*.wav pattern once for the type.
            c_OpenFileFilter = GetOpenFileFilter(new String[]{ "mp3", "wma", "wav" });
        }
    }

    /// <summary>
    /// Transition settings for an image. ParamInt starts at -1 (NullParamInt), but unlike
    /// Playitem.Duration its setter stores any value unchanged.
    /// </summary>
    public class ImageTransition
    {
        private const TransitionType c_DefaultType = TransitionType.None;
        private const int c_NullParamInt = -1;

        private TransitionType m_Type = DefaultType;
        private int m_ParamInt = NullParamInt;

        public static TransitionType DefaultType { get { return c_DefaultType; } }
        public static int NullParamInt { get { return c_NullParamInt; } }

        public TransitionType Type { get { return m_Type; } set { m_Type = value; } }
        public int ParamInt { get { return m_ParamInt; } set { m_ParamInt = value; } }
    }

    /// <summary>
    /// Plain animation settings that default to zero and None. No setter validates its value or
    /// compares FromPosition with ToPosition.
    /// </summary>
    public class Animation
    {
        private const AnimationAttribute c_DefaultAttribute = AnimationAttribute.None;
        private const int c_DefaultFromPosition = 0;
        private const int c_DefaultToPosition = 0;
        private const int c_DefaultStartTime = 0;
        private const int c_DefaultDuration = 0;

        private AnimationAttribute m_Attribute = DefaultAttribute;
        private int m_FromPosition = DefaultFromPosition;
        private int m_ToPosition = DefaultToPosition;
        private int m_StartTime = DefaultStartTime;
        private int m_Duration = DefaultDuration;

        public static AnimationAttribute DefaultAttribute { get { return c_DefaultAttribute; } }
        public static int DefaultFromPosition { get { return c_DefaultFromPosition; } }
        public static int DefaultToPosition { get { return c_DefaultToPosition; } }
        public static int DefaultStartTime { get { return c_DefaultStartTime; } }
        public static int DefaultDuration { get { return c_DefaultDuration; } }

        public AnimationAttribute Attribute { get { return m_Attribute; } set { m_Attribute = value; } }
        public int FromPosition { get { return m_FromPosition; } set { m_FromPosition = value; } }
        public int ToPosition { get { return m_ToPosition; } set { m_ToPosition = value; } }
        public int StartTime { get { return m_StartTime; } set { m_StartTime = value; } }
        public int Duration { get { return m_Duration; } set { m_Duration = value; } }
    }
}
