/*
 * Adapts a ticker text item for the editor, turning the model's enums and colors into the values
 * the settings view edits. Font size, effect, alignment and writing direction travel as localized
 * strings. Each getter maps the enum to a language text, and each setter compares the incoming
 * string against the same texts and stores only a match that differs from the current value. Every
 * stored change raises an item-data notice, and property notices let dependent values such as
 * name, thumbnail and the crawl option refresh. A language switch re-announces the localized
 * properties, and UpdateSetting copies every value from another ticker wrapper through these
 * setters.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TextEffect = ZennoLix.Panda.Task.TextEffect;

namespace SignExpress.UI.Utility.Adapter
{
    internal class WrapTickerPlayitem : WrapPlayitem, IDuration
    {
        public static string GetTypeName()
        {
            // The type name is the localized ticker header in lower case, so it follows the
            // current language.
            return ManagerService.LangManager.Text("Header.TickerText").ToLower();
        }

        internal WrapTickerPlayitem(TickerPlayitem item, string zoneID) : base(item, zoneID)
        {

        }

        private TickerPlayitem TickerItem => Item as TickerPlayitem;

        /// <summary>
        /// A ticker is valid only once it points at a text file.
        /// </summary>
        public override bool IsSettingValid => !string.IsNullOrEmpty(this.FilePath);

        public override string Name
        {
            get
            {
                // The empty check comes first because the Uri constructor rejects an empty string.
                if(this.TickerItem != null && !string.IsNullOrEmpty(this.TickerItem.FilePath))
                {
                    Uri filePathUri = new Uri(this.TickerItem.FilePath);
                    return Path.GetFileName(filePathUri.LocalPath);
                }

                return string.Empty;
            }
        }

        public string FilePath
        {
            get
            {
                if (this.TickerItem != null && !string.IsNullOrEmpty(this.TickerItem.FilePath))
                {
                    Uri filePathUri = new Uri(this.TickerItem.FilePath);

                    // Local files are returned as file system paths and others as absolute URIs.
                    // Thumbnail turns this result back into a Uri.
                    if(this.TickerItem.IsLocalFile == true)
                    {
                        return filePathUri.LocalPath;
                    }
                    else
                    {
                        return filePathUri.AbsoluteUri;
                    }
                }

                return string.Empty;
            }
            set
            {
                // The setter stores the given string as is, and writes it only when it differs
                // from the model's path.
                if (this.TickerItem != null && this.TickerItem.FilePath != value)
                {
                    this.TickerItem.FilePath = value;
                    this.OnItemDataChanged(nameof(this.FilePath), true);
                }

                // Name and Thumbnail are derived from the path, so all three are announced even
                // when nothing was stored.
                this.OnPropertyChanged(nameof(this.Name));
                this.OnPropertyChanged(nameof(this.FilePath));
                this.OnPropertyChanged(nameof(this.Thumbnail));
            }
        }
        /// <summary>
        /// With no path, a null Uri is passed to the resource pool instead of a Uri being built
        /// from an empty string.
        /// </summary>
        public override BitmapImage Thumbnail => CommonAPIs.GetBitmapImage(
            ManagerService.ResourcePool.GetTextThumbnail(string.IsNullOrEmpty(this.FilePath) ? null : new Uri(this.FilePath)), 
            sizes: 0);
        public int Duration
        {
            get
            {
                return this.TickerItem.Duration;
            }
            set
            {
                // Duration and TextlineDuration follow the same rule: equal values are skipped. On
                // a change they pass false to OnItemDataChanged, where the text and color
                // properties pass true.
                if (this.TickerItem.Duration != value)
                {
                    this.TickerItem.Duration = value;
                    this.OnItemDataChanged(nameof(Duration), false);
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
        }
        public int TextlineDuration
        {
            get
            {
                return this.TickerItem.TextlineDuration;
            }
            set
            {
                if (this.TickerItem.TextlineDuration == value)
                    return;

                this.TickerItem.TextlineDuration = value;
                this.OnItemDataChanged(nameof(TextlineDuration), false);
                this.OnPropertyChanged(nameof(TextlineDuration));
            }
        }
        public string FontSize
        {
            get
            {
                // Each enum value maps to a language text; a value outside the three sizes shows
                // as an empty string.
                switch (this.TickerItem.FontSize)
                {
                    case TextFontSize.Small:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Small");
                    case TextFontSize.Normal:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Normal");
                    case TextFontSize.Large:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Large");
                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool hasValue = false;
                TextFontSize fontSize = TextFontSize.Normal;

                // Strings are matched against the current language's texts. A value from another
                // language, or an empty string, matches nothing and leaves the size unchanged.
                if(value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Small"))
                {
                    fontSize = TextFontSize.Small;
                    hasValue = true;
                }
                else if(value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Normal"))
                {
                    fontSize = TextFontSize.Normal;
                    hasValue = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Large"))
                {
                    fontSize = TextFontSize.Large;
                    hasValue = true;
                }

                if(hasValue == true && this.TickerItem.FontSize != fontSize)
                {
                    this.TickerItem.FontSize = fontSize;
                    this.OnItemDataChanged(nameof(FontSize), true);
                }

                // Announced even without a change, so listeners re-read the stored size after an
                // unmatched string.
                this.OnPropertyChanged(nameof(FontSize));
            }
        }
        public string Effect
        {
            get
            {
                switch(this.TickerItem.Effect)
                {
                    case TextEffect.Crawl:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Crawl");
                    case TextEffect.Scroll:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Scroll");
                    // TextEffect.None is offered to the user as Static.
                    case TextEffect.None:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Static");
                    default:
                        return string.Empty;
                }                
            }
            set
            {
                bool hasValue = false;
                TextEffect effect = TextEffect.None;
                // Each effect fixes its own direction, the one TickerPlayitem offers for it: Crawl
                // goes Left, Scroll goes Up, Static has none.
                ScrollDirection direction = ScrollDirection.None;

                if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Crawl"))
                {
                    effect = TextEffect.Crawl;
                    direction = ScrollDirection.Left;
                    hasValue = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Scroll"))
                {
                    effect = TextEffect.Scroll;
                    direction = ScrollDirection.Up;
                    hasValue = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Static"))
                {
                    effect = TextEffect.None;
                    direction = ScrollDirection.None;
                    hasValue = true;
                }
                // Direction is written only together with an effect change, so picking the current
                // effect again keeps whatever direction the model already holds.
                if (hasValue == true && this.TickerItem.Effect != effect)
                {
                    this.TickerItem.Effect = effect;
                    this.TickerItem.Direction = direction;
                    this.OnItemDataChanged(nameof(Effect), true);
                }

                this.OnPropertyChanged(nameof(Effect));
                // The crawl option depends on the effect, so it is announced alongside it.
                this.OnPropertyChanged(nameof(this.ShowCrawlOption));
            }
        }

        public bool ShowCrawlOption
        {
            get
            {
                // A local variable shadows the TickerItem property here. The result is true only
                // for a ticker whose effect is Crawl, and false for a missing item or any other
                // effect.
                TickerPlayitem TickerItem = this.Item as TickerPlayitem;
                if(TickerItem == null)
                {
                    return false;
                }

                if(TickerItem.Effect != TextEffect.Crawl)
                {
                    return false;
                }

                return true;
            }
        }
        public string TextAlign
        {
            get
            {
                switch (this.TickerItem.TextAlign)
                {
                    case TextAlignment.Left:
                        return ManagerService.LangManager.Text("Header.Ticker.TextAlignment.left");
                    case TextAlignment.Center:
                        return ManagerService.LangManager.Text("Header.Ticker.TextAlignment.center");
                    case TextAlignment.Right:
                        return ManagerService.LangManager.Text("Header.Ticker.TextAlignment.right");
                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool hasValue = false;
                TextAlignment textAlignment = TextAlignment.Left;

                // Matching works as in the font size setter. Left is only the initial value and is
                // stored only when a text matched.
                if(value == ManagerService.LangManager.Text("Header.Ticker.TextAlignment.left"))
                {
                    textAlignment = TextAlignment.Left;
                    hasValue = true;
                }
                else if(value == ManagerService.LangManager.Text("Header.Ticker.TextAlignment.center"))
                {
                    textAlignment = TextAlignment.Center;
                    hasValue = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.TextAlignment.right"))
                {
                    textAlignment = TextAlignment.Right;
                    hasValue = true;
                }

                if(hasValue == true && this.TickerItem.TextAlign != textAlignment)
                {
                    this.TickerItem.TextAlign = textAlignment;
                    this.OnItemDataChanged(nameof(TextAlign), true);
                }

                this.OnPropertyChanged(nameof(TextAlign));
            }
        }
        public string WritingDirection
        {
            get
            {
                switch (this.TickerItem.WritingDirection)
                {
                    case ZennoLix.Sign.Model.Playloops.TextWritingDirection.LeftToRight:
                        return ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Ltr");
                    case ZennoLix.Sign.Model.Playloops.TextWritingDirection.RightToLeft:
                        return ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Rtl");
                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool hasValue = false;
                // The initial RightToLeft is never stored unless one of the two texts matched.
                ZennoLix.Sign.Model.Playloops.TextWritingDirection writingDirection = ZennoLix.Sign.Model.Playloops.TextWritingDirection.RightToLeft;

                if (value == ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Ltr"))
                {
                    writingDirection = ZennoLix.Sign.Model.Playloops.TextWritingDirection.LeftToRight;
                    hasValue = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Rtl"))
                {
                    writingDirection = ZennoLix.Sign.Model.Playloops.TextWritingDirection.RightToLeft;
                    hasValue = true;
                }

                if (hasValue == true && this.TickerItem.WritingDirection != writingDirection)
                {
                    this.TickerItem.WritingDirection = writingDirection;
                    this.OnItemDataChanged(nameof(WritingDirection), true);
                }

                this.OnPropertyChanged(nameof(WritingDirection));
            }
        }

        public long BackgroundOpacity
        {
            get
            {
                // Opacity is shown as a percentage of the alpha channel. Alpha 128 gives 128 * 100
                // / 255 = 50.2, rounded to 50.
                return (long)Math.Round(((double)this.TickerItem.Background.A * 100) / 255);
            }
            set
            {
                // The reverse maps 0 to 100 onto 0 to 255. For example, 50 gives 127.5, which
                // Math.Round's default to-even rounding makes 128, so a 50 percent value
                // round-trips to the same alpha. Red, green and blue are carried over unchanged.
                byte opacity = (byte)Math.Round(value * 255 / 100.0);

                if (opacity != this.TickerItem.Background.A)
                {
                    this.TickerItem.Background = System.Drawing.Color.FromArgb(opacity, TickerItem.Background.R, TickerItem.Background.G, TickerItem.Background.B);
                    this.OnItemDataChanged(nameof(this.BackgroundOpacity), true);
                }
                this.OnPropertyChanged(nameof(this.BackgroundOpacity));
            }
        }

        public System.Windows.Media.Color BackgroundColor
        {
            get
            {
                // Alpha is dropped here because BackgroundOpacity edits it separately.
                return System.Windows.Media.Color.FromRgb(this.TickerItem.Background.R, this.TickerItem.Background.G, this.TickerItem.Background.B);
            }
            set
            {
                // The current alpha is kept so a color pick does not reset the opacity.
                var newBackground = System.Drawing.Color.FromArgb(this.TickerItem.Background.A, value.R, value.G, value.B);

                if (newBackground != this.TickerItem.Background)
                {
                    this.TickerItem.Background = newBackground;
                    this.OnItemDataChanged(nameof(this.BackgroundColor), true);
                }
                this.OnPropertyChanged(nameof(this.BackgroundColor));
            }
        }

        public System.Windows.Media.Color ForegroundColor
        {
            get
            {
                // Unlike the background, the foreground color carries its own alpha in both
                // directions.
                return System.Windows.Media.Color.FromArgb(this.TickerItem.Foreground.A, this.TickerItem.Foreground.R, this.TickerItem.Foreground.G, this.TickerItem.Foreground.B);
            }
            set
            {
                var newForeground = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                if (newForeground != this.TickerItem.Foreground)
                {
                    this.TickerItem.Foreground = newForeground;
                    this.OnItemDataChanged(nameof(this.ForegroundColor), true);
                }
                this.OnPropertyChanged(nameof(this.ForegroundColor));
            }
        }

        public override bool CanOpenedByWindowsProgram
        {
            // OpenByWindowsProgram builds a Uri from this same local path, so it relies on this
            // check being true.
            get => string.IsNullOrEmpty(this.TickerItem.LocalFilePath) == false;
        }
        public override void OpenByWindowsProgram()
        {
            CommonAPIs.OpenByWindowsProgram(new Uri(this.TickerItem.LocalFilePath));
        }
        public override void CultureChange()
        {
            // These four getters return language texts, so they are re-announced after a culture
            // change.
            this.OnPropertyChanged(nameof(this.FontSize));
            this.OnPropertyChanged(nameof(this.Effect));
            this.OnPropertyChanged(nameof(this.WritingDirection));
            this.OnPropertyChanged(nameof(this.TextAlign));
            base.CultureChange();
        }

        public override bool ShowLEDColorOption => false;

        public override System.Windows.Media.Color PreviewBackgroundColor
        {
            get
            {
                // The preview uses the full background including its alpha, unlike
                // BackgroundColor.
                var color = this.TickerItem.Background;
                return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        public override WrapPlayitem Clone()
        {
            return new WrapTickerPlayitem(this.TickerItem.Clone() as TickerPlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // A wrapper of another type is ignored.
            var newItem = itemNewSetting as WrapTickerPlayitem;
            if (newItem == null)
            {
                return;
            }

            // Values are copied through the setters, so each one raises notices only if it
            // differs. Opacity and color each rebuild the background while keeping the other's
            // part, so setting them one after the other ends with the source's alpha and RGB.
            this.BackgroundOpacity = newItem.BackgroundOpacity;
            this.BackgroundColor = newItem.BackgroundColor;
            this.ForegroundColor = newItem.ForegroundColor;
            // The string properties round-trip through both wrappers' localized texts. When the
            // effect differs, copying it also sets the direction tied to that effect rather than
            // the source's direction.
            this.Effect = newItem.Effect;
            this.FilePath = newItem.FilePath;
            this.FontSize = newItem.FontSize;
            this.Duration = newItem.Duration;
            this.WritingDirection = newItem.WritingDirection;
            this.TextAlign = newItem.TextAlign;
            this.TextlineDuration = newItem.TextlineDuration;
        }
    }
}
