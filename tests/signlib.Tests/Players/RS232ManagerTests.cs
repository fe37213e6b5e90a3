/*
 * Checks that RS232Manager reads serial display protocols from a settings XmlDocument and writes
 * them back. Loaded parses the fixture into a new manager. The first test reads the saved protocol
 * and the built-in ones. The second edits a protocol, generates XML, wraps it in a settings root
 * and loads it again to prove the edit survives.
 */
using System.Xml;
using Xunit;
using ZennoLix.Sign.RS232;

namespace signlib.Tests.Players
{
    public class RS232ManagerTests
    {
        /// <summary>
        /// Holds a global block and one user protocol, found by display name "Lobby TV" with
        /// internal name "tv"; its 19200 baudrate overrides the global 9600.
        /// </summary>
        private const string SavedSettings =
            "<settings><rs-232><global><baudrate>9600</baudrate><repeatCount>2</repeatCount><repeatInterval>500</repeatInterval></global>" +
            "<protocol built-in=\"false\" name=\"tv\" displayName=\"Lobby TV\"><bindTargets /><baudrate>19200</baudrate>" +
            "<commandVideoOn>ON</commandVideoOn><commandVideoOff>OFF</commandVideoOff></protocol></rs-232></settings>";

        /// <summary>
        /// Load takes a whole document, so each call parses a new XmlDocument into a new manager
        /// and no state is shared between tests.
        /// </summary>
        private static RS232Manager Loaded(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var mgr = new RS232Manager();
            mgr.Load(doc);
            return mgr;
        }

        [Fact]
        public void Load_ReadsTheSavedProtocols_AndTheShippedBuiltIns()
        {
            var mgr = Loaded(SavedSettings);

            RS232Protocol tv = mgr.GetProtocol("Lobby TV");
            Assert.Equal("tv", tv.Name);
            Assert.Equal(RS232_BaudRate.Rate_19200, tv.BaudRate);
            Assert.Equal("ON", tv.Command_Display_On);
            // "Display" is not in the fixture, so finding it shows the built-ins are added
            // alongside the saved protocols.
            Assert.True(mgr.CheckProtocolExist("Display"));
            Assert.True(mgr.GetProtocol("Display").IsBuiltIn);
        }

        [Fact]
        public void EditedProtocol_IsSavedUnderItsName_AndLoadsBack()
        {
            var mgr = Loaded(SavedSettings);
            // The argumentless GetProtocol supplies a protocol to edit; the check on the generated
            // XML below shows no displayName of "New" is written once SetProtocol stores the edit
            // under "Hall".
            RS232Protocol edit = mgr.GetProtocol();
            edit.DisplayName = "Hall";
            edit.Command_Display_On = "PWR1";
            edit.Command_Display_Off = "PWR0";
            mgr.SetProtocol("Hall", edit);

            string xml = mgr.GenerateXml();
            Assert.DoesNotContain("displayName=\"New\"", xml);

            // The fragment is wrapped in a settings element so Load sees the same shape as the
            // fixture.
            var reloaded = Loaded("<settings>" + xml + "</settings>");
            Assert.Equal("PWR1", reloaded.GetProtocol("Hall").Command_Display_On);
            // The protocol that was not edited must survive the round trip as well.
            Assert.Equal("tv", reloaded.GetProtocol("Lobby TV").Name);
        }
    }
}
