/*
 * Builds SmilInformation objects as the translators do and checks the XML they serialize to. Write
 * sends smil.Root through the library's XML serializer to a temporary file and loads it back, so
 * assertions see the written text. TranslatorTests reuse Write and XmlNs. The tests cover the
 * head, the nesting and timing of the body's containers, the prefetch loop tied to state data, and
 * the RS-232 metadata with the command that uses it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace signlib.Tests.Translator
{
    /// <summary>
    /// The SMIL document the translators fill, written the way they write index.smil.
    /// </summary>
    public class SmilDocumentTests
    {
        /// <summary>
        /// Ids are written as xml:id, so they are read through this namespace rather than by plain
        /// name.
        /// </summary>
        internal static readonly XNamespace XmlNs = XNamespace.Xml;

        /// <summary>
        /// The temporary file is deleted in finally, even when serializing or loading throws.
        /// </summary>
        internal static XElement Write(SmilInformation smil)
        {
            string path = Path.GetTempFileName();
            try
            {
                ZennoLix.Utility.Xml.SerializeToXml(smil.Root, path);
                return XDocument.Load(path).Root;
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The text form of Smil_Attr_Color. Its conversion from WPF's Color cannot be loaded under
        /// Mono, and a direct call would make Mono resolve it, so the string conversion is picked
        /// by reflection.
        /// </summary>
        internal static Smil_Attr_Color Color(string text)
        {
            // Scans the public static implicit conversions, which all share the name op_Implicit.
            foreach (var method in typeof(Smil_Attr_Color).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "op_Implicit"))
            {
                Type parameter;
                // Reading the parameter type of the conversion from a type that cannot load throws
                // FileNotFoundException, and that overload is skipped.
                try { parameter = method.GetParameters()[0].ParameterType; }
                catch (FileNotFoundException) { continue; }
                if (parameter == typeof(string))
                    return (Smil_Attr_Color)method.Invoke(null, new object[] { text });
            }
            // Reached only when no conversion from string exists.
            throw new MissingMethodException("Smil_Attr_Color", "op_Implicit(string)");
        }

        [Fact]
        public void Head_CarriesMetasLayoutStateAndTransitions()
        {
            var smil = new SmilInformation();
            // A refresh meta of 60 is written with content "60".
            smil.Root.Header.Add(Smil_Meta.CreateRefreshMeta(60));
            // The root layout's name is written as its xml:id.
            smil.Root.Header.Layout.RootLayout = new Smil_RootLayout("display:0", 1920, 1080);
            // Constructor values map to width, height, left and top: 960, 540, 0, 540 become
            // "960px", "540px", "0px", "540px".
            smil.Root.Header.Layout.Add(new Smil_Region(960, 540, 0, 540)
            {
                Id = "p.zone1",
                BackgroundColor = Color("transparent"),
                MediaAlign = Smil_MediaAlignType.Center,
                Fit = Smil_FitType.Meet,
                ZIndex = 3,
                SoundLevel = 80
            });
            // A region with only geometry set writes just those four attributes.
            smil.Root.Header.Layout.Add(new Smil_Region(1, 1, 1919, 1079));
            // The right-to-left bar wipe is written as barWipe, leftToRight and direction reverse.
            smil.Root.Header.Add(Smil_Transition.CreateBarwipeRLTransition(1, System.Drawing.Color.Black));
            // The first MediaID key is written as the url1 element under state data.
            smil.Root.Header.State.Data.Add(smil.MediaID, "media/a.jpg");

            XElement head = Write(smil).Element("head");

            Assert.Equal("60", (string)head.Element("meta").Attribute("content"));
            Assert.Equal("display:0", (string)head.Element("layout").Element("root-layout").Attribute(XmlNs + "id"));
            var zone = head.Element("layout").Elements("region").First();
            // Pixel values get "px", the sound level gets "%", and the colour text is kept as
            // given.
            Assert.Equal(new[] { "p.zone1", "960px", "540px", "0px", "540px", "meet", "3", "center", "80%", "transparent" },
                new[] { "id", "width", "height", "left", "top", "fit", "z-index", "mediaAlign", "soundLevel", "backgroundColor" }
                    .Select(n => (string)(n == "id" ? zone.Attribute(XmlNs + n) : zone.Attribute(n))));
            // Unset values leave their attributes out.
            Assert.Equal(4, head.Element("layout").Elements("region").Last().Attributes().Count());
            var wipe = head.Element("transition");
            Assert.Equal("barWipe/leftToRight/reverse", (string)wipe.Attribute("type") + "/" + (string)wipe.Attribute("subtype") + "/" + (string)wipe.Attribute("direction"));
            Assert.Equal("media/a.jpg", (string)head.Element("state").Element("data").Element("url1"));
        }

        [Fact]
        public void Body_NestsTheContainersAndWritesTiming()
        {
            var smil = new SmilInformation();
            // Arguments set higher, lower and peers in that order, written as "stop", "never",
            // "stop".
            var slot = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop, Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);
            smil.ExclRoot.Add(slot);
            var par = new Smil_TimeContainer_Par() { Restart = Smil_RestartType.WhenNotActive };
            // Begin items are joined with a semicolon: the end event becomes "tick.endEvent" and
            // the access key "accesskey(A)".
            par.Begin.Add(new Smil_TimingItem_Event("tick", Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
            par.Begin.Add(new Smil_TimingItem_AccessKey("A"));
            // "{url1}" refers to the state data entry, and Duration 10 is written as dur "10".
            par.Add(new Smil_Media_Image() { Source = "{url1}", Duration = 10, TransitionInId = "fadein_transition" });
            // Screen off becomes a ref to adapi:blankScreen with the given indefinite duration.
            par.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff(Smil_DurationType.Indefinite));
            slot.Add(par);
            // Added after the slot, so the default class is the second priorityClass.
            smil.ExclRoot.Add(Smil_TimeContainer_PriorityClass.CreateDefaultPriorityInExclElemenet());

            XElement root = Write(smil).Element("body").Element("par");
            XElement excl = root.Elements("seq").Last().Element("excl");

            // The excl repeats indefinitely.
            Assert.Equal("indefinite", (string)excl.Attribute("repeatCount"));
            var classes = excl.Elements("priorityClass").ToList();
            Assert.Equal("stop never stop", string.Join(" ", new[] { "higher", "lower", "peers" }.Select(a => (string)classes[0].Attribute(a))));
            Assert.Equal("tick.endEvent;accesskey(A)", (string)classes[0].Element("par").Attribute("begin"));
            Assert.Equal("whenNotActive", (string)classes[0].Element("par").Attribute("restart"));
            Assert.Equal("10", (string)classes[0].Element("par").Element("img").Attribute("dur"));
            Assert.Equal("adapi:blankScreen indefinite", (string)classes[0].Element("par").Element("ref").Attribute("src") + " " + (string)classes[0].Element("par").Element("ref").Attribute("dur"));
            // The lowest class keeps the excl busy with an endless seq that a slot stops.
            Assert.Equal("stop", (string)classes[1].Attribute("higher"));
            // The seq of the default class has dur "indefinite" and begin "0".
            Assert.Equal("indefinite 0", (string)classes[1].Element("seq").Attribute("dur") + " " + (string)classes[1].Element("seq").Attribute("begin"));
        }

        [Fact]
        public void Prefetch_RefersToStateDataAndSkipsCachedFiles()
        {
            var smil = new SmilInformation();
            // MediaID and MediaUsageID follow MediaCount: the first pass uses url1 and {url1}, the
            // second url2 and {url2}.
            for (int i = 0; i < 2; i++)
            {
                smil.Root.Header.State.Data.Add(smil.MediaID, "media/f" + i + ".mp4");
                smil.Prefetch.Add(new Smil_Prefetch()
                {
                    Source = smil.MediaUsageID,
                    Condition = SmilHelper.CreateSmilCacheCondition(false, SmilCacheConditionType.All, new[] { smil.MediaUsageID })
                });
                // Without the increment both passes would reuse the same key and reference.
                smil.MediaCount++;
            }

            XElement doc = Write(smil);
            // Prefetches live in the only par whose repeatCount is indefinite.
            XElement loop = doc.Element("body").Element("par").Elements("par").Single(p => (string)p.Attribute("repeatCount") == "indefinite");
            var prefetches = loop.Elements("seq").Last().Elements("prefetch").ToList();

            // The first seq of the loop has dur "300"; the prefetches are in the last seq.
            Assert.Equal("300", (string)loop.Elements("seq").First().Attribute("dur"));
            Assert.Equal(new[] { "{url1}", "{url2}" }, prefetches.Select(p => (string)p.Attribute("src")));
            // With false and All, a single reference gives not(smil-cache('{url2}')), so a file is
            // fetched only while it is not cached.
            Assert.Equal("not(smil-cache('{url2}'))", (string)prefetches[1].Attribute("expr"));
            Assert.Equal(new[] { "url1", "url2" }, doc.Element("head").Element("state").Element("data").Elements().Select(e => e.Name.LocalName));
            // With true and AnyOneOfAll the references are joined with "or" and not negated.
            Assert.Equal("smil-cache('{url1}') or smil-cache('{url2}')",
                SmilHelper.CreateSmilCacheCondition(true, SmilCacheConditionType.AnyOneOfAll, new[] { "{url1}", "{url2}" }));
        }

        [Fact]
        public void Metadata_ListsTheSerialCommands()
        {
            var smil = new SmilInformation();
            smil.Root.Header.Metadata = new Smil_Metadata();
            smil.Root.Header.Metadata.X_RS232 = new Smil_RS232()
            {
                DefaultBaudrate = RS232_BaudRate.Rate_9600,
                DefaultRepeatCout = RS232Protocol.DEFAULT_REPEAT_COUNT,
                DefaultRepeatInterval = RS232Protocol.DEFAULT_REPEAT_INTERVAL
            };
            // Id, data, format, line ending, then a repeat count of 3 and an interval of 250 that
            // override the defaults for this control.
            smil.Root.Header.Metadata.X_RS232.Add(new Smil_RS232_Control("ScreenPower.Off", "AA 11", RS232_DataFormat.Binary, RS232_EOL.CR_AND_LF, 3, 250));
            // The command names the control by its id.
            smil.ParRoot.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand("ScreenPower.Off"));

            XElement doc = Write(smil);
            XElement rs232 = doc.Element("head").Element("metadata").Element("x-rs232");
            XElement control = rs232.Element("control");

            // Rate_9600 is written as "9600".
            Assert.Equal("9600 2 500", (string)rs232.Attribute("baudrate") + " " + (string)rs232.Attribute("repeatCount") + " " + (string)rs232.Attribute("repeatInterval"));
            Assert.Equal("ScreenPower.Off", (string)control.Attribute(XmlNs + "id"));
            // Binary becomes "binary" and CR_AND_LF becomes "CR+LF"; the data is the element's
            // text.
            Assert.Equal("binary CR+LF 3 250 AA 11", string.Join(" ", new[] { "dataFormat", "sendEOL", "repeatCount", "repeatInterval" }.Select(a => (string)control.Attribute(a))) + " " + control.Value);
            // The command is the first ref directly under the body's top par.
            XElement command = doc.Element("body").Element("par").Element("ref");
            Assert.Equal("adapi:x-rs232", (string)command.Attribute("src"));
            Assert.Equal("control=ScreenPower.Off", (string)command.Element("param").Attribute("name") + "=" + (string)command.Element("param").Attribute("value"));
        }
    }
}
