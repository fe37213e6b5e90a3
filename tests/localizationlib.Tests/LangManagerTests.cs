/*
 * Exercises the LangManager singleton against a temporary application folder. The folder holds a
 * Language directory with the shipped en-US.csv and a two-entry de-DE.csv. The constructor builds
 * the folder and calls Startup on it before each test. Dispose restores the thread cultures
 * captured at construction and deletes the folder. Each test sets Culture, reads strings back
 * through Text, and switches back to en-US in finally so the shared instance stays English for
 * later tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZennoLix.Localization;

namespace ZennoLix.Localization.Tests
{
    /// <summary>
    /// Language switching through LangManager: the shipped en-US file plus a de-DE file made here.
    /// </summary>
    public class LangManagerTests : IDisposable
    {
        private readonly string _appDir = Path.Combine(Path.GetTempPath(), "langtest-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly LangManager _lang = LangManager.GetInstance();

        public LangManagerTests()
        {
            string langDir = Path.Combine(_appDir, "Language");
            Directory.CreateDirectory(langDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "en-US.csv"), Path.Combine(langDir, "en-US.csv"));
            // Each line is a key and its text separated by a tab. Only these two keys exist in the
            // German file.
            File.WriteAllText(Path.Combine(langDir, "de-DE.csv"), "Header.Mon\tMo\nButton.Cancel\tAbbrechen\n");
            _lang.Startup(_appDir);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            Directory.Delete(_appDir, true);
        }

        [Fact]
        public void SwitchingCultureListsFilesRaisesEventAndChangesTexts()
        {
            // The two files give exactly these two cultures. They are sorted here because their
            // order is not what is checked.
            Assert.Equal(new[] { "de-DE", "en-US" }, _lang.AvailableCultures.Select(c => c.Name).OrderBy(n => n));

            // English is set before subscribing, so the switch to de-DE below is the first change
            // counted.
            _lang.Culture = CultureInfo.CreateSpecificCulture("en-US");
            int raised = 0;
            _lang.CultureChanged += (s, e) => raised++;
            try
            {
                _lang.Culture = CultureInfo.CreateSpecificCulture("de-DE");
                Assert.Equal(1, raised);
                Assert.Equal("Mo", _lang.Text("Header.Mon"));
                // A "multi::" prefix on the key still resolves to the same German text.
                Assert.Equal("Abbrechen", _lang.Text("multi::Button.Cancel"));

                // Switching back raises CultureChanged a second time and restores the English
                // texts.
                _lang.Culture = CultureInfo.CreateSpecificCulture("en-US");
                Assert.Equal(2, raised);
                Assert.Equal("Mon", _lang.Text("Header.Mon"));
            }
            finally
            {
                _lang.Culture = CultureInfo.CreateSpecificCulture("en-US");
            }
        }

        [Fact]
        public void KeyMissingFromCurrentLanguageFallsBackToEnglish()
        {
            _lang.Culture = CultureInfo.CreateSpecificCulture("de-DE");
            try
            {
                // Header.Tue is absent from de-DE.csv, so the English text is returned.
                Assert.Equal("Tue", _lang.Text("Header.Tue"));
                // A key found in no language comes back as the key itself. Passing false as the
                // second argument yields an empty string instead.
                Assert.Equal("No.Such.Key", _lang.Text("No.Such.Key"));
                Assert.Equal(string.Empty, _lang.Text("No.Such.Key", false));
            }
            finally
            {
                _lang.Culture = CultureInfo.CreateSpecificCulture("en-US");
            }
        }
    }
}
