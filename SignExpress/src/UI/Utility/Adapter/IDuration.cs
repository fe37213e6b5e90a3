/*
 * Adapter contract exposing a readable and writable integer Duration.
 */
using ZennoLix.Sign.Model;

namespace SignExpress.UI.Utility.Adapter
{
    internal interface IDuration
    {
        int Duration { get; set; }
    }
}
