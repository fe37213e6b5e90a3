/*
 * Exports a translated playlist to a local or removable folder. Script files go to a root folder
 * under the target path, media files go to a content folder inside it, and an optional password is
 * written as config.xml at the target root. Do prepares the translation and calls
 * _export_to_local_path, which asks the user before reusing an existing export folder and repeats
 * the whole copy on certain IO errors. _copy_export_files runs the copies through CopyFileExecutor
 * in a round-robin queue, then deletes top-level files in the two folders that the export did not
 * write. Cancel only sets the status, which the copy queue and each executor poll.
 */
using ZennoLix.Sign.Player;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ZennoLix.Localization;
using ZennoLix.Utility;
using ZennoLix.Adapi;

namespace ZennoLix.Sign.Exporter
{
    public class ExportToUsbJob : ExportBaseJob
    {
        #region Data Member

        /// <summary>
        /// Caps both the per-file copy attempts in _copy_export_files and the whole-export retries
        /// in _export_to_local_path.
        /// </summary>
        private const int EXPORT_TO_USB_MAX_RETRY_COUNT = 10;

        private readonly string EXPORT_FILENAME_CONFIG_XML = "config.xml";

        private string _password = string.Empty;

        #endregion

        #region Constructor & Destructor

        public ExportToUsbJob(Playlist source, Uri location, string password, ExportDataProvider dataProvider) : base(source, location, ExportMode.USB, dataProvider)
        {
            _password = password;
        }

        #endregion

        #region Public Function Member

        public override void Cancel()
        {
            // Setting Cancel is the only cancel signal: the copy queue stops between files and
            // each executor stops between chunks.
            JobStatus = ExportJobStatus.Cancel;
        }

        /// <summary>
        /// A USB export has no players to take out, so nothing is removed and the job goes on.
        /// </summary>
        public override IEnumerable<Guid> Cancel(IEnumerable<Guid> playerIDs)
        {
            return Enumerable.Empty<Guid>();
        }

        public override void Do()
        {
            string hint;
            TranslatedData translatedData = this.CheckAndGetTranslateData(out hint);
            if(translatedData == null)
            {
                // A cancel made while the translated files were copied stays a cancel.
                if (JobStatus != ExportJobStatus.Cancel)
                    JobStatus = ExportJobStatus.Fail;
                return;
            }
            // A cancel that came in after the translation was ready ends the job here, with the
            // status left as Cancel.
            if (JobStatus == ExportJobStatus.Cancel)
            {
                return;
            }

            // The final true argument makes an existing export folder prompt the user before
            // anything is copied.
            if (_export_to_local_path(translatedData.Data, _exportLocation, _password, true))
            {
                if (JobStatus != ExportJobStatus.Cancel)
                {
                    JobStatus = ExportJobStatus.Success;
                }
            }
            else if (JobStatus != ExportJobStatus.Cancel)
            {
                JobStatus = ExportJobStatus.Fail;
            }
        }

        #endregion



        #region Private Member - Export

        

        private bool _export_to_local_path(TranslateResult exportInfo, Uri rootpath, string password, bool confirmOverwrite)
        {
            string basePath = rootpath.LocalPath;
            string destFolder = Path.Combine(basePath, exportInfo.RootDir);
            string mediaFolder = Path.Combine(destFolder, exportInfo.ContentDir);

            var retryCount = 0;
            string failedReason = string.Empty;

            // retryCount runs from 0 up to the cap, so the copy is tried at most 11 times.
            while (retryCount <= EXPORT_TO_USB_MAX_RETRY_COUNT)
            {
                try
                {
                    // The overwrite prompt appears only on the first pass; a false from
                    // InvokeWarning or a Cancel set by the handler aborts with false.
                    if (confirmOverwrite && Directory.Exists(destFolder) && retryCount == 0)
                    {
                        var checkOverrideWarning = new ExportWarningEventArgs(string.Format("{0}{1}{2}{3}{4}",
                                LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.1", true), Environment.NewLine + Environment.NewLine,
                                LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.2", true), Environment.NewLine,
                                LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.3", true)), true);
                        if (InvokeWarning(checkOverrideWarning) == false || checkOverrideWarning.Cancel)
                        {
                            return false;
                        }
                    }
                    // A normal return, true or false, ends the loop; only exceptions lead to
                    // another pass.
                    return _copy_export_files(basePath, destFolder, mediaFolder, password, ref exportInfo);
                }
                catch (FileNotFoundException e)
                {
                    // File-not-found and too-long-path errors are caught ahead of the general
                    // IOException handler and end the export without a retry.
                    failedReason = string.Format("{0}{1}{2}", LangManager.GetInstance().Text("Text.Export.Failed", true), Environment.NewLine + Environment.NewLine, e.Message);
                    break;
                }
                catch (PathTooLongException)
                {
                    failedReason = string.Format(LangManager.GetInstance().Text("Text.Warning.ExportPathTooLong", true), mediaFolder);
                    break;
                }
                catch (IOException e)
                {
                    failedReason = string.Format("{0}{1}{2} {3}", LangManager.GetInstance().Text("Text.Export.Failed", true),
                          Environment.NewLine + Environment.NewLine, basePath, e.Message);
                    
                    // Masking with (1 << 16) - 1, that is 0xFFFF, keeps the low 16 bits of the
                    // HRESULT, so 0x80070020 gives 32. Only 32 and 33 lead to a retry; other IO
                    // errors end the loop.
                    long hashr = Marshal.GetHRForException(e) & ((1 << 16) - 1);
                    if (32 == hashr || 33 == hashr)
                    {
                        if (retryCount < EXPORT_TO_USB_MAX_RETRY_COUNT) // 最後一輪不需要再詢問用戶是否retry, 否則它會停住等用戶回答.
                        {
                            var retryWarning = new ExportWarningEventArgs(failedReason, true);
                            retryWarning.Retry = true;
                            // Before each retry except the last, the user is asked; declining or
                            // setting Cancel ends the export with false.
                            if (InvokeWarning(retryWarning) == false || retryWarning.Cancel)
                            {
                                return false;
                            }
                        }
                        ++retryCount;
                        continue;
                    }
                    break;
                }
            }
            // Reached after a break or after the last retry, so every such path returns false.
            return false;
        }

        /// <summary>
        /// Lists only the files directly inside destFolder and mediaFolder and deletes those whose
        /// lowercased full path is not in validfilepath; subfolders are left alone. All deletes
        /// share one try, so the first failing delete ends the pass without an error.
        /// </summary>
        private void _remove_unnessesory_files(string destFolder, string mediaFolder, IEnumerable<string> validfilepath)
        {
            List<FileInfo> removeList = new List<FileInfo>();

            foreach (string path in new string[] { destFolder, mediaFolder })
            {
                DirectoryInfo info = new DirectoryInfo(path);
                FileInfo[] removeExecutors = info.GetFiles();
                foreach (FileInfo x in removeExecutors)
                {
                    if (validfilepath.Contains(x.FullName.ToLower()))
                    {
                        continue;
                    }
                    removeList.Add(x);
                }
            }

            try
            {
                foreach (FileInfo f in removeList)
                {
                    f.Delete();
                }
            }
            catch
            {
            }
        }

        private bool _copy_export_files(string basePath, string destFolder, string mediaFolder, string psw, ref TranslateResult exportInfo)
        {
            // copy_executor_q holds copies still to be tried, copy_raise_warning_q holds those
            // that used up their attempts, and copy_store_q holds those that succeeded. The return
            // value depends on the first two being empty.
            LinkedList<CopyFileExecutor> copy_executor_q = new LinkedList<CopyFileExecutor>();
            LinkedList<CopyFileExecutor> copy_raise_warning_q = new LinkedList<CopyFileExecutor>();
            LinkedList<CopyFileExecutor> copy_store_q = new LinkedList<CopyFileExecutor>();


            try
            {
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                foreach (TransFileInfo scriptFile in exportInfo.ScriptFiles)
                {
                    // Scripts always overwrite, while media files (false) are skipped when the
                    // destination already has the same size and write time.
                    copy_executor_q.AddLast(new CopyFileExecutor(this, scriptFile.SourceFile, Path.Combine(destFolder, scriptFile.TransedValue), true));
                }

                if (!Directory.Exists(mediaFolder))
                    Directory.CreateDirectory(mediaFolder);

                foreach (TransFileInfo mediaFile in exportInfo.ContentFiles)
                {
                    copy_executor_q.AddLast(new CopyFileExecutor(this, mediaFile.SourceFile, Path.Combine(mediaFolder, mediaFile.TransedValue), false));
                }

                if (!string.IsNullOrEmpty(psw))
                {
                    // Configure the LAN password
                    string tmp = string.Empty;

                    // The time-of-day suffix, for example 1432059876 for 14:32:05.9876, gives the
                    // temporary config file a distinct name in the temp folder.
                    string suffix = DateTime.Now.ToString("HHmmssffff");
                    tmp = Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().TmpPath, suffix + EXPORT_FILENAME_CONFIG_XML);

                    var configXml = new PlayerConfigFile();
                    configXml.Security.Password = psw;
                    ZennoLix.Utility.Xml.SerializeToXml(configXml, tmp);
                    // The config file is copied to the target root, outside destFolder and
                    // mediaFolder, so the cleanup below never looks at it.
                    copy_executor_q.AddLast(new CopyFileExecutor(this, tmp, Path.Combine(basePath, EXPORT_FILENAME_CONFIG_XML), true));
                }

                // remove all files that are not included in the play list.
                var validfilepath = new List<string>();
                // Collected before copying so that files left over from earlier exports can be
                // recognised afterwards.
                foreach (var x in copy_executor_q)
                {
                    validfilepath.Add(x.DestFilePath.ToLower());
                }

                CopyFileExecutor copyExecutor = copy_executor_q.FirstOrDefault();
                // A failed copy goes to the back of the queue, so the other files are tried before
                // it again. A file that fails every time is tried 10 times, with CopyFileExecutor
                // waits of 0 to 9 s (45 s in total), and then moves to copy_raise_warning_q on its
                // next turn.
                while (copyExecutor != null && this.JobStatus != ExportJobStatus.Cancel)
                {
                    copy_executor_q.RemoveFirst();
                    if (EXPORT_TO_USB_MAX_RETRY_COUNT <= copyExecutor.ExecuteCount) // Check retry fail or not
                    {
                        copy_raise_warning_q.AddLast(copyExecutor);
                        copyExecutor = copy_executor_q.FirstOrDefault();
                        continue;
                    }

                    if (copyExecutor.CopyFile()) // Copy pass add to copy_store_q
                    {
                        copy_store_q.AddLast(copyExecutor);
                        copyExecutor = copy_executor_q.FirstOrDefault();
                        continue;
                    }
                    copy_executor_q.AddLast(copyExecutor); // Copy fail add to back of queue
                    copyExecutor = copy_executor_q.FirstOrDefault();
                }
                // Cleanup runs whenever the job was not cancelled, including when some files ended
                // up in the warning queue.
                if (this.JobStatus != ExportJobStatus.Cancel)
                {
                    _remove_unnessesory_files(destFolder, mediaFolder, validfilepath);
                }
            }
            finally
            {
                // Disposing every executor clears its job reference. Exceptions from CopyFile
                // other than access-denied pass through here to the catches in
                // _export_to_local_path.
                foreach (var x in copy_executor_q)
                {
                    x.Dispose();
                }
                foreach (var x in copy_raise_warning_q)
                {
                    x.Dispose();
                }
                foreach (var x in copy_store_q)
                {
                    x.Dispose();
                }
            }
            // After a cancel, unprocessed executors stay in copy_executor_q, so the result is
            // false.
            return (copy_executor_q.Count == 0 && copy_raise_warning_q.Count == 0);
        }

        #endregion
    }
}
