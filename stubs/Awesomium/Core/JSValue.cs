// Stand-in for the Awesomium HTML renderer (Awesomium.Core), written from this program's callers:
// the value a script returns. The stand-in runs no script, so every value is undefined.
namespace Awesomium.Core
{
    public struct JSValue
    {
        public static JSValue Undefined
        {
            get { return default(JSValue); }
        }

        public bool IsUndefined
        {
            get { return true; }
        }

        /// <summary>Undefined reads as an empty string.</summary>
        public static explicit operator string(JSValue v)
        {
            return string.Empty;
        }

        public static explicit operator bool(JSValue v)
        {
            return false;
        }

        /// <summary>Undefined is no script object.</summary>
        public static explicit operator JSObject(JSValue v)
        {
            return null;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
