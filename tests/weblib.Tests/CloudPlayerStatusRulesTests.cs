/*
 * Exercises private rules of CloudPlayerManager through reflection on the object from GetInstance.
 * It covers the online status from heartbeat age and the content status from assigned versus
 * current content and the age of the assignment. It also checks how an unchanged poll updates a
 * stored status. Player measures every time back from one fixed server time, so each case depends
 * only on the ages it is given.
 */
using System;
using System.Reflection;
using Xunit;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;

namespace weblib.Tests
{
    /// <summary>
    /// The rules CloudPlayerManager applies to each polled player record.
    /// </summary>
    public class CloudPlayerStatusRulesTests
    {
        /// <summary>
        /// A fixed clock keeps the results the same whenever the test runs.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        private static T Rule<T>(string name, CloudPlayerInfo info)
        {
            // GetMethod returns null if no private instance method has this name, so a rename
            // makes the Invoke call fail.
            var method = typeof(CloudPlayerManager).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (T)method.Invoke(CloudPlayerManager.GetInstance(), new object[] { info });
        }

        private static CloudPlayerInfo Player(TimeSpan heartbeatAge, string assigned, string current, TimeSpan assignedAge)
        {
            return new CloudPlayerInfo()
            {
                PlayerID = Guid.NewGuid(),
                ServerID = Guid.NewGuid(),
                ServerTime = Now,
                Heartbeat = Now - heartbeatAge,
                AssignedContentID = assigned.Split('/')[0],
                ContentAssigned = assigned,
                ContentCurrent = current,
                ContentAssignedTime = Now - assignedAge,
            };
        }

        [Theory]
        [InlineData(300, CloudPlayerOnlineStatus.Online)]
        [InlineData(301, CloudPlayerOnlineStatus.Offline)]
        public void OnlineWhileHeartbeatIsAtMostFiveMinutesOldOnServerClock(int ageSeconds, CloudPlayerOnlineStatus expected)
        {
            var info = Player(TimeSpan.FromSeconds(ageSeconds), "c1/index.smil-1", "c1/index.smil-1", TimeSpan.Zero);

            Assert.Equal(expected, Rule<CloudPlayerOnlineStatus>("_get_online_status", info));
        }

        [Theory]
        [InlineData("c1/index.smil-2", 1, CloudPlayerContentStatus.Normal)]
        [InlineData("c1/index.smil-1", 11, CloudPlayerContentStatus.Downloading)]
        [InlineData("c1/index.smil-1", 13, CloudPlayerContentStatus.Error)]
        public void ContentIsDownloadingUntilItMatchesOrTwelveHoursPass(string current, int assignedHoursAgo, CloudPlayerContentStatus expected)
        {
            var info = Player(TimeSpan.Zero, "c1/index.smil-2", current, TimeSpan.FromHours(assignedHoursAgo));

            Assert.Equal(expected, Rule<CloudPlayerContentStatus>("_get_content_status", info));
        }

        [Fact]
        public void AnUnchangedPollRefreshesTheStoredMonitorTime()
        {
            var manager = CloudPlayerManager.GetInstance();
            var info = Player(TimeSpan.Zero, "c1/index.smil-1", "c1/index.smil-1", TimeSpan.Zero);
            // Invoke writes out parameters back into this array, so after the call added[2] holds
            // the status the method created.
            object[] added = { info, Now, null };
            typeof(CloudPlayerManager).GetMethod("_add_status_by_playerInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, added);
            try
            {
                // The poll ten minutes later finds nothing changed: a server failure after it is
                // measured from this poll, not from the first one.
                typeof(CloudPlayerManager).GetMethod("_update_status_by_playerInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { info, Now.AddMinutes(10), null });
                Assert.Equal(Now.AddMinutes(10), ((CloudPlayerStatus)added[2]).LastMonitorTime);
            }
            finally
            {
                // The player is removed from the manager's private map so the manager keeps no
                // test record for later tests.
                var map = (System.Collections.Concurrent.ConcurrentDictionary<Guid, CloudPlayerStatus>)typeof(CloudPlayerManager).GetField("_mapPlayerStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                map.TryRemove(info.PlayerID, out _);
            }
        }
    }
}
