// Stand-in for the WPFLocalizeExtension library (not served by NuGet here): the fully qualified
// resource key a provider makes from a key string. Only the members this program uses.
using System.Linq;

namespace WPFLocalizeExtension.Providers
{
    /// <summary>
    /// A resource key with whatever qualifying parts the provider knows.
    /// </summary>
    public abstract class FullyQualifiedResourceKeyBase
    {
        /// <summary>The key in its "Assembly:Dictionary:Key" text form.</summary>
        public abstract override string ToString();
    }

    /// <summary>
    /// A key with its assembly and dictionary; either may be null.
    /// </summary>
    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public string Key { get; }
        public string Assembly { get; }
        public string Dictionary { get; }

        public FQAssemblyDictionaryKey(string key, string assembly = null, string dictionary = null)
        {
            Key = key;
            Assembly = assembly;
            Dictionary = dictionary;
        }

        /// <summary>
        /// The parts that are set, joined by ':' ("App:Strings:Title", or "Title" alone).
        /// </summary>
        public override string ToString()
        {
            return string.Join(":", new[] { Assembly, Dictionary, Key }.Where(p => !string.IsNullOrEmpty(p)));
        }
    }
}
