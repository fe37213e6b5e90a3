/*
 * Maps a player's reported status to online, job and content states for a player tied to a cloud
 * playlist item. ZennoLixCare is the only category passed to the base priority logic. Each
 * override prefers the cloud data: the server record chosen by the stored content's ServerID, or
 * the player's own CloudStatus. It falls back to the base when that data is absent.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib.CloudServer;

namespace ZennoLix.Sign.UI.Utility {
    public class AssociatedToCloudPlaylistStrategy : CustomPriorityStrategy {
        static readonly PlayerCategory[] ONLINE_STATUS_PRIORITY = new PlayerCategory[] { PlayerCategory.ZennoLixCare };

        static readonly PlayerCategory[] CONTENT_STATUS_PRIORITY = new PlayerCategory[] { PlayerCategory.Cloud };

        /// <summary>
        /// The stored content drives the cloud branches of the online, job and progress overrides.
        /// When it is null those three defer to the base, while the content-status overrides still
        /// run their own logic.
        /// </summary>
        public AssociatedToCloudPlaylistStrategy(CloudContentInfo contentInfo) : base(ONLINE_STATUS_PRIORITY) {
            CloudContent = contentInfo;
        }

        #region OnlineState

        protected override OnlineState _get_online_state(PlayerStatus2 status) {
            // If the player reports no cloud status yet, the server's authority decides: Unknown
            // or Authorized shows Validating and Forbidden shows Missing. Any other authority or no
            // server status falls through to the base.
            if ((null != CloudContent) && (null == status.CloudStatus)) {
                // The lookup uses the content's ServerID, not any server ID reported by the
                // player, because the player has no cloud status yet.
                var cloudStatus = Weblib.CloudServerManager.GetInstance().GetCloudServerStatus(CloudContent.ServerID);
                if (null != cloudStatus) {
                    switch (cloudStatus.AuthorityStatus) {
                        case AuthorityStatus.Unknown:
                        case AuthorityStatus.Authorized:
                            return OnlineState.Validating;
                        case AuthorityStatus.Forbidden:
                            return OnlineState.Missing;
                    }
                }
            }

            return base._get_online_state(status);
        }

        #endregion

        #region JobState

        /// <summary>
        /// Cloud-specific job state applies only when content is set and the player is online in
        /// the Cloud category. Within it, a player whose cloud status is missing or not Online gets
        /// None. A player on another server or with another content ID stays Executing. Otherwise
        /// the content status decides.
        /// </summary>
        protected override JobState _get_job_state(PlayerStatus2 status) {
            if ((null != CloudContent) && _is_online(status, PlayerCategory.Cloud)) {
                var cloudStatus = status.CloudStatus;
                if ((null != cloudStatus) && (cloudStatus.OnlineStatus == Weblib.CloudPlayerOnlineStatus.Online)) {
                    // Content IDs are compared ignoring case, so "abc" and "ABC" match and the
                    // check moves on to the content status.
                    if ((cloudStatus.ServerID != CloudContent.ServerID) ||
                        (0 != string.Compare(cloudStatus.AssignedContentID, CloudContent.ContentZennoLixId, true))) {
                        return JobState.Executing;
                    }

                    switch (cloudStatus.ContentStatus) {
                        case Weblib.CloudPlayerContentStatus.Downloading:
                            return JobState.Executing;

                        case Weblib.CloudPlayerContentStatus.Error:
                            return JobState.Failed;

                        case Weblib.CloudPlayerContentStatus.Normal:
                            return JobState.Completed;
                    }
                }
                // Reached when cloud status is missing or offline, or when its content status is
                // none of the three mapped values.
                return JobState.None;
            }
            return base._get_job_state(status);
        }

        /// <summary>
        /// Progress is coarse. Under the same cloud-online conditions as the job state it is 50
        /// while JobStatus is Executing and 0 otherwise. JobStatus is read from the object, not
        /// derived from the status argument.
        /// </summary>
        protected override int _get_job_progress(PlayerStatus2 status) {
            if ((null != CloudContent) &&
                _is_online(status, PlayerCategory.Cloud) &&
                (null != status.CloudStatus) &&
                (status.CloudStatus.OnlineStatus == Weblib.CloudPlayerOnlineStatus.Online)) {
                if (JobStatus != JobState.Executing) {
                    return 0;
                }

                return 50;
            }
            return base._get_job_progress(status);
        }

        #endregion

        #region ContentState

        /// <summary>
        /// Content status is shown for every player under this strategy, whatever its status.
        /// </summary>
        protected override bool _get_is_show_content_status(PlayerStatus2 status) {
            return true;
        }

        /// <summary>
        /// Check order matters. A missing cloud status gives Unknown before the online check, so a
        /// player with no cloud data is never reported as Error here.
        /// </summary>
        protected override ContentState _get_content_status(PlayerStatus2 status) {
            if (null == status.CloudStatus) {
                return ContentState.Unknown;
            }

            if (!_is_online(status, PlayerCategory.Cloud)) {
                return ContentState.Error;
            }

            // Downloading still counts as Normal, and Error gives only a Warning.
            switch (status.CloudStatus.ContentStatus) {
                case Weblib.CloudPlayerContentStatus.Downloading:
                case Weblib.CloudPlayerContentStatus.Normal:
                    return ContentState.Normal;

                case Weblib.CloudPlayerContentStatus.Error:
                    return ContentState.Warning;
            }

            // Content statuses other than Downloading, Normal and Error map to Unknown.
            return ContentState.Unknown;
        }

        #endregion
    }
}
