using System.Collections.Generic;
using System.Linq;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;

namespace ZennoLix.Sign.UI.Utility {
    /// <summary>
    /// Works out what a player row shows from its PlayerStatus2: the online state, the job state
    /// and progress, and the content state. The categories given are the channels the view looks
    /// at, most important first; the first one through which the player is reachable decides the
    /// online state. The three strategies of the main page derive from this one; dialogs create it
    /// directly with their own categories. The player's own category (PlayerStatus2.Category) is
    /// looked at after the listed ones, so a list without it still shows where the player is.
    /// </summary>
    public class CustomPriorityStrategy {
        private readonly PlayerCategory[] _priority;

        public CustomPriorityStrategy(IEnumerable<PlayerCategory> priority) {
            _priority = priority.ToArray();
        }

        /// <summary>
        /// The status the properties below are read from; null reads as an offline player.
        /// </summary>
        public PlayerStatus2 Status { get; set; }

        /// <summary>
        /// The cloud content the player should play, for strategies that compare it.
        /// </summary>
        public CloudContentInfo CloudContent { get; set; }

        public OnlineState OnlineStatus {
            get { return (null == Status) ? OnlineState.Missing : _get_online_state(Status); }
        }

        public JobState JobStatus {
            get { return (null == Status) ? JobState.None : _get_job_state(Status); }
        }

        public int JobProgress {
            get { return (null == Status) ? 0 : _get_job_progress(Status); }
        }

        public bool IsShowContentStatus {
            get { return (null != Status) && _get_is_show_content_status(Status); }
        }

        public ContentState ContentStatus {
            get { return (null == Status) ? ContentState.Unknown : _get_content_status(Status); }
        }

        #region OnlineState

        /// <summary>
        /// The state of the first category, of the listed ones and then the player's own, in which
        /// the player can be reached. When none can, the first Idle state found is kept (the
        /// player stopped answering a moment ago), else Missing.
        /// </summary>
        protected virtual OnlineState _get_online_state(PlayerStatus2 status) {
            OnlineState fallback = OnlineState.Missing;
            foreach (var category in _priority.Concat(new[] { status.Category })) {
                var state = _get_category_online_state(status, category);
                if (state != OnlineState.Missing && state != OnlineState.Idle) {
                    return state;
                }
                if (fallback == OnlineState.Missing) {
                    fallback = state;
                }
            }
            return fallback;
        }

        private bool _looks_at(PlayerStatus2 status, PlayerCategory category) {
            return _priority.Contains(category) || status.Category == category;
        }

        protected bool _is_online(PlayerStatus2 status, PlayerCategory category) {
            return _get_category_online_state(status, category) == OnlineState.Online;
        }

        /// <summary>
        /// LAN gives the LAN monitor's state; WAN is online while the web service lists the player;
        /// Transition is Updating while the player switches mode; Cloud and ZennoLixCare follow the
        /// cloud and virtual device reports, with an unknown cloud report read as Validating.
        /// Categories without a channel of their own are Missing.
        /// </summary>
        private static OnlineState _get_category_online_state(PlayerStatus2 status, PlayerCategory category) {
            switch (category) {
                case PlayerCategory.LAN:
                    return (null == status.LanStatus) ? OnlineState.Missing : status.LanStatus.OnlineState;

                case PlayerCategory.WAN:
                    return (null == status.WanStatus) ? OnlineState.Missing : OnlineState.Online;

                case PlayerCategory.Transition:
                    return (status.Category == PlayerCategory.Transition) ? OnlineState.Updating : OnlineState.Missing;

                case PlayerCategory.Cloud:
                    if (null == status.CloudStatus) {
                        return OnlineState.Missing;
                    }
                    switch (status.CloudStatus.OnlineStatus) {
                        case CloudPlayerOnlineStatus.Online:
                            return OnlineState.Online;
                        case CloudPlayerOnlineStatus.Unknown:
                            return OnlineState.Validating;
                        default:
                            return OnlineState.Missing;
                    }

                case PlayerCategory.ZennoLixCare:
                    return (null != status.VirtualDeviceStatus && status.VirtualDeviceStatus.OnlineStatus == VirtualDeviceOnlineStatus.Online) ?
                        OnlineState.Online : OnlineState.Missing;

                default:
                    return OnlineState.Missing;
            }
        }

        #endregion

        #region JobState

        /// <summary>
        /// A mode switch in progress (Transition) is Executing, or Failed once it faulted; else the
        /// LAN job is reported when LAN is looked at; else, for a player bound to cloud content, its
        /// download of that content.
        /// </summary>
        protected virtual JobState _get_job_state(PlayerStatus2 status) {
            if (status.Category == PlayerCategory.Transition) {
                return status.TranStatus.IsFault ? JobState.Failed : JobState.Executing;
            }
            if (_looks_at(status, PlayerCategory.LAN) && null != status.LanStatus) {
                return status.LanStatus.JobState;
            }
            if (null != CloudContent && null != status.CloudStatus) {
                switch (status.CloudStatus.ContentStatus) {
                    case CloudPlayerContentStatus.Downloading:
                        return JobState.Executing;
                    case CloudPlayerContentStatus.Normal:
                        return JobState.Completed;
                    case CloudPlayerContentStatus.Error:
                        return JobState.Failed;
                }
            }
            return JobState.None;
        }

        /// <summary>
        /// Percent, from the same source as the job state.
        /// </summary>
        protected virtual int _get_job_progress(PlayerStatus2 status) {
            if (status.Category == PlayerCategory.Transition) {
                return status.TranStatus.Percentage;
            }
            if (_looks_at(status, PlayerCategory.LAN) && null != status.LanStatus) {
                return status.LanStatus.JobProgress;
            }
            return 0;
        }

        #endregion

        #region ContentState

        /// <summary>
        /// Only a player bound to cloud content has a content state to show.
        /// </summary>
        protected virtual bool _get_is_show_content_status(PlayerStatus2 status) {
            return null != CloudContent;
        }

        /// <summary>
        /// The content is usable while it downloads or once complete, and damaged when the download
        /// failed.
        /// </summary>
        protected virtual ContentState _get_content_status(PlayerStatus2 status) {
            if (null == CloudContent || null == status.CloudStatus) {
                return ContentState.Unknown;
            }
            switch (status.CloudStatus.ContentStatus) {
                case CloudPlayerContentStatus.Downloading:
                case CloudPlayerContentStatus.Normal:
                    return ContentState.Normal;
                case CloudPlayerContentStatus.Error:
                    return ContentState.Warning;
                default:
                    return ContentState.Unknown;
            }
        }

        #endregion
    }
}
