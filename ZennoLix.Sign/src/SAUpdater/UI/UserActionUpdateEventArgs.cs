using System;
using System.Linq;

namespace SAUpdater.UI
{
    /// <summary>
    /// Event argument to contain user action for possible update
    /// </summary>
    public class UserActionUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Values start at 1, so the default value 0 of this type is none of the named actions.
        /// </summary>
        public enum UserAction
        {
            //skip user selection from Updater UI and perform Update
            DoUpdate = 1,
            //skip user selection from Updater UI
            SkipUpdate,
            //click on Cancel Button from Updater UI
            CancelUpdate
        }

        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        public UserAction ActionType { get; private set; }

        public UserActionUpdateEventArgs(UserAction actionType)
        {
            ActionType = actionType;
        }
    }
}
