namespace ZennoLix.Sign.Manager.Utility
{
    /// <summary>
    /// What the template picked next is added as: a new playlist (param PlaylistCreationParameter),
    /// a slide of the current time slot (SlideInfo) or an interactivity of the current slide
    /// (InteractivityInfo).
    /// </summary>
    public enum EnumAddMode
    {
        None,
        AddPlaylist,
        AddSlide,
        AddInteractivity
    }
}
