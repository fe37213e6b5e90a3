/*
 * Writes a playlist folder by hand in each config.xml layout, versions 1.0.0, 1.0.1 and 1.0.2, and
 * loads it through the PlaylistManager singleton. It checks that all three layouts yield the same
 * tree. Each run uses its own root under the fixture's data directory, with the playlist id as the
 * folder name. The folder holds a copy of FullScreen.tsk named after the presentation id, and a
 * config.xml built from Head plus version-specific time-slot markup. Checks shared by every
 * version come first; the closing switch covers what only the newer layouts carry, such as slide
 * ids and durations.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;

namespace signlib.Tests.Model
{
    /// <summary>
    /// Playlist folders written by older versions (config.xml 1.0.0 and 1.0.1) load into the same
    /// tree as the current 1.0.2 layout: time slot, slide, default activity holding the
    /// presentation.
    /// </summary>
    [Collection("signlib model")]
    public class ConfigVersionTests
    {
        private readonly ModelFixture _fx;

        public ConfigVersionTests(ModelFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// The placeholders take the version, the playlist id and a fresh updatedKey. The root
        /// element is closed only after the time slot has been appended.
        /// </summary>
        private const string Head =
            "<root><version>{0}</version><guid>{1}</guid><name><![CDATA[Old]]></name>" +
            "<updatedTime>2020-01-02T03:04:05.0000000</updatedTime><updatedKey>{2}</updatedKey><player></player>";

        /// <summary>
        /// The placeholder takes a mode element for 1.0.1 and later, and stays empty for 1.0.0.
        /// </summary>
        private const string TimeSetting =
            "<timesetting><alltimes>True</alltimes><begintime>00:00:00</begintime><endtime>01:00:00</endtime>{0}" +
            "<days>Sunday,Monday,Tuesday,Wednesday,Thursday,Friday,Saturday</days></timesetting>";

        [Theory]
        [InlineData("1.0.0")]
        [InlineData("1.0.1")]
        [InlineData("1.0.2")]
        public void OlderConfigVersions_LoadIntoTheCurrentTree(string version)
        {
            Guid playlistId = Guid.NewGuid(), presentationId = Guid.NewGuid(), slideId = Guid.NewGuid(), actId = Guid.NewGuid();
            string root = Path.Combine(_fx.DataDir, "old-" + version);
            string dir = Path.Combine(root, playlistId.ToString());
            Directory.CreateDirectory(dir);
            // The copy's file name is the id that config.xml gives in its presentation element.
            File.Copy(Path.Combine(Settings.GetInstance().SysTemplateDir, "FullScreen.tsk"), Path.Combine(dir, presentationId + ".tsk"));

            string xml = string.Format(Head, version, playlistId, Guid.NewGuid());
            switch (version)
            {
                case "1.0.0":
                    // One presentation per time slot; no isDefault, id or mode yet.
                    xml += "<timeslot name=\"Default\">" + string.Format(TimeSetting, "") +
                           "<presentation>" + presentationId + "</presentation></timeslot>";
                    break;
                case "1.0.1":
                    // 1.0.1 keeps the slide id and duration in a slidesetting element and puts the
                    // presentation directly in the slide, with no activity.
                    xml += "<timeslot><isDefault>True</isDefault><name>Default</name><id>" + Guid.NewGuid() + "</id>" +
                           string.Format(TimeSetting, "<mode>Weekly</mode>") +
                           "<content><slide><slidesetting><id>" + slideId + "</id><duration>20</duration></slidesetting>" +
                           "<presentation>" + presentationId + "</presentation></slide></content></timeslot>";
                    break;
                default:
                    // 1.0.2 gives the slide a default activity that holds the duration and
                    // presentation. It also adds an interactivity activity whose presentation is
                    // ScreenOff instead of an id.
                    xml += "<timeslot><isDefault>True</isDefault><name>Default</name><id>" + Guid.NewGuid() + "</id>" +
                           string.Format(TimeSetting, "<mode>Weekly</mode>") +
                           "<content><slide><id>" + slideId + "</id>" +
                           "<activity type=\"default\"><id>" + actId + "</id><duration>15</duration><presentation>" + presentationId + "</presentation></activity>" +
                           "<activity type=\"interactivity\"><id>" + Guid.NewGuid() + "</id><mode>AUDIENCE</mode><presentation>ScreenOff</presentation></activity>" +
                           "</slide></content></timeslot>";
                    break;
            }
            File.WriteAllText(Path.Combine(dir, "config.xml"), xml + "</root>");

            var manager = PlaylistManager.GetInstance();
            // Startup is pointed at this version's own root, which holds the folder written above.
            manager.Startup(Settings.GetInstance().PlaylistDir, root);
            var playlist = manager.GetCompletePlaylist(playlistId);
            Assert.NotNull(playlist);

            // Single fails unless the load produced exactly one time slot, and below, exactly one
            // slide.
            var slot = Component.GetComponentList<TimeSlotSetting>(playlist.Content).Single();
            Assert.True(slot.IsDefault);
            // 1.0.0 has no mode element yet still loads as Weekly and as the default slot.
            Assert.Equal(TimeSlotMode.Weekly, slot.Mode);
            var slide = Component.GetComponentList<SlideSetting>(slot.Content).Single();
            Assert.NotNull(slide.DefaultActivity);
            // In every layout, the presentation ends up as the content of the slide's default
            // activity.
            Assert.Equal(presentationId, ((Presentation)slide.DefaultActivity.Content).UUID);

            switch (version)
            {
                case "1.0.0":
                    // A 1.0.0 file has no duration, so the slide reports DUR_NONE.
                    Assert.Equal(DefaultActivitySetting.DUR_NONE, slide.Duration);
                    break;
                case "1.0.1":
                    Assert.Equal(slideId, slide.UUID);
                    Assert.Equal(20, slide.Duration);
                    break;
                default:
                    Assert.Equal(slideId, slide.UUID);
                    Assert.Equal(actId, slide.DefaultActivity.UUID);
                    // The slide's Duration comes from the default activity's duration element, 15
                    // here.
                    Assert.Equal(15, slide.Duration);
                    var audience = Component.GetComponentList<InteractivitySetting>(slide.Content).Single();
                    Assert.Equal(InteractivityMode.AUDIENCE, audience.Mode);
                    // The ScreenOff name loads as a presentation flagged IsScreenOff rather than
                    // as a presentation id.
                    Assert.True(((Presentation)audience.Content).IsScreenOff);
                    break;
            }
        }
    }
}
