/*
 * Builds a Schedule in memory with one weekday time slot, one child and one internal play item. It
 * writes the schedule with SaveFile and reads it into a new Schedule with LoadFile. The test then
 * checks that each value it set comes back after the round trip.
 */
using System;
using System.IO;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Panda.Task;

namespace mgrlib.Tests.Panda
{
    public class ScheduleTests
    {
        [Fact]
        public void SaveFile_LoadFile_KeepsSlotsChannelsAndItems()
        {
            var schedule = new Schedule();
            schedule.SetMetaValue("_shceduleMode", "weekly");
            // The end "24:00:00" reads back as one full day. "MON-FRI" reads back as seven day
            // flags starting at Sunday.
            TimeSlot slot = schedule.TimeslotPool.NewTimeslot("08:00:00", "24:00:00", "MON-FRI");
            slot.Mode = TimeSlotMode.GpioOnceInterruptible;
            TimeslotChild child = slot.NewChild();
            // Combined flags must come back whole, not only the first one.
            child.BeginGpio = ChannelBeginType.GPI0 | ChannelBeginType.A;
            child.BeginDefault = false;
            var item = (InternalPlayitem)child.Playlist.AddPlayitem(PlayitemType.Internal);
            item.Duration = 30;

            // GetTempFileName creates the file, so finally deletes it whether or not the asserts
            // pass.
            string path = Path.GetTempFileName();
            try
            {
                Assert.True(schedule.SaveFile(path, 2));
                var loaded = new Schedule();
                Assert.True(loaded.LoadFile(path));

                Assert.Equal("weekly", loaded.GetMetaValue("_shceduleMode"));
                TimeSlot slot2 = Assert.Single(loaded.TimeslotPool.TimeslotList);
                Assert.Equal(new TimeSpan(8, 0, 0), slot2.StartTime);
                Assert.Equal(TimeSpan.FromDays(1), slot2.EndTime);
                Assert.Equal(new[] { false, true, true, true, true, true, false }, slot2.GetDays());
                Assert.Equal(TimeSlotMode.GpioOnceInterruptible, slot2.Mode);
                TimeslotChild child2 = Assert.Single(slot2.ChildsCopy);
                Assert.Equal(ChannelBeginType.GPI0 | ChannelBeginType.A, child2.BeginGpio);
                Assert.False(child2.BeginDefault);
                var item2 = Assert.IsType<InternalPlayitem>(Assert.Single(child2.Playlist.PlayitemsCopy));
                // InternalPlayitemType was never set above, yet VideOff is expected after loading.
                Assert.Equal(InternalPlayitemType.VideOff, item2.InternalPlayitemType);
                Assert.Equal(30, item2.Duration);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
