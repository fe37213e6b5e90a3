/*
 * Internal two-way choice: All is 0 and AnyOneOfAll is 1.
 */
namespace ZennoLix.Sign.Translator.Smil
{
    internal enum SmilCacheConditionType
    {
        All,
        AnyOneOfAll
    }
}
