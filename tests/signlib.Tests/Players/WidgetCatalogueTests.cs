/*
 * Checks WidgetProvider startup and the reader for the server's widget list. The class shares the
 * "players synchronizer" xUnit collection, so it uses that fixture's data folder and does not run
 * in parallel with other classes in the collection. The first test installs the bundled widgets
 * and then has a second provider restore a deleted catalogue; the second reads a list served by
 * StaticHttpServer.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.WidgetUpdater;

namespace signlib.Tests.Players
{
    [Collection("players synchronizer")]
    public class WidgetCatalogueTests
    {
        [Fact]
        public void ProviderStartup_InstallsTheBundledWidgets_IntoTheDataFolder()
        {
            // The synchronizer fixture points the data folder at a new temporary folder.
            var provider = new WidgetProvider();
            provider.Startup();

            Assert.True(provider.IsReady);
            // Single with a predicate requires exactly one widget with the id clock.
            var clock = Assert.Single(provider.LocalWidgetInfo.Widgets, w => w.Id == "clock");
            // A branch location is relative to the widget folder under DataDir.
            string installed = Path.Combine(Settings.GetInstance().DataDir, "widget", clock.Branches[0].Location);
            Assert.True(File.Exists(installed));
            // widgetConfig.xml is the catalogue written beside the installed files.
            Assert.Equal("clock", LocalWidgetXml.LoadFrom(Path.Combine(Settings.GetInstance().DataDir, "widget", "widgetConfig.xml")).Widgets[0].Id);

            // With the widget files in place but the catalogue gone, the next start copies the
            // bundled catalogue back over the files.
            File.Delete(Path.Combine(Settings.GetInstance().DataDir, "widget", "widgetConfig.xml"));
            // A new provider over the same data folder runs startup again.
            new WidgetProvider().Startup();
            Assert.Equal("clock", LocalWidgetXml.LoadFrom(Path.Combine(Settings.GetInstance().DataDir, "widget", "widgetConfig.xml")).Widgets[0].Id);
        }

        [Fact]
        public void ServerWidgetList_IsReadFromTheUpdateServer()
        {
            using (var server = new StaticHttpServer())
            {
                server.Bodies["/widget_latest.xml"] = Encoding.UTF8.GetBytes(
                    "<root><widget id=\"clock\"><name>Clock</name><version>1.2.0</version><location>clock-1_2_0.wgt</location>" +
                    "<icon>clock.png</icon><requiredAppVersion>1.0</requiredAppVersion></widget></root>");

                // The file name is appended straight to BaseUri, so the request path is
                // /widget_latest.xml.
                var list = WidgetUpdateXmlEntity.LoadFrom(new Uri(server.BaseUri + "widget_latest.xml"));
                Assert.Equal("clock", Assert.Single(list.Widgets).Id);
                Assert.Equal("1.2.0", list.Widgets[0].Version);
                Assert.Equal("clock.png", list.Widgets[0].Icon);
                // A path the server answers with 404 yields null rather than an exception.
                Assert.Null(WidgetUpdateXmlEntity.LoadFrom(new Uri(server.BaseUri + "missing.xml")));
            }
        }
    }
}
