/*
 * Keeps a per-user widget folder under the data directory and its XML index in step with a bundled
 * internal widget folder, and installs downloaded widget versions into it. The constructor creates
 * the folder if needed and remembers whether it was new; Startup then seeds or merges from the
 * internal folder and loads the index that Update later changes. Update copies the file in,
 * records a branch under the module's Id and rewrites the index each time it succeeds. IsReady
 * turns true only when the merge path in _load_widgets finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    public class WidgetProvider
    {
        #region SingletonPattern

        /// <summary>
        /// Lazily built single shared instance, created on the first GetInstance call.
        /// </summary>
        private static Lazy<WidgetProvider> c_Instance = new Lazy<WidgetProvider>(() => new WidgetProvider());

        public static WidgetProvider GetInstance()
        {
            return c_Instance.Value;
        }

        #endregion

        private string _widgetDir = string.Empty;
        private string _widgetConfigPath = string.Empty;
        private readonly string _widgetConfigName = "widgetConfig.xml";

        public bool IsReady { get; private set; }

        private LocalWidgetXmlEntity _local_widget_entity;
        public LocalWidgetXmlEntity LocalWidgetInfo
        {
            get { return _local_widget_entity; }
        }

        /// <summary>
        /// True only when the constructor had to create the widget folder; it asks _load_widgets to
        /// copy the bundled files over once.
        /// </summary>
        private bool _firstCopy;

        public WidgetProvider()
        {
            _widgetDir = System.IO.Path.Combine(Settings.GetInstance().DataDir, "widget");
            if (!Directory.Exists(_widgetDir))
            {
                Directory.CreateDirectory(_widgetDir);
                _firstCopy = true;
            }
            _widgetConfigPath = Path.Combine(_widgetDir, _widgetConfigName);
            IsReady = false;
        }

        /// <summary>
        /// Must run before Update, because Update reads the index that this loads.
        /// </summary>
        public void Startup()
        {
            _load_widgets();
        }

        public void ChangeVersion(string id,string version)
        {

        }

        /// <summary>
        /// Returns false only if the copy fails. It assumes the index is loaded: if _load_widgets
        /// returned early, the index can be null and the lookup below throws.
        /// </summary>
        public bool Update(WidgetUpdateInfo updateInfo, string srcFilePath, bool keepLatestVersionOnly)
        {
            // Builds the stored file name from the first letter of Name in lower case, the rest of
            // Name, a dash, the version with dots as underscores and the extension of the remote
            // location. For example, Name "Clock", Version "1.2.3" and Location "a/clock.zip" give
            // "clock-1_2_3.zip". An empty Name throws here.
            string location = updateInfo.Name.Substring(0, 1).ToLowerInvariant() +
                updateInfo.Name.Substring(1) + "-" +
                string.Join("_", updateInfo.Version.Split('.')) +
                Path.GetExtension(updateInfo.Location);
            try
            {
                File.Copy(srcFilePath, Path.Combine(_widgetDir, location), true);
            }
            catch (Exception)
            {
                return false;
            }

            LocalWidgetBranch newBranch = new LocalWidgetBranch();
            newBranch.Version = updateInfo.Version;
            newBranch.Location = location;

            LocalWidgetModule desWidgetModule = _local_widget_entity.Widgets.FirstOrDefault(widgetModule => widgetModule.Id == updateInfo.Id);
            if (desWidgetModule != null)
            {
                if (keepLatestVersionOnly)
                {
                    try
                    {
                        // Deletes the files of all other branches but keeps the one with the same
                        // name as the new file, which was just overwritten. Then it drops every
                        // branch entry so that only the new one stays listed.
                        foreach (var branch in desWidgetModule.Branches)
                        {
                            var old_version_location = Path.Combine(_widgetDir, branch.Location);
                            if (branch.Location != location && File.Exists(old_version_location))
                            {
                                File.Delete(old_version_location);
                            }
                        }
                        desWidgetModule.Clear();
                    }
                    catch (Exception)
                    {

                    }

                }

                desWidgetModule.Add(newBranch);
                // Branches returns a copy, so the sorted array has to be assigned back. The order
                // is descending by Version, compared as strings.
                desWidgetModule.Branches = desWidgetModule.Branches.OrderByDescending(branch => branch.Version).ToArray();
            }
            else
            {
                LocalWidgetModule newWidgetModule = new LocalWidgetModule();
                newWidgetModule.Id = updateInfo.Id;
                newWidgetModule.DisplayName = updateInfo.Name;
                newWidgetModule.Add(newBranch);

                _local_widget_entity.Add(newWidgetModule);
            }

            LocalWidgetXml.Save(_local_widget_entity, _widgetConfigPath);
            return true;
        }

        /// <summary>
        /// Early returns leave IsReady false. When the local index is missing or empty, it copies
        /// the bundled files again and returns before the index is loaded into memory.
        /// </summary>
        private void _load_widgets()
        {
            string internalDir = Settings.GetInstance().InternalWidgetDir;
            if (!Directory.Exists(internalDir))
            {
                return;
            }

            if (_firstCopy)
            {
                copy(internalDir, _widgetDir);
                _firstCopy = false;
            }


            // The bundled index is read from the internal folder; without any widgets there,
            // nothing is merged.
            var entity = LocalWidgetXml.LoadFrom(Path.Combine(internalDir, _widgetConfigName));
            if (entity == null ||
                entity.Widgets.Length == 0)
            {
                return;
            }

            _local_widget_entity = LocalWidgetXml.LoadFrom(_widgetConfigPath);
            if (_local_widget_entity == null || _local_widget_entity.Widgets.Length == 0)
            {
                copy(internalDir, _widgetDir);
                return;
            }

            bool isModified = false;
            // Adds only modules whose Id is missing from the local index. Modules that already
            // exist keep their local branches untouched.
            foreach (var internal_widget_module in entity.Widgets)
            {
                if (_local_widget_entity.Widgets.FirstOrDefault(x => x.Id == internal_widget_module.Id) == null)
                {
                    var widgetModule = new LocalWidgetModule();
                    widgetModule.Id = internal_widget_module.Id;
                    widgetModule.DisplayName = internal_widget_module.DisplayName;

                    foreach (var branch in internal_widget_module.Branches)
                    {
                        // Copy
                        var fileInfo = new FileInfo(Path.Combine(internalDir, branch.Location));
                        // A branch is recorded only if its bundled file exists, and the index is
                        // saved only when at least one file was copied.
                        if (fileInfo.Exists)
                        {
                            fileInfo.CopyTo(Path.Combine(_widgetDir, branch.Location), true);
                            var widgetBranch = new LocalWidgetBranch();
                            widgetBranch.Version = branch.Version;
                            widgetBranch.Location = branch.Location;
                            widgetModule.Add(widgetBranch);
                            isModified = true;
                        }
                    }

                    _local_widget_entity.Add(widgetModule);
                }
            }

            if (isModified)
            {
                LocalWidgetXml.Save(_local_widget_entity, _widgetConfigPath);
            }

            IsReady = true;
        }

        /// <summary>
        /// Copies only top-level files and overwrites existing ones.
        /// </summary>
        private void copy(string srcDir, string destDir)
        {
            var dirInfo = new DirectoryInfo(srcDir);
            foreach (var fileInfo in dirInfo.GetFiles())
            {
                string destDirFullPath = Path.Combine(destDir, fileInfo.Name);
                fileInfo.CopyTo(destDirFullPath, true);
            }
        }
    }
}
