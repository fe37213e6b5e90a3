// Stand-in for the Awesomium HTML renderer (Awesomium.Core), written from this program's callers:
// a handle to a script object; the stand-in never hands one out because it runs no script.
using System;

namespace Awesomium.Core
{
    public class JSObject : IDisposable
    {
        internal JSObject()
        {
        }

        public void Dispose()
        {
        }
    }
}
