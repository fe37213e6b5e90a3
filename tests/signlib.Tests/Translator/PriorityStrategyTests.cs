using System;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;

namespace signlib.Tests.Translator
{
    /// <summary>
    /// What a player row shows, as the strategies work it out from the player's status.
    /// </summary>
    public class PriorityStrategyTests
    {
        private static PlayerStatus2 LanPlayer(OnlineState state)
        {
            var id = Guid.NewGuid();
            return new PlayerStatus2(id) { Category = PlayerCategory.LAN, LanStatus = new LANPlayerStatus(id) { OnlineState = state } };
        }

        /// <summary>
        /// A cloud player's report; weblib sets these from the bucket, so the test sets them the
        /// same way through their non-public setters.
        /// </summary>
        private static CloudPlayerStatus CloudReport(Guid server, string content, CloudPlayerOnlineStatus online, CloudPlayerContentStatus state)
        {
            var report = new CloudPlayerStatus();
            typeof(CloudPlayerStatus).GetProperty("ServerID").SetValue(report, server);
            typeof(CloudPlayerStatus).GetProperty("AssignedContentID").SetValue(report, content);
            typeof(CloudPlayerStatus).GetProperty("OnlineStatus").SetValue(report, online);
            typeof(CloudPlayerStatus).GetProperty("ContentStatus").SetValue(report, state);
            return report;
        }

        [Fact]
        public void CloudStrategy_FollowsTheDownloadOfItsOwnContent()
        {
            var server = Guid.NewGuid();
            var status = new PlayerStatus2(Guid.NewGuid()) { Category = PlayerCategory.Cloud };
            var row = new Device(status) { StatusStrategy = new AssociatedToCloudPlaylistStrategy(new CloudContentInfo(server, "plst-1")) };

            // Still playing other content: the assignment is under way.
            status.CloudStatus = CloudReport(server, "other", CloudPlayerOnlineStatus.Online, CloudPlayerContentStatus.Normal);
            Assert.Equal(JobState.Executing, row.JobStatus);
            Assert.Equal(50, row.JobProgress);
            Assert.Equal(OnlineState.Online, row.OnlineStatus);

            status.CloudStatus = CloudReport(server, "PLST-1", CloudPlayerOnlineStatus.Online, CloudPlayerContentStatus.Normal);
            Assert.Equal(JobState.Completed, row.JobStatus);
            Assert.Equal(0, row.JobProgress);
            Assert.True(row.IsShowContentStatus);
            Assert.Equal(ContentState.Normal, row.ContentStatus);

            status.CloudStatus = CloudReport(server, "plst-1", CloudPlayerOnlineStatus.Online, CloudPlayerContentStatus.Error);
            Assert.Equal(JobState.Failed, row.JobStatus);
            Assert.Equal(ContentState.Warning, row.ContentStatus);

            // An offline player's content cannot be trusted.
            status.CloudStatus = CloudReport(server, "plst-1", CloudPlayerOnlineStatus.Offline, CloudPlayerContentStatus.Normal);
            Assert.Equal(ContentState.Error, row.ContentStatus);
            Assert.Equal(OnlineState.Missing, row.OnlineStatus);
        }

        [Fact]
        public void LocalStrategies_TakeTheFirstReachableCategory()
        {
            var status = LanPlayer(OnlineState.Missing);
            var row = new Device(status) { StatusStrategy = new NotAssociatedToPlaylistStrategy(), ShowWorkingStatus = true };

            // Known to the LAN monitor but not answering, and reachable nowhere else: offline.
            Assert.Equal(OnlineState.Missing, row.OnlineStatus);
            Assert.True(row.IsOffline);

            // A mode switch in progress outranks the missing LAN state; a fault fails its job.
            status.Category = PlayerCategory.Transition;
            row.UpdateDeviceStatus(status);
            Assert.Equal(OnlineState.Updating, row.OnlineStatus);
            Assert.Equal(JobState.Executing, row.JobStatus);
            status.TranStatus.IsFault = true;
            Assert.True(row.IsErrorOccured);

            // A refused password asks for a new one and blocks a retry.
            status = LanPlayer(OnlineState.InvalidPassword);
            row.UpdateDeviceStatus(status);
            Assert.True(row.IsShowEnterPassword);
            Assert.True(row.IsErrorOccured);

            // The LAN job shows while it runs.
            status = LanPlayer(OnlineState.Online);
            status.LanStatus.JobState = JobState.Executing;
            status.LanStatus.JobProgress = 40;
            row.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
            row.UpdateDeviceStatus(status);
            Assert.Equal(OnlineState.Online, row.OnlineStatus);
            Assert.True(row.ShowProgressBar);
            Assert.Equal(40, row.JobProgress);

            // Categories a player is never in (as the dialogs pass) fall back to its own one.
            var dialog = new CustomPriorityStrategy(new[] { PlayerCategory.AllDone, PlayerCategory.Failed }) { Status = status };
            Assert.Equal(OnlineState.Online, dialog.OnlineStatus);
            Assert.Equal(JobState.Executing, dialog.JobStatus);
            status.Category = PlayerCategory.Cloud;
            Assert.Equal(OnlineState.Missing, dialog.OnlineStatus);
            Assert.Equal(JobState.None, dialog.JobStatus);
        }
    }
}
