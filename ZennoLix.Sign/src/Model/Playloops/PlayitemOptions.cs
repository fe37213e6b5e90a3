namespace ZennoLix.Sign.Model.Playloops
{
    /// <summary>
    /// How an item fills its zone. Fit keeps the aspect and shows the whole item (letterbox), Crop
    /// keeps the aspect and fills the zone, cutting off what lies outside (for images Width and
    /// LeftTop say which part), Stretch fills the zone without keeping the aspect.
    /// </summary>
    public enum FillOption
    {
        Crop,
        Fit,
        Stretch
    }

    /// <summary>
    /// Scaling asked of ResourcePool.GetImageFillFitSetting. Fit shows the whole image, Shrink is
    /// Fit for images larger than the zone and the natural size otherwise, Stretch covers the whole
    /// zone.
    /// </summary>
    public enum FitOption
    {
        Fit,
        Shrink,
        Stretch
    }

    /// <summary>
    /// Items that play for a set number of seconds.
    /// </summary>
    public interface IDuration
    {
        int Duration { get; set; }
    }

    /// <summary>
    /// Items whose fill of the zone can be chosen.
    /// </summary>
    public interface IFillOption
    {
        FillOption FillOption { get; set; }
    }

    public enum ScrollDirection
    {
        None,
        Left,
        Right,
        Up,
        Down
    }

    public enum TextFontSize
    {
        Small,
        Normal,
        Large
    }

    public enum TextWritingDirection
    {
        LeftToRight,
        RightToLeft
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }
}
