using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZennoLix.Sign.Model.Playloops;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Maps the fill options one kind of playitem offers to their display texts and back. The
    /// texts come from the language table, so FillModeOptions is rebuilt when the culture changes;
    /// Dispose stops listening.
    /// </summary>
    public class FillOptionHelper : IDisposable
    {
        private readonly List<FillOption> _options;
        private readonly ObservableCollection<string> _fillModeOptions = new ObservableCollection<string>();
        private bool _disposed = false;

        public FillOptionHelper(List<FillOption> options)
        {
            _options = new List<FillOption>(options ?? new List<FillOption>());
            _rebuild_texts();
            ManagerService.LangManager.CultureChanged += LangManager_CultureChanged;
        }

        /// <summary>
        /// The offered options, in the order given.
        /// </summary>
        public IEnumerable<FillOption> Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Display texts of the offered options, for a selector bound to FillMode.
        /// </summary>
        public ObservableCollection<string> FillModeOptions
        {
            get { return _fillModeOptions; }
        }

        /// <summary>
        /// An option that is not offered has no text: empty is returned.
        /// </summary>
        public string GetFillOptionString(FillOption option)
        {
            if (!_options.Contains(option))
            {
                return string.Empty;
            }
            return GetText(option);
        }

        /// <summary>
        /// False when the text names none of the offered options; option is then the first offered
        /// one, which callers ignore.
        /// </summary>
        public bool TryGetFillOption(string text, out FillOption option)
        {
            option = _options.FirstOrDefault();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (var candidate in _options)
            {
                if (GetText(candidate) == text)
                {
                    option = candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The language key of an option is "Header." plus its name, e.g. Header.Fit.
        /// </summary>
        public static string GetText(FillOption option)
        {
            return ManagerService.LangManager.Text("Header." + option.ToString(), true);
        }

        private void _rebuild_texts()
        {
            _fillModeOptions.Clear();
            foreach (var option in _options)
            {
                _fillModeOptions.Add(GetText(option));
            }
        }

        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            _rebuild_texts();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            ManagerService.LangManager.CultureChanged -= LangManager_CultureChanged;
        }
    }
}
