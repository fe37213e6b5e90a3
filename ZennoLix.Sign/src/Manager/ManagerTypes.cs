using System;
using System.IO;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// A time slot either shows presentations or turns the screen off.
    /// </summary>
    public enum TimeSlotType
    {
        Presentation,
        ScreenOff
    }

    /// <summary>
    /// Groups of presentations waiting to be prepared in the background. PresentationPreparationStack
    /// pops them in this order, so the neighbours of the current presentation come first and the
    /// first presentations of other playlists last.
    /// </summary>
    public enum PrepareStackType
    {
        Presentation,
        Slide,
        Timeslot,
        Playlist,
        All_Playlist
    }

    /// <summary>
    /// What triggers an interactivity: a GPIO button or the audience sensor.
    /// </summary>
    public enum InteractivityMode
    {
        BUTTON,
        AUDIENCE
    }

    /// <summary>
    /// Once plays the triggered content one time; Loop repeats it until the trigger ends.
    /// </summary>
    public enum PlaybackBehavior
    {
        Once,
        Loop
    }

    /// <summary>
    /// Light of a GPIO button while its interactivity is waiting to be triggered.
    /// </summary>
    public enum ButtonEffect
    {
        Blink,
        AlwaysOn,
        AlwaysOff
    }

    public delegate void ThumbnailUpdatedHandler(Guid id);
    public delegate void LoadStartEventHandler();
    public delegate void LoadCompletedEventHandler();
    public delegate void UpdateThumbnailEventHandler(object sender, UpdateThumbnailEventArgs e);
    public delegate void PlayloopChangedEventHandler(string id);
    public delegate void PlayloopItemChangedEventHandler(string id, int index);
    public delegate void LogoChangedEventHandler(string id);
    public delegate void BgmChangedEventHandler(string id);
    public delegate void TickerChangedEventHandler(string id);
    public delegate void PlayloopPreviewIndexChangedEventHandler(string id);

    /// <summary>
    /// A cloud file cached in the resource pool: its URL, the MD5 of the cached copy and the local
    /// path. Valid only while the local file exists.
    /// </summary>
    public class UrlCacheFileInfo
    {
        public Uri Url { get; set; }
        public string MD5 { get; set; }
        public string LocalFilePath { get; set; }

        public bool IsValid
        {
            get { return Url != null && !string.IsNullOrEmpty(LocalFilePath) && File.Exists(LocalFilePath); }
        }
    }
}
