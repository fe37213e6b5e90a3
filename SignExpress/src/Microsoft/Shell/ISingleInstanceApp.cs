/*
 * Contract for an application that is handed command-line arguments from outside and returns a
 * success flag.
 */
using System.Collections.Generic;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
