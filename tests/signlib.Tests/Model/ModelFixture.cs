using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;

namespace signlib.Tests.Model
{
    /// <summary>
    /// Points the program's data folder at a fresh temporary folder and starts the managers the
    /// playlist jobs use, once for the whole collection. The tests of the collection run alone,
    /// because the managers are process-wide.
    /// </summary>
    public sealed class ModelFixture : IDisposable
    {
        public string DataDir { get; private set; }
        public TaskFileInfo Template { get; private set; }
        private readonly string _previousDataDir = Settings.GetInstance().DataDir;

        public ModelFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "signlib-model-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Settings.GetInstance().DataDir = DataDir;

            PlaylistManager.GetInstance().Startup(Settings.GetInstance().PlaylistDir, null);

            var provider = TemplateProvider.GetInstance();
            provider.Startup();
            Assert.True(SpinWait.SpinUntil(() => provider.IsLoaded, 30000), "templates did not load");
            Template = provider.Templates.First(t => t.Name == "Full screen");
        }

        /// <summary>
        /// A presentation made from the system template the way the editor makes one: the
        /// template's unpacked folder copied to a new folder under TmpPath.
        /// </summary>
        public Presentation NewPresentation()
        {
            string dir = Path.Combine(Settings.GetInstance().TmpPath, Guid.NewGuid().ToString("N"));
            ZennoLix.Sign.Utility.DirectoryIO.Copy(Template.UnzipPath, dir, true);
            return new Presentation(new Uri(dir), Guid.NewGuid(), Template.IsEmptyLayout, Template.TemplateSpecialType);
        }

        /// <summary>
        /// Saving packs the presentations into .tsk files; once the save has returned, each is whole.
        /// </summary>
        public static void AssertPacked(string path)
        {
            Assert.True(_complete(path), "missing or partial " + path);
        }

        private static bool _complete(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
                    return zip.TestArchive(true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            TemplateProvider.GetInstance().Close();
            PlaylistManager.GetInstance().Close();
            Settings.GetInstance().DataDir = _previousDataDir;
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("signlib model", DisableParallelization = true)]
    public class ModelCollection : ICollectionFixture<ModelFixture> { }
}
