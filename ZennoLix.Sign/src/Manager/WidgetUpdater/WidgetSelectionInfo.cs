using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;

namespace ZennoLix.Sign.Manager.WidgetUpdater {
    public class WidgetSelectionInfo : INotifyPropertyChanged, IDisposable {
        private int _branchIndex;
        private bool _selected;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private string _baseDir = String.Empty;

        private string _selectVersion = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetSelectionInfo"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="baseDir">The base dir.</param>
        /// <param name="branches">The branches.</param>
        public WidgetSelectionInfo(string id, string name, string baseDir, LocalWidgetBranch[] branches) {
            Name = name;
            Id = id;
            Branches = branches;
            _baseDir = baseDir;
            // Newest first, so index 0 is the default choice. Ordering compares the numeric parts
            // of Version, then the text. ToArray builds a new array, so the caller's array keeps its order.
            Branches = Branches.OrderByDescending(branch => ParseBranchVersion(branch.Version))
                .ThenByDescending(branch => branch.Version).ToArray();
            // Branches must hold at least one entry or this throws. _branchIndex starts at 0,
            // matching this version.
            _selectVersion = Branches[0].Version;
        }

        private static Version ParseBranchVersion(string text) {
            Version parsed;
            return Version.TryParse(text, out parsed) ? parsed : new Version(0, 0);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; private set; }
        /// <summary>
        /// Gets the branches.
        /// </summary>
        /// <value>The branches.</value>
        public LocalWidgetBranch[] Branches { get; private set; }
        /// <summary>
        /// Gets a value indicating whether [show branches].
        /// </summary>
        /// <value><c>true</c> if [show branches]; otherwise, <c>false</c>.</value>

        public bool ShowBranches {
            // A version choice is only offered when more than one branch exists.
            get { return Branches.Count() > 1; }
        }

        public string SelectBranchVersion {
            get {
                return _selectVersion;
            }
            set {
                if (_selectVersion != value) {
                    _selectVersion = value;
                    // The value must match a branch version. Otherwise the index ends at
                    // Branches.Length and FilePath and Thumbnail would then throw.
                    int i = 0;
                    foreach (var branch in Branches) {
                        if (branch.Version == value) break;
                        i++;
                    }
                    _branchIndex = i;
                    OnPropertyChanged("SelectBranchVersion");
                    // Thumbnail is computed from _branchIndex, so bindings must re-read it after
                    // the selection changes.
                    OnPropertyChanged("Thumbnail");
                }
            }
        }

        public string FilePath {
            get { return Path.Combine(_baseDir, Branches[_branchIndex].Location); }
        }

        public bool Selected {
            get { return _selected; }
            set {
                if (_selected != value) {
                    _selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <value>The thumbnail.</value>
        public BitmapSource Thumbnail {
            get {
                var fullPath = Path.Combine(_baseDir, Branches[_branchIndex].Location);
                // A missing file, or any shell failure while reading the thumbnail, yields null
                // instead of an exception.
                if (File.Exists(fullPath)) {
                    try {
                        var shellFile = ShellFile.FromFilePath(fullPath);
                        var props = shellFile.Properties.System;
                        return shellFile.Thumbnail.BitmapSource;
                    } catch (Exception) {
                        return null;
                    }

                } else return null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
        }
    }
}
