/*
 * Drives protected parts of PlaylistBaseTranslator through the Probe subclass and checks the SMIL
 * they produce with SmilDocumentTests.Write. Slot builds the time slot structure, and Triggers
 * registers a GPIO name and then appends the gpio, audience and light-off elements in that order.
 * Body returns the body's top par, so each test inspects only what its probe added. The ticker
 * test goes through PlayitemTranslatorManager.Translate instead, with the playloop item count as
 * the varying input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace signlib.Tests.Translator
{
    /// <summary>
    /// The parts of PlaylistBaseTranslator and the play item translators that build SMIL without
    /// WPF types: time slots, GPIO and audience triggers, and the ticker.
    /// </summary>
    public class TranslatorTests
    {
        private sealed class Probe : PlaylistBaseTranslator
        {
            /// <summary>
            /// Built on default TranslateParams; these tests need no source playlist.
            /// </summary>
            public Probe() : base(new TranslateParams()) { }

            protected override bool _translate(out string errorMessage)
            {
                errorMessage = string.Empty;
                return false;
            }

            public XElement Body()
            {
                return SmilDocumentTests.Write(SMIL).Element("body").Element("par");
            }

            public void Slot(TimeSlotSetting timeslot) { _create_smil_element_by_timeslot(timeslot); }

            public void Triggers(string gpio)
            {
                // The name is added before the appends, and the gpio seq written below carries it
                // as its id.
                _activeGPIO.Add(gpio);
                _append_gpio_element();
                _append_audience_element();
                _append_lightoff_element();
            }
        }

        /// <summary>
        /// A new probe per call, so the body holds only this one slot.
        /// </summary>
        private static XElement Wallclock(TimeSlotSetting timeslot)
        {
            var probe = new Probe();
            probe.Slot(timeslot);
            return probe.Body();
        }

        [Fact]
        public void TimeSlot_WallclockFollowsTheSlotMode_AndOvernightSlotsEndNextDay()
        {
            // Monday and Saturday from 22:00 to 06:00, so each slot ends on the following day.
            var weekly = new TimeSlotSetting()
            {
                Mode = TimeSlotMode.Weekly,
                DayOfWeek = new List<DayOfWeek>() { DayOfWeek.Monday, DayOfWeek.Saturday },
                ActTimes = new struActTimes(false, new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0))
            };
            XElement body = Wallclock(weekly);
            XElement period = body.Elements("seq").Last();
            // One repeating weekly wallclock per chosen day: Monday is w1 and Saturday w6.
            Assert.Equal("wallclock(R/2007-01-01+w1T22:00:00/P1W);wallclock(R/2007-01-01+w6T22:00:00/P1W)", (string)period.Attribute("begin"));
            // The 06:00 end is earlier than the 22:00 start, so each end moves one day on: w2 and
            // w7.
            Assert.Equal("wallclock(R/2007-01-01+w2T06:00:00/P1W);wallclock(R/2007-01-01+w7T06:00:00/P1W)", (string)period.Attribute("end"));

            // The slot's par starts at each end of the 0.1 s tick and stops with the period.
            XElement tick = period.Element("seq").Element("seq");
            // The tick inside the period lasts 0.1 s.
            Assert.Equal("0.1", (string)tick.Attribute("dur"));
            // The slot's par sits in the first priorityClass of the excl inside the first seq that
            // has one.
            XElement slot = body.Elements("seq").First(s => s.Element("excl") != null).Element("excl").Element("priorityClass").Element("par");
            // The par begins on the tick's endEvent and ends on the period's endEvent.
            Assert.Equal((string)tick.Attribute(SmilDocumentTests.XmlNs + "id") + ".endEvent", (string)slot.Attribute("begin"));
            Assert.Equal((string)period.Attribute(SmilDocumentTests.XmlNs + "id") + ".endEvent", (string)slot.Attribute("end"));

            var monthly = new TimeSlotSetting()
            {
                Mode = TimeSlotMode.Monthly,
                DayOfMonth = new List<int>() { 31 },
                ActTimes = new struActTimes(false, new TimeSpan(23, 0, 0), new TimeSpan(1, 0, 0))
            };
            // Day 31 from 23:00 to 01:00 runs past midnight.
            period = Wallclock(monthly).Elements("seq").Last();
            // The begin repeats monthly on day 31 at 23:00.
            Assert.Equal("wallclock(R/2007-01-31T23:00:00/P1M)", (string)period.Attribute("begin"));
            // The end falls on day 1 at 01:00, since one day after day 31 wraps to day 1.
            Assert.Equal("wallclock(R/2007-01-01T01:00:00/P1M)", (string)period.Attribute("end"));

            // Two dates with the whole-day flag set; the given times are zero.
            var days = new TimeSlotSetting()
            {
                Mode = TimeSlotMode.SpecificDay,
                ActDates = new struActDates(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2)),
                ActTimes = new struActTimes(true, TimeSpan.Zero, TimeSpan.Zero)
            };
            period = Wallclock(days).Elements("seq").Last();
            // Each date gets its own wallclock with no repeat, starting at 00:00:00.
            Assert.Equal("wallclock(2024-03-01T00:00:00);wallclock(2024-03-02T00:00:00)", (string)period.Attribute("begin"));
            // Each date ends at 23:59:59 of the same day.
            Assert.Equal("wallclock(2024-03-01T23:59:59);wallclock(2024-03-02T23:59:59)", (string)period.Attribute("end"));
        }

        [Fact]
        public void ActiveGpio_StartsOnItsKeys_AndTurnsTheButtonLightsOff()
        {
            var probe = new Probe();
            probe.Triggers("gpio1");
            XElement body = probe.Body();

            // The gpio seq is inside the body's first par.
            XElement gpio = body.Element("par").Element("seq");
            Assert.Equal("gpio1", (string)gpio.Attribute(SmilDocumentTests.XmlNs + "id"));
            // It starts on either access key, B or GPI1, and lasts 0.01 s.
            Assert.Equal("accesskey(B);accesskey(GPI1)", (string)gpio.Attribute("begin"));
            Assert.Equal("0.01", (string)gpio.Attribute("dur"));

            XElement lightOff = body.Element("seq");
            // The light-off seq starts when the gpio seq begins.
            Assert.Equal("gpio1.beginEvent", (string)lightOff.Attribute("begin"));
            Assert.Equal("adapi:lightControl", (string)lightOff.Element("ref").Attribute("src"));
            // It sends lightControl with touchButton set to off.
            Assert.Equal("touchButton off", (string)lightOff.Element("ref").Element("param").Attribute("name") + " " + (string)lightOff.Element("ref").Element("param").Attribute("value"));

            XElement audience = body.Element("excl").Element("priorityClass").Element("seq");
            Assert.Equal("audience", (string)audience.Attribute(SmilDocumentTests.XmlNs + "id"));
            // The audience seq, in a priorityClass of the excl, starts on the AUDIENCE key.
            Assert.Equal("accesskey(AUDIENCE)", (string)audience.Attribute("begin"));
        }

        [Fact]
        public void Ticker_RunsIndefinitelyOnlyWhenAloneInItsPlayloop()
        {
            string text = Path.GetTempFileName();
            try
            {
                // Written as Notepad's "Unicode" (UTF-16 with its byte order mark).
                File.WriteAllText(text, "First line\r\n\r\n  Second line  \n", Encoding.Unicode);
                // A crawl scrolling left over text with a blank line and padded spaces.
                var ticker = new TickerPlayitem() { FilePath = text, Effect = ZennoLix.Panda.Task.TextEffect.Crawl, Direction = ScrollDirection.Left };

                // itemCount is the number of items in the playloop; a ticker gives exactly one
                // media item, whose SMIL is returned.
                Smil_Media_Base Translate(int itemCount) => PlayitemTranslatorManager.Translate(ticker, new Rectangle(0, 0, 800, 100), "zone",
                    path => Path.GetFileName(path), itemCount, TemplateSpecialType.None, false).MediaItems.Single().MediaSmil;

                // Alone in its playloop the ticker runs indefinitely.
                Assert.Equal("indefinite", Translate(1).DurationText);
                Smil_Media_Base shared = Translate(2);
                // Sharing the playloop with another item, it runs for 30.
                Assert.Equal("30", shared.DurationText);

                var parameters = shared.Parameters.ToDictionary(p => p.Name, p => p.Value);
                // A crawl runs as one line, against the writing direction.
                Assert.Equal("First line Second line", parameters["lines"]);
                // Direction Left is written as "scrollleft".
                Assert.Equal("scrollleft", parameters["direction"]);
                Assert.Equal("false", parameters["setCrawlDuration"]);
                Assert.Equal("ltr", parameters["WritingDirection"]);
                // These values come from the ticker's unset colour and text settings.
                Assert.Equal("rgba(0,0,0,0.5)", parameters["color"]);
                Assert.Equal("#FFFFFF", parameters["foreColor"]);
                // The ticker plays as a widget.
                Assert.Equal("application/widget", shared.MediaType);
            }
            finally
            {
                // Deletes the temporary text file even when an assertion fails.
                File.Delete(text);
            }
        }
    }
}
