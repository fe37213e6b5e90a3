using System;
using System.Linq;

namespace SAUpdater
{
    /// <summary>
    /// The arguments for the progress changed event.
    /// </summary>
    public class UpdateProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The progress percentage from 0 to 100, is the type double.
        /// </summary>
        public double Progress { get; internal set; }
    }
}
