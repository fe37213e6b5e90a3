/*
 * Modal control contract: reports whether cancel is enabled, raises an event when that changes,
 * and offers Hint and ResetUICapture.
 */
using System;

namespace SignExpress.UI.Utility
{
    public interface IModalControl
    {
        event EventHandler CancelEnableChanged;

        bool CancelEnble
        {
            get;
        }

        void Hint();

        void ResetUICapture();
    }
}
