/*
 * Covers the SMIL object model in both directions. The first test builds a document in code: a
 * head with two meta entries and a layout, and a body whose par holds a looping seq of a video
 * followed by a blank-screen item timed to the video's end. It serializes that document to a temp
 * file and checks the XML element by element and attribute by attribute. The second test
 * deserializes a layout fragment with XmlSerializer and checks the values each region keeps.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using W3C.Smil;
using Xunit;
using ZennoLix.Panda.Translator;
using AdapiSmil = ZennoLix.Adapi.Smil;

namespace mgrlib.Tests.W3C
{
    public class SmilSerializerTests
    {
        [Fact]
        public void SerializeToXml_WritesHeadLayoutAndTimedBody()
        {
            var smil = new Smil();
            smil.Header.Add(AdapiSmil.Meta.Refresh(60));
            // Expected as the second meta, after the refresh entry and in the order of the Add
            // calls, with name adapi:renderer.
            smil.Header.Add(AdapiSmil.Meta.Switch2V2());
            smil.Header.Layout = new Layout { RootLayout = new RootLayout(1920, 1080) { Id = "display:0" } };
            // Fractions are written as percentages: 0.5 comes out as width="50%".
            smil.Header.Layout.Add(new Region(0.5, 1.0, 0.0, 0.0) { Id = "r1", Fit = FitType.Meet });

            var par = new Par();
            smil.Body.Add(par);
            var seq = new Seq { RepeatCount = RepeatCount.Indefinite };
            par.Add(seq);
            var video = new Video { Source = "media/a.mp4", Region = "r1", Duration = (Duration)10 };
            video.Add(AdapiSmil.Parameter.CacheContorl(CacheControl.NoCache));
            seq.Add(video);
            // The predefined video-off item serializes as a ref whose src is adapi:blankScreen.
            MediaObject off = AdapiSmil.Element.VideoOff;
            off.Duration = Duration.Indefinite;
            // No id is set on the video, so the begin value is checked against whatever id the
            // serializer wrote for it, plus .endEvent.
            off.Begin.Add(new Event(video, SmilTimingEventType.End));
            seq.Add(off);
            par.Add(new Setvalue("isAbleToRestart", "1"));

            string path = Path.GetTempFileName();
            try
            {
                ZennoLix.Utility.Xml.SerializeToXml(smil, path);
                XElement root = XDocument.Load(path).Root;

                Assert.Equal("smil", root.Name.LocalName);
                var metas = root.Element("head").Elements("meta").ToList();
                Assert.Equal("refresh", (string)metas[0].Attribute("http-equiv"));
                Assert.Equal("60", (string)metas[0].Attribute("content"));
                Assert.Equal("adapi:renderer", (string)metas[1].Attribute("name"));
                XElement region = root.Element("head").Element("layout").Element("region");
                Assert.Equal("50%", (string)region.Attribute("width"));
                Assert.Equal("meet", (string)region.Attribute("fit"));

                XElement s = root.Element("body").Element("par").Element("seq");
                Assert.Equal("indefinite", (string)s.Attribute("repeatCount"));
                XElement v = s.Element("video");
                Assert.Equal("10", (string)v.Attribute("dur"));
                Assert.Equal("no-cache", (string)v.Element("param").Attribute("value"));
                XElement r = s.Element("ref");
                Assert.Equal("adapi:blankScreen", (string)r.Attribute("src"));
                Assert.Equal((string)v.Attribute("id") + ".endEvent", (string)r.Attribute("begin"));
                Assert.Equal("isAbleToRestart", (string)root.Element("body").Element("par").Element("setvalue").Attribute("ref"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Layout_ReadFromXml_KeepsEachRegionsAttributes()
        {
            const string xml = "<layout><region xml:id=\"r1\" width=\"50%\" height=\"100%\" left=\"0px\" top=\"0px\" soundLevel=\"40%\" backgroundColor=\"rgba(255,0,0,0.5)\"/>" +
                "<region xml:id=\"r2\" width=\"25%\" height=\"25%\" left=\"10px\" z-index=\"2\"/></layout>";

            // The root name is given explicitly so that the fragment's lowercase layout element is
            // read as the document element.
            var layout = (Layout)new XmlSerializer(typeof(Layout), new XmlRootAttribute("layout")).Deserialize(new StringReader(xml));

            Assert.Equal(2, layout.Regions.Length);
            // soundLevel 40% is read as the fraction 0.4 and compared to three decimal places.
            Assert.Equal(0.4, layout.Regions[0].SoundLevel, 3);
            Assert.Equal("rgba(255,0,0,0.5)", layout.Regions[0].BackgroundColor.ToString());
            Assert.Equal("r2", layout.Regions[1].Id);
            Assert.Equal("10px", layout.Regions[1].Left.ToString());
            // r2 has no top attribute; the missing length reads back as null text, not as 0px.
            Assert.Null(layout.Regions[1].Top.ToString());
            Assert.Equal(2, layout.Regions[1].Zindex);
        }
    }
}
