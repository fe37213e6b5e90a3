/*
 * Adapts font data for WPF binding. WrapTextStyle exposes a TextStyle's font, size and color as
 * WPF types, writes edits back into it, and raises PropertyChanged only when a value actually
 * changes. FontInfoModel wraps one WPF FontFamily and derives from it a display name, plus symbol,
 * hidden and composite flags; these come from the family itself, the current culture and the
 * Windows registry. FontInfoViewModel builds one FontInfoModel per font that GDI+ reports as
 * installed, sorts them by display name, and exposes the sorted list through its default
 * collection view.
 */
using System.ComponentModel;
using System.Linq;
using ZennoLix.Sign.Model;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Keeps a reference to the given TextStyle, so every setter edits that object directly.
    /// Getters fall back to fixed values when the style is null.
    /// </summary>
    internal class WrapTextStyle : INotifyPropertyChanged
    {
        #region Private Member
        private TextStyle _style;
        #endregion // Private Member

        #region Constructor
        public WrapTextStyle(TextStyle style)
        {
            this._style = style;
        }
        #endregion // Constructor

        #region Public Property
        public System.Windows.Media.FontFamily Font
        {
            get
            {
                // A new WPF FontFamily is built from the stored name on every read. A null style
                // reads as a family with an empty source name.
                if (this._style != null)
                {
                    return new System.Windows.Media.FontFamily(this._style.Font);
                }
                else
                {
                    return new System.Windows.Media.FontFamily(System.String.Empty);
                }
            }
            set
            {
                // The string form of the WPF family is stored and compared case-insensitively, so
                // changing only the letter case of a name is not written back and raises no event.
                string v = value.ToString();
                if (System.String.Compare(this._style.Font, v, true) != 0)
                {
                    this._style.Font = v;
                    this.OnPropertyChanged("Font");
                }
            }
        }
        public double Fontsize
        {
            get
            {
                // A null style reads as size 0.
                if (this._style != null)
                {
                    return this._style.Fontsize;
                }
                else
                {
                    return 0d;
                }
            }
            set
            {
                // This is an exact double comparison, so any difference, however small, counts as
                // a change.
                if (this._style.Fontsize != value)
                {
                    this._style.Fontsize = value;
                    this.OnPropertyChanged("Fontsize");
                }
            }
        }
        public System.Windows.Media.Color Color
        {
            get
            {
                if (this._style != null)
                {
                    // The channels are copied one by one from System.Drawing.Color into a WPF
                    // Color. A null style reads as opaque black.
                    System.Drawing.Color sysColor = this._style.Color;
                    return new System.Windows.Media.Color()
                    {
                        A = sysColor.A,
                        R = sysColor.R,
                        G = sysColor.G,
                        B = sysColor.B,
                    };
                }
                else
                {
                    return System.Windows.Media.Colors.Black;
                }
            }
            set
            {
                // The WPF color is rebuilt as an ARGB System.Drawing.Color. System.Drawing.Color
                // equality also looks at named-color state, so a stored named color with the same
                // ARGB values still compares unequal and is replaced.
                System.Drawing.Color v = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                if (this._style.Color != v)
                {
                    this._style.Color = v;
                    this.OnPropertyChanged("Color");
                }
            }
        }
        #endregion // Public Property

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name and does nothing while no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Implement INotifyPropertyChanged
    }

    /// <summary>
    /// Wraps a non-null WPF FontFamily. Every property is computed again on each read from the
    /// family (and, for IsHide, from the registry), so nothing is cached.
    /// </summary>
    public class FontInfoModel
    {
        #region Private Member
        private System.Windows.Media.FontFamily _fontFamily;
        #endregion // Private Member

        #region Constructor
        public FontInfoModel(System.Windows.Media.FontFamily fontFamily)
        {
            if (fontFamily == null)
            {
                throw new System.ArgumentNullException("fontFamily");
            }

            this._fontFamily = fontFamily;
        }
        #endregion // Constructor

        #region Public Property
        public string FontDisplayName
        {
            get
            {
                var familyNames = this._fontFamily.FamilyNames;
                string displayName = System.String.Empty;
                // If the family has a name for the current culture's IETF tag, Source is shown as
                // is. Otherwise, when an en-us name exists, the first family name found inside
                // Source decides the result: an en-us match keeps Source, and any other match
                // replaces that many leading characters with the en-us name. With no en-us name or
                // no match, the result is an empty string.
                if (familyNames.ContainsKey(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)))
                {
                    displayName = this._fontFamily.Source;
                }
                else
                {
                    string lang_en = System.String.Empty;
                    if (familyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out lang_en))
                    {
                        foreach (var pair in familyNames)
                        {
                            if (this._fontFamily.Source.IndexOf(pair.Value, 0, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                if (pair.Key.IetfLanguageTag.Equals("en-us", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    displayName = this._fontFamily.Source;
                                    break;
                                }
                                else
                                {
                                    // Example: Source "AB Bold", matched name "AB" (length 2) and
                                    // en-us name "Ab" give "Ab" + " Bold" = "Ab Bold".
                                    string subSource = this._fontFamily.Source.Substring(pair.Value.Length);
                                    displayName = lang_en + subSource;
                                    break;
                                }
                            }
                        }
                    }
                }

                return displayName;
            }
        }
        public System.Windows.Media.FontFamily FontDisplayFamily
        {
            get
            {
                // For symbol fonts an empty-named family is returned in place of the font itself.
                // FontContentFamily returns the wrapped family in every case.
                if (!this.IsSymbol)
                {

                    return this._fontFamily;
                }
                else
                {
                    return new System.Windows.Media.FontFamily(System.String.Empty);
                }
            }
        }
        public System.Windows.Media.FontFamily FontContentFamily
        {
            get
            {
                return this._fontFamily;
            }
        }
        public bool IsHide
        {
            get
            {
                // Opens the per-user Windows font management key on each read. A missing key or a
                // missing "Inactive Fonts" value means the font is not hidden.
                var reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Font Management");
                if (reg != null)
                {
                    // The value is read as a multi-string array and the key is closed before the
                    // lookup. The match against Source is exact and case-sensitive.
                    var inactiveFonts = (string[])reg.GetValue("Inactive Fonts");
                    reg.Close();
                    reg = null;
                    if (inactiveFonts == null)
                    {
                        return false;
                    }
                    else
                    {
                        return inactiveFonts.Contains(this._fontFamily.Source);
                    }
                }

                return false;
            }
        }
        public bool IsSymbol
        {
            get
            {
                // Only the first typeface of the family is checked. If no glyph typeface can be
                // obtained from it, the family counts as non-symbol.
                var typeFace = this._fontFamily.GetTypefaces().First();
                System.Windows.Media.GlyphTypeface glyphTypoface = null;
                typeFace.TryGetGlyphTypeface(out glyphTypoface);
                if (glyphTypoface == null)
                {
                    return false;
                }

                return glyphTypoface.Symbol;
            }
        }
        public bool IsComposite
        {
            get
            {
                // Composite families are recognized only by a Source that starts with "Global".
                return this._fontFamily.Source.StartsWith("Global");
            }
        }
        #endregion // Public Property

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Implement INotifyPropertyChanged
    }

    public class FontInfoViewModel
    {
        #region Public Property
        public System.ComponentModel.ICollectionView ItemsView { get; set; }
        #endregion // Public Property

        #region Constructor
        public FontInfoViewModel()
        {
            System.Collections.Generic.List<FontInfoModel> fontModels = new System.Collections.Generic.List<FontInfoModel>();
            // GDI+ lists the installed families, and each name is turned into a WPF FontFamily, so
            // the WPF side resolves the family by that name.
            System.Drawing.Text.InstalledFontCollection solidFonts = new System.Drawing.Text.InstalledFontCollection();
            foreach (System.Drawing.FontFamily family in solidFonts.Families)
            {
                fontModels.Add(new FontInfoModel(new System.Windows.Media.FontFamily(family.Name)));
            }

            // Sorting happens before the view is created, so the view starts in display-name
            // order. Families whose display name resolves to empty sort ahead of all others.
            fontModels.Sort((x1, x2) => { return x1.FontDisplayName.CompareTo(x2.FontDisplayName); });

            // The default view wraps a plain List, which raises no change notifications, so the
            // font list stays as it was at construction.
            this.ItemsView = System.Windows.Data.CollectionViewSource.GetDefaultView(fontModels);
        }
        #endregion // Constructor

        #region Delegate
        /// <summary>
        /// Filter predicate that rejects composite families and accepts all others. It casts each
        /// item to FontInfoModel.
        /// </summary>
        private bool FilterFont(object obj)
        {
            var font = (FontInfoModel)obj;
            if (font.IsComposite)
                return false;

            return true;
        }
        #endregion // Delegate
    }
}
