using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil
{
    internal static class SmilHelper
    {
        /// <summary>
        /// Builds an expr value over the players' smil-cache() test, one test per source (a state
        /// reference such as "{url1}"). All joins the tests with "and", AnyOneOfAll with "or".
        /// When cached is false the whole test is negated, e.g. for one source
        /// "not(smil-cache('{url1}'))", which makes a prefetch skip a file already cached.
        /// </summary>
        internal static string CreateSmilCacheCondition(bool cached, SmilCacheConditionType type, IEnumerable<string> sources)
        {
            string condition = string.Join(type == SmilCacheConditionType.All ? " and " : " or ",
                sources.Select(src => string.Format("smil-cache('{0}')", src)));

            return cached ? condition : string.Format("not({0})", condition);
        }

        /// <summary>
        /// The name an enum member carries in its XmlEnum attribute, or null when it has none (such
        /// as Smil_FitType.None), so the attribute is left out.
        /// </summary>
        internal static string XmlEnumName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var xmlEnum = field == null ? null : (XmlEnumAttribute)System.Attribute.GetCustomAttribute(field, typeof(XmlEnumAttribute));
            return xmlEnum == null ? null : xmlEnum.Name;
        }
    }
}
