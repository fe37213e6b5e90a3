/*
 * Holds a transition's percentage, description and fault state; setters are internal, so only this
 * assembly updates it.
 */
using System;

namespace ZennoLix.Sign.Manager
{
    public class TransitionPlayerStatus
    {
        public int Percentage { get; internal set; }
        public string Description { get; internal set; }
        public bool IsFault { get; internal set; }
        public Exception LastError { get; internal set; }

        public void Clear()
        {
            Description = string.Empty;
            Percentage = 0;
            IsFault = false;
            LastError = null;
        }

        /// <summary>
        /// Reusing Clear means a new status starts empty, at zero, with no fault.
        /// </summary>
        public TransitionPlayerStatus() => Clear();
    }
}
