// Stand-in for the WPFLocalizeExtension library (not served by NuGet here): the localization
// dictionary that holds the current culture and the provider values are looked up through.
// Only the members this program uses.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// One per process. Values come from DefaultProvider for the current Culture; a change of the
    /// culture is announced through PropertyChanged, a change of the provider's values through
    /// DictionaryChanged (which bound LocExtensions listen to).
    /// </summary>
    public sealed class LocalizeDictionary : INotifyPropertyChanged
    {
        private static readonly object c_Lock = new object();
        private static LocalizeDictionary c_Instance;

        public static LocalizeDictionary Instance
        {
            get
            {
                lock (c_Lock)
                {
                    if (c_Instance == null)
                    {
                        c_Instance = new LocalizeDictionary();
                    }
                    return c_Instance;
                }
            }
        }

        private CultureInfo _culture = CultureInfo.CurrentUICulture;
        private ILocalizationProvider _defaultProvider;

        private LocalizeDictionary()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the values of the default provider may have changed.
        /// </summary>
        internal event EventHandler DictionaryChanged;

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value.Equals(_culture)) return;

                _culture = value;
                OnPropertyChanged(nameof(Culture));
            }
        }

        public ILocalizationProvider DefaultProvider
        {
            get { return _defaultProvider; }
            set
            {
                if (_defaultProvider == value) return;

                if (_defaultProvider != null)
                {
                    _defaultProvider.ProviderChanged -= Provider_ProviderChanged;
                    _defaultProvider.ValueChanged -= Provider_ValueChanged;
                }
                _defaultProvider = value;
                if (_defaultProvider != null)
                {
                    _defaultProvider.ProviderChanged += Provider_ProviderChanged;
                    _defaultProvider.ValueChanged += Provider_ValueChanged;
                }

                OnPropertyChanged(nameof(DefaultProvider));
                OnPropertyChanged(nameof(MergedAvailableCultures));
                DictionaryChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The invariant culture followed by every culture the default provider offers.
        /// </summary>
        public ObservableCollection<CultureInfo> MergedAvailableCultures
        {
            get
            {
                var ret = new ObservableCollection<CultureInfo> { CultureInfo.InvariantCulture };
                var cultures = _defaultProvider == null ? null : _defaultProvider.AvailableCultures;
                if (cultures != null)
                {
                    foreach (var ci in cultures)
                    {
                        if (!ret.Contains(ci)) ret.Add(ci);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// The value of the key from the default provider, or null when there is no provider or
        /// it has no value.
        /// </summary>
        internal object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            var provider = _defaultProvider;
            return provider == null ? null : provider.GetLocalizedObject(key, target, culture);
        }

        private void Provider_ProviderChanged(object sender, ProviderChangedEventArgs args)
        {
            DictionaryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Provider_ValueChanged(object sender, ValueChangedEventArgs args)
        {
            DictionaryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
