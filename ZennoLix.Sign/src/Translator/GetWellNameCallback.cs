/*
 * Internal delegate type that takes a path string and returns a string.
 */
using System.Windows;
namespace ZennoLix.Sign.Translator
{
    internal delegate string GetWellNameCallback(string path);
}
