// Stand-in for the WPFLocalizeExtension library (not served by NuGet here): the provider contract
// the localization dictionary looks values up through. Only the members this program uses.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    /// <summary>
    /// A source of localized values. The dictionary asks its DefaultProvider for every value.
    /// </summary>
    public interface ILocalizationProvider
    {
        /// <summary>The cultures this provider has values for.</summary>
        ObservableCollection<CultureInfo> AvailableCultures { get; }

        /// <summary>Splits a key into its assembly, dictionary and key parts.</summary>
        FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target);

        /// <summary>The value of the key for the culture, or null when there is none.</summary>
        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);

        /// <summary>Raised when the provider's values changed as a whole (e.g. another language loaded).</summary>
        event ProviderChangedEventHandler ProviderChanged;

        /// <summary>Raised when a lookup fails.</summary>
        event ProviderErrorEventHandler ProviderError;

        /// <summary>Raised when one value changed.</summary>
        event ValueChangedEventHandler ValueChanged;
    }
}
