/*
 * Kinds of text input, numbered 0–4 by declaration order.
 */
namespace ZennoLix.Sign.UI.Controls
{
    public enum TextType
    { 
        Normal,

        Filename,

        IP,

        AcceptEmpty,

        Password
    }
}
