/*
 * Drives playlist work end to end through the process-wide PlaylistManager and EditInfoManager,
 * with the shared fixture supplying the temp data folder and the Full screen template.
 * EditInfoManager keeps a current playlist, time slot, slide and interactivity, and
 * AddPresentation puts the presentation under the current one. The tests therefore set these
 * before adding, and Dispose clears the playlist afterwards. Saving writes config.xml and one .tsk
 * archive per presentation into the playlist folder. Most tests then reload from disk and check
 * what came back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;

namespace signlib.Tests.Model
{
    /// <summary>
    /// The template, playlist, schedule and backup jobs, driven through the managers the way the
    /// main window drives them.
    /// </summary>
    [Collection("signlib model")]
    public class PlaylistJobTests : IDisposable
    {
        private readonly ModelFixture _fx;
        /// <summary>
        /// Both managers are singletons, so state one test leaves in them is seen by the next.
        /// </summary>
        private readonly PlaylistManager _playlists = PlaylistManager.GetInstance();
        private readonly EditInfoManager _edit = EditInfoManager.GetInstance();

        public PlaylistJobTests(ModelFixture fx)
        {
            _fx = fx;
        }

        public void Dispose()
        {
            // Clearing the current playlist keeps a later test's AddPresentation from landing in a
            // playlist this test opened.
            _edit.SetCurrentPlaylistID(Guid.Empty);
        }

        /// <summary>
        /// New playlist from the template with one presentation, saved, as the template selector
        /// and the main window do it.
        /// </summary>
        private Guid _new_playlist(string name, out Presentation first)
        {
            // Steps run in the order the UI uses: create, make current, add, save. AddPresentation
            // adds to whatever playlist is current, so SetCurrentPlaylistID comes first.
            Guid id = _playlists.CreatePlaylist(name, PlaylistFuncFilter.NoFuncFilter, _fx.Template.TemplateSpecialType);
            Assert.True(_edit.SetCurrentPlaylistID(id));
            first = _fx.NewPresentation();
            _edit.AddPresentation(first);
            Assert.True(_playlists.SavePlaylist(id));
            // Each presentation is packed as <UUID>.tsk in the playlist's root folder and must be
            // a complete archive once SavePlaylist returns.
            ModelFixture.AssertPacked(Path.Combine(_playlists.GetPlaylist(id).RootDirectory, first.UUID + ".tsk"));
            return id;
        }

        [Fact]
        public void TemplateCatalogue_ListsTheSystemTemplate()
        {
            TaskFileInfo info;
            // The system template is looked up by its fixed id; GetTemplate reports success
            // through its return value and gives the details through the out parameter.
            Assert.True(TemplateProvider.GetInstance().GetTemplate(new Guid("3f6c2a9e-5b1d-4c7e-9a2f-8d0e1b4c6a57"), out info));
            Assert.Equal("Full screen", info.Name);
            Assert.Equal(new Size(1920, 1080), info.Resolution);
            Assert.True(info.IsEmptyLayout);
            Assert.Equal(1, info.ZoneCount);
            // The unpacked template folder must hold the index page a presentation copy starts
            // from.
            Assert.True(File.Exists(Path.Combine(info.UnzipPath, Presentation.STR_INDEX_HTML)));
        }

        [Fact]
        public void NewPlaylistFromTemplate_WritesConfigAndPresentationTask()
        {
            var events = new List<PlaylistChangedMode>();
            EventHandler<PlaylistChangedEventArgs> handler = (s, e) => events.Add(e.Mode);
            // The handler is removed in finally so the process-wide manager does not keep calling
            // into this test's list after the test ends.
            _playlists.StatusChanged += handler;
            Presentation p;
            Guid id;
            try { id = _new_playlist("Lobby", out p); }
            finally { _playlists.StatusChanged -= handler; }

            Assert.Contains(PlaylistChangedMode.Add, events);
            var config = XDocument.Load(Path.Combine(_playlists.GetPlaylist(id).RootDirectory, "config.xml"));
            // config.xml carries a version element of 1.0.2 and the given name.
            Assert.Equal("1.0.2", config.Root.Element("version").Value);
            Assert.Equal("Lobby", config.Root.Element("name").Value);
            // A new playlist gets a default time slot whose slide's default activity refers to the
            // added presentation by UUID.
            var slot = config.Root.Element("timeslot");
            Assert.Equal("True", slot.Element("isDefault").Value);
            var activity = slot.Element("content").Element("slide").Element("activity");
            Assert.Equal("default", activity.Attribute("type").Value);
            Assert.Equal(p.UUID.ToString(), activity.Element("presentation").Value);
        }

        [Fact]
        public void PlaylistForAPlayerModel_KeepsTheModelsFunctionFilter()
        {
            // A filter built from a model type name is not the no-filter case; its limits come
            // from that type.
            var filter = new PlaylistFuncFilter("Touch_XDS_10");
            Assert.False(filter.IsNoFilter);
            Guid id = _playlists.CreatePlaylist("Lightbar", filter, TemplateSpecialType.None);

            // Reload reads the playlist back from disk, so the checks below prove the filter type
            // and its derived limits were saved.
            Assert.True(_playlists.ReloadPlaylist(id));
            var loaded = _playlists.GetPlaylist(id).FuncFilter;
            Assert.Equal("Touch_XDS_10", loaded.FuncFilterType);
            Assert.True(loaded.Support_Lightbar.Enabled);
            Assert.False(loaded.Support_IPTV);
            Assert.Equal("XDS-1088", loaded.SupportModelNames.Single().ModelName);
            Assert.Equal(1280, loaded.Support_Layout.Width);
        }

        [Fact]
        public void PlayerDroppedOnAnotherPlaylist_LeavesTheOneItWasIn()
        {
            Guid from = _playlists.CreatePlaylist("From", PlaylistFuncFilter.NoFuncFilter, TemplateSpecialType.None);
            Guid to = _playlists.CreatePlaylist("To", PlaylistFuncFilter.NoFuncFilter, TemplateSpecialType.None);
            Guid player = Guid.NewGuid();
            _playlists.AddPlayer(from, player);

            // Adding the same player to a second playlist moves it, so the first playlist loses
            // it.
            _playlists.AddPlayer(to, player);

            // Both playlists are reloaded so the checks see the saved state of each, not only the
            // in-memory one.
            Assert.True(_playlists.ReloadPlaylist(from));
            Assert.True(_playlists.ReloadPlaylist(to));
            Assert.DoesNotContain(player, _playlists.GetPlaylist(from).PlayerID);
            Assert.Contains(player, _playlists.GetPlaylist(to).PlayerID);
        }

        [Fact]
        public void Schedule_TimeSlotsSlidesAndInteractivities_SurviveSaveAndReload()
        {
            Presentation first;
            Guid id = _new_playlist("Schedule", out first);

            var weekend = new TimeSlotInfo(Guid.NewGuid())
            {
                Name = "Weekend",
                ScheduleType = TimeSlotMode.Weekly,
                WorkWDay = new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday },
                AllTimes = false,
                BeginTime = new TimeSpan(8, 0, 0),
                EndTime = new TimeSpan(12, 30, 0)
            };
            // Making the new slot current sends the next AddPresentation into it; the same holds
            // for the slide and the interactivity below.
            Assert.True(_edit.AddTimeSlot(weekend));
            _edit.CurrentTimeSlot = weekend;
            var p2 = _fx.NewPresentation();
            _edit.AddPresentation(p2);

            var slide = new SlideInfo();
            Assert.True(_edit.AddSlide(slide));
            _edit.CurrentSlide = slide;
            var p3 = _fx.NewPresentation();
            _edit.AddPresentation(p3);

            // The trigger is enabled on the weekend slot, which is the current slot at this point.
            _edit.EnableTrigger(_edit.CurrentTimeSlot, true);
            var button = new InteractivityInfo(Guid.NewGuid())
            {
                Name = "Button 1",
                Mode = InteractivityMode.BUTTON,
                InteractivityIndex = 1,
                ButtonEffect = ButtonEffect.AlwaysOn
            };
            Assert.True(_edit.AddInteractivity(button));
            _edit.CurrentInteractivity = button;
            var p4 = _fx.NewPresentation();
            _edit.AddPresentation(p4);

            Assert.True(_playlists.SavePlaylist(id));
            string dir = _playlists.GetPlaylist(id).RootDirectory;
            foreach (var p in new[] { p2, p3, p4 })
                ModelFixture.AssertPacked(Path.Combine(dir, p.UUID + ".tsk"));

            Assert.True(_playlists.ReloadPlaylist(id));
            var playlist = _playlists.GetCompletePlaylist(id);
            // Two slots: the default one created with the playlist and the weekend one.
            var slots = Component.GetComponentList<TimeSlotSetting>(playlist.Content);
            Assert.Equal(2, slots.Count);

            var loaded = slots.Single(t => t.UUID == weekend.UUID);
            Assert.Equal("Weekend", loaded.Name);
            // The days come back Sunday first, and list equality depends on order, so this is the
            // order the reader produces, not the order given.
            Assert.Equal(new List<DayOfWeek> { DayOfWeek.Sunday, DayOfWeek.Saturday }, loaded.DayOfWeek);
            Assert.Equal(new TimeSpan(12, 30, 0), loaded.ActTimes.EndTime);
            Assert.True(loaded.EnableTrigger);

            var slides = Component.GetComponentList<SlideSetting>(loaded.Content);
            // The first slide holds p2, added while only the slot was current; the second is the
            // added slide, which carries the interactivity.
            Assert.Equal(2, slides.Count);
            // With two slides in the slot both play for the default duration.
            Assert.All(slides, s => Assert.Equal(DefaultActivitySetting.DUR_DEFAULT, s.Duration));
            Assert.Equal(p2.UUID, ((Presentation)slides[0].DefaultActivity.Content).UUID);

            // The button is found under the second slide and keeps its index, its effect and its
            // presentation p4.
            var act = Component.GetComponentList<InteractivitySetting>(slides[1].Content).Single();
            Assert.Equal(button.UUID, act.UUID);
            Assert.Equal("Button 1", act.Name);
            Assert.Equal(1, act.InteractivityIndex);
            Assert.Equal(ButtonEffect.AlwaysOn, act.ButtonEffect);
            Assert.Equal(p4.UUID, ((Presentation)act.Content).UUID);
        }

        [Fact]
        public void RenameDuplicateDelete_ChangeThePlaylistFolders()
        {
            Presentation p;
            Guid id = _new_playlist("Original", out p);
            // The playlist is closed for editing before it is renamed, copied and deleted.
            _edit.SetCurrentPlaylistID(Guid.Empty);
            // The folder path is taken before the rename; renaming rewrites the name in
            // config.xml, but the folder stays where it was.
            string dir = _playlists.GetPlaylist(id).RootDirectory;

            Assert.True(_playlists.RenamePlaylist(id, "Renamed"));
            Assert.Equal("Renamed", XDocument.Load(Path.Combine(dir, "config.xml")).Root.Element("name").Value);

            // Guid.Empty would mean the copy was not made.
            Guid copyId = _playlists.DuplicatePlaylist(id, "Copy");
            Assert.NotEqual(Guid.Empty, copyId);
            var copy = _playlists.GetCompletePlaylist(copyId);
            Assert.Equal("Copy", copy.Name);
            Assert.NotEqual(dir, copy.RootDirectory);
            var copied = copy.GetAllPresentation().Single();
            // The copy has its own task file under a new id.
            Assert.NotEqual(p.UUID, copied.UUID);
            Assert.True(File.Exists(Path.Combine(copy.RootDirectory, copied.UUID + ".tsk")));
            // The copied presentation is observed by the copy playlist itself, the same instance
            // GetCompletePlaylist returned.
            Assert.Same(copy, copied.Observers.Single(o => o is Playlist));

            // Deleting removes the playlist from the manager and its folder from disk, and leaves
            // the copy in place.
            Assert.True(_playlists.DeletePlaylist(id));
            Assert.Null(_playlists.GetPlaylist(id));
            Assert.False(Directory.Exists(dir));
            Assert.NotNull(_playlists.GetPlaylist(copyId));
        }

        [Fact]
        public void Backup_PacksThePlaylistWithItsMediaAndWithoutPlayers()
        {
            // The playlist is never saved by hand here; the task file is checked after
            // AddPresentation and AddPlayer alone.
            Guid id = _playlists.CreatePlaylist("Backup", PlaylistFuncFilter.NoFuncFilter, _fx.Template.TemplateSpecialType);
            Assert.True(_edit.SetCurrentPlaylistID(id));
            var p = _fx.NewPresentation();

            // A video item that refers to a file outside the presentation folder.
            string media = Path.Combine(_fx.DataDir, "media", "clip.mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(media));
            File.WriteAllText(media, "video");
            Directory.CreateDirectory(Path.Combine(p.FullPath, Presentation.STR_USER_RESOURCE));
            // content.xml names the clip by its absolute path, outside the presentation folder.
            File.WriteAllText(Path.Combine(p.FullPath, Presentation.STR_USER_RESOURCE, Presentation.STR_CONTENT_XML),
                "<root><version>1.0.0</version><data><node id=\"zone1\"><Playloop><Items><ArrayOfPlayitem xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Playitem xsi:type=\"VideoPlayitem\"><filepath>" + media + "</filepath></Playitem>" +
                "</ArrayOfPlayitem></Items></Playloop></node></data></root>");
            // The presentation is added only after its content.xml exists, so the packed task
            // contains that file.
            _edit.AddPresentation(p);
            _playlists.AddPlayer(id, Guid.NewGuid());
            string dir = _playlists.GetPlaylist(id).RootDirectory;
            ModelFixture.AssertPacked(Path.Combine(dir, p.UUID + ".tsk"));

            var playlist = (Playlist)_playlists.GetPlaylist(id);
            var statuses = new List<BackupStatus>();
            // Every progress status is recorded, and only the last one must be Success.
            playlist.BackupProgressUpdated += (s, e) => statuses.Add(e.BackupStatus);
            string backupDir = Path.Combine(_fx.DataDir, "backup");
            Directory.CreateDirectory(backupDir);
            // Backup writes <name>.pls into the given folder, here lobby.pls.
            Assert.True(playlist.Backup("lobby", backupDir));
            Assert.Equal(BackupStatus.Success, statuses.Last());

            string unpacked = Path.Combine(_fx.DataDir, "restore");
            // ExtractZip reports failure through its return value, and its error text becomes the
            // assertion message.
            Assert.True(ZennoLix.Sign.Utility.CommonAPIs.ExtractZip(new Uri(Path.Combine(backupDir, "lobby.pls")), new DirectoryInfo(unpacked), out string error), error);
            // The backup's config has an empty player element, even though the playlist itself
            // still holds its player.
            Assert.Equal(string.Empty, XDocument.Load(Path.Combine(unpacked, "config.xml")).Root.Element("player").Value);
            Assert.NotEmpty(playlist.PlayerID);

            string task = Path.Combine(unpacked, "task");
            Assert.True(ZennoLix.Sign.Utility.CommonAPIs.ExtractZip(new Uri(Path.Combine(unpacked, p.UUID + ".tsk")), new DirectoryInfo(task), out error), error);
            // The clip is copied into UserResource/backup inside the task archive, and its
            // filepath is rewritten to that relative location using the platform's separator.
            Assert.Equal("video", File.ReadAllText(Path.Combine(task, "UserResource", "backup", "clip.mp4")));
            var filepath = XDocument.Load(Path.Combine(task, "UserResource", "content.xml")).Descendants("filepath").Single();
            Assert.Equal(Path.Combine(".", "UserResource", "backup", "clip.mp4"), filepath.Value);
        }
    }
}
