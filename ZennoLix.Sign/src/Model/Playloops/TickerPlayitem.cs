/*
 * Describes a text ticker item for .txt files: duration, per-line duration, colors, effect, font
 * size, scroll and writing direction, and alignment. Setters raise change notifications through
 * OnPropertyChanged. Colors are held as System.Drawing.Color but serialized as an HTML color
 * string plus a separate opacity, and the allowed scroll direction depends on the current Effect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using TextEffect = ZennoLix.Panda.Task.TextEffect;

namespace ZennoLix.Sign.Model.Playloops
{
  public class TickerPlayitem : FilePlayitem, IDuration
  {
    private const int c_DefaultDuration = 30;
    /// <summary>
    /// Negative durations are stored as this value; for example, setting Duration to -5 stores -1.
    /// </summary>
    private const int c_NullDuration = -1;

    private int _duration = c_DefaultDuration;
    private int _textlineDuration = 7; // 單行
    private Color _foreground = c_DefaultForeground;
    private Color _background = c_DefaultBackground;
    private TextEffect _effect;
    private TextFontSize _fontsize = TextFontSize.Normal;
    private ScrollDirection _direction;
    private TextWritingDirection _writingDirection = TextWritingDirection.RightToLeft;
    private TextAlignment _textAlignment = TextAlignment.Left;

    /// <summary>
    /// File extensions this item accepts, without the leading dot.
    /// </summary>
    private static readonly string[] c_SupportFileExtension = new string[] { "txt" };

    private static readonly Color c_DefaultForeground = Color.White;
    private static readonly Color c_DefaultBackground = Color.FromArgb(128, 0, 0, 0);

    public static Color DefaultForeground
    {
      get { return c_DefaultForeground; }
    }
    public static Color DefaultBackground
    {
      get { return c_DefaultBackground; }
    }


    public static string[] SupportFileExtension
    {
      get { return c_SupportFileExtension; }
    }

    [XmlElement("duration", typeof(int))]
    public int Duration
    {
      get { return _duration; }
      set
      {
        if (_duration != value)
        {
          _duration = value < 0 ? c_NullDuration : value;
          OnPropertyChanged("Duration");
        }
      }
    }

    /// <summary>
    /// Color is not written directly; it travels through HtmlForeground and ForegroundOpacity.
    /// </summary>
    [XmlIgnore]
    public Color Foreground
    {
      get { return _foreground; }
      set
      {
        _foreground = value;
        OnPropertyChanged("Foreground");
      }
    }

    [XmlIgnore]
    public Color Background
    {
      get { return _background; }
      set
      {
        _background = value;
        OnPropertyChanged("Background");
      }
    }

    [XmlElement("textlineDuration", typeof(int))]
    public int TextlineDuration
    {
      get { return _textlineDuration; }
      set
      {
        // Negative values collapse to -1 like Duration, so -3 stores -1.
        if (_textlineDuration == value)
          return;

        _textlineDuration = value < 0 ? c_NullDuration : value;
        OnPropertyChanged("TextlineDuration");
      }
    }

    /// <summary>
    /// ColorTranslator.ToHtml drops alpha, so the setter keeps the current opacity;
    /// foregroundOpacity, declared later, then supplies the stored alpha.
    /// </summary>
    [XmlElement("foreground", typeof(string))]
    public string HtmlForeground
    {
      get
      {
        return ColorTranslator.ToHtml(Foreground);
      }
      set
      {
        // Example: with opacity 200, setting "#FF0000" gives ARGB (200, 255, 0, 0).
        Color color = ColorTranslator.FromHtml(value);
        Foreground = Color.FromArgb(ForegroundOpacity, color.R, color.G, color.B);
      }
    }

    [XmlElement("background", typeof(string))]
    public string HtmlBackground
    {
      get
      {
        return ColorTranslator.ToHtml(Background);
      }
      set
      {
        Color color = ColorTranslator.FromHtml(value);
        Background = Color.FromArgb(BackgroundOpacity, color.R, color.G, color.B);
      }
    }

    /// <summary>
    /// Alpha 0–255 of Foreground; Color.FromArgb throws for values outside that range.
    /// </summary>
    [XmlElement("foregroundOpacity", typeof(int))]
    public int ForegroundOpacity
    {
      get { return Foreground.A; }
      set
      {
        Foreground = Color.FromArgb(value, Foreground.R, Foreground.G, Foreground.B);
      }
    }

    /// <summary>
    /// Same scheme as ForegroundOpacity, applied to Background; the default background is black at
    /// alpha 128.
    /// </summary>
    [XmlElement("backgroundOpacity", typeof(int))]
    public int BackgroundOpacity
    {
      get { return Background.A; }
      set
      {
        Background = Color.FromArgb(value, Background.R, Background.G, Background.B);
      }
    }

    [XmlElement("effect", typeof(TextEffect))]
    public TextEffect Effect
    {
      get { return _effect; }
      set
      {
        _effect = value;
        OnPropertyChanged("Effect");
      }
    }

    [XmlElement("fontsize", typeof(TextFontSize))]
    public TextFontSize FontSize
    {
      get { return _fontsize; }
      set
      {
        _fontsize = value;
        OnPropertyChanged("FontSize");
      }
    }

    /// <summary>
    /// Effect must be set before Direction: Crawl accepts only Left or Right, Scroll only Up or
    /// Down, and any other effect forces None. A value the current effect rejects is dropped and
    /// the old direction kept, e.g. Up while Effect is Crawl.
    /// </summary>
    [XmlElement("direction", typeof(ScrollDirection))]
    public ScrollDirection Direction
    {
      get { return _direction; }
      set
      {
        switch (Effect)
        {
          case TextEffect.Crawl:
            if (value == ScrollDirection.Left || value == ScrollDirection.Right)
              _direction = value;
            break;
          case TextEffect.Scroll:
            if (value == ScrollDirection.Up || value == ScrollDirection.Down)
              _direction = value;
            break;
          default:
          case TextEffect.None:
            if (_direction != ScrollDirection.None)
              _direction = ScrollDirection.None;
            break;
        }
        // DirectionOptions is announced alongside so listeners re-read the offered choices.
        OnPropertyChanged("Direction");
        OnPropertyChanged("DirectionOptions");
      }
    }

    [XmlElement("writingDirection", typeof(TextWritingDirection))]
    public TextWritingDirection WritingDirection
    {
      get { return _writingDirection; }
      set
      {
        _writingDirection = value;
        OnPropertyChanged("WritingDirection");
      }
    }

    public TextAlignment TextAlign
    {
      get { return _textAlignment; }
      set
      {
        _textAlignment = value;
        OnPropertyChanged("TextAlign");
      }
    }

    /// <summary>
    /// Lists the directions offered for the current effect: Left for Crawl, Up for Scroll, and none
    /// otherwise; it is computed on each read and not serialized.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<ScrollDirection> DirectionOptions
    {
      get
      {
        var options = new List<ScrollDirection>();
        switch (Effect)
        {
          case TextEffect.Crawl:
            options.Add(ScrollDirection.Left);
            break;
          case TextEffect.Scroll:
            options.Add(ScrollDirection.Up);
            break;
        }
        return options.AsEnumerable();
      }
    }
  }
}
