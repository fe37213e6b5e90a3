/*
 * Drives the user-facing update flow on top of the shared Updater. StartUpdate validates its
 * settings, checks that the server's host resolves, and works out the installed version. It then
 * asks Updater to check the manifest, and the continuation runs on the caller's synchronization
 * context. That continuation either reports why no update applies or opens a download dialog. The
 * dialog's actions start, skip or cancel the download, and Updater's progress and completion
 * events feed the dialog and end in an InstallerDownloadCompleted notification. Each step is
 * appended to a timestamped log file in the download folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using SAUpdater;
using SAUpdater.FileFormat;
using SAUpdater.MUI;
using SAUpdater.UI;

namespace SAUpdater
{

   /// <summary>
   /// Result sent to InstallerDownloadCompleted. IsFault is true for every outcome except a
   /// successful download, including cancellations and "no update" messages.
   /// </summary>
   public class InstallerDownloadCompleteEventArgs : EventArgs
   {
      /// <summary>
      /// Get the flag "if cancel the download action"
      /// </summary>
      public bool IsCancel
      {
         get;
         private set;
      }
      /// <summary>
      /// Get the flag "if there is some error during download"
      /// </summary>
      public bool IsFault
      {
         get;
         private set;
      }
      /// <summary>
      /// Get the local file path where setup.msi was saved
      /// </summary>
      public string DownloadFilePath
      {
         get;
         private set;
      }
      /// <summary>
      /// Get the reason why could not finish download process
      /// </summary>
      public string Reason
      {
         get;
         private set;
      }
      /// <summary>
      /// Create the argument for notifying success info in UI thread
      /// </summary>
      /// <param name="downloadPath"></param>
      /// <returns></returns>
      public static InstallerDownloadCompleteEventArgs CreateDownloadSuccessArgs(string downloadPath)
      {
         return new InstallerDownloadCompleteEventArgs()
         {
            IsCancel = false,
            IsFault = false,
            DownloadFilePath = downloadPath,
            Reason = null
         };
      }
      /// <summary>
      /// Create the argument for notifying fail info in UI thread
      /// </summary>
      /// <param name="isCancel"></param>
      /// <param name="reason"></param>
      /// <returns></returns>
      public static InstallerDownloadCompleteEventArgs CreateDownloadFailArgs(bool isCancel, string reason)
      {
         return new InstallerDownloadCompleteEventArgs()
         {
            IsCancel = isCancel,
            IsFault = true,
            DownloadFilePath = null,
            Reason = reason
         };
      }
   }

   /// <summary>
   /// Raised before any dialog appears and carries the parsed manifest of the newer version.
   /// </summary>
   public class SoftwareUpdateInfoChangedEventArgs : EventArgs
   {
      public UpdateXml UpdateInfo
      {
         get;
         internal set;
      }
      public bool IsNewVersionDetect
      {
         get;
         internal set;
      }
   }



   public class InstallerUpdateWrapper
   {
      /// <summary>
      /// Instance returned by GetInstance, which uses the default download folder; other instances
      /// can still be built with the public constructor.
      /// </summary>
      static InstallerUpdateWrapper c_Instance;

      TextWriter _logWriter;

      /// <summary>
      /// File name under the download folder that Updater saves the installer to.
      /// </summary>
      public static readonly string LOCAL_UPDATE_FILENAME = "update.msi";

      public delegate void InstallerDownloadCompletedHandler(object sender, InstallerDownloadCompleteEventArgs args);
      public event InstallerDownloadCompletedHandler InstallerDownloadCompleted;

      public delegate void SoftwareUpdateInfoChangedHandler(object sender, SoftwareUpdateInfoChangedEventArgs args);
      public event SoftwareUpdateInfoChangedHandler UpdateInfoChanged;

      public String UpdateServerLocation
      {
         get; set;
      }
      public Guid UpgradeCode
      {
         get; set;
      }
      public string ProductName
      {
         get; set;
      }

      public string ProductCode
      {
         get; set;
      }

      public String UpdateXmlName
      {
         get; set;
      }
      // When the application is in the latest version (or server does not have the xml file), 
      // we could set this value 'true' to Notify users. (normal and silent updates use this)
      public bool NotifyWhenNoUpdateAvailable
      {
         get; set;
      }

      /// <summary>
      /// When true, an available update is only announced through UpdateInfoChanged and no download
      /// dialog is opened.
      /// </summary>
      public bool OnlyCheckUpdateInfo
      {
         get; set;
      }

      /// <summary>
      /// Values above zero make Updater look for the manifest in a subfolder named after the level.
      /// </summary>
      public int DeployLevel
      {
         get; set;
      }

      public bool TurnOnLog
      {
         get; set;
      }

      /// <summary>
      /// Shared Updater singleton; its IsBusy state blocks a new check while a download runs.
      /// </summary>
      Updater _updater;
      DownloadDialog _downloadDialog;
      String _localDownloadFolder;
      String _logFilePath;

      /// <summary>
      /// Lazily creates the instance on the first call, using the default download folder.
      /// </summary>
      public static InstallerUpdateWrapper GetInstance()
      {
         if (c_Instance == null)
         {
            c_Instance = new InstallerUpdateWrapper();
         }

         return c_Instance;
      }

      /// <summary>
      /// Create an instance with the local folder where downloaded setup.msi is saved (auto-create if not exist)
      /// </summary>
      /// <param name="localDownloadFolder"></param>
      public InstallerUpdateWrapper(string localDownloadFolder = null)
      {
         NotifyWhenNoUpdateAvailable = true;
         DeployLevel = 0;
         TurnOnLog = true;
         Guid code = Guid.Empty;
         // The parsed constant becomes the default upgrade code passed to Updater, which keeps
         // only product elements with this id. Guid.Empty here would disable that filter.
         Guid.TryParse("40C2E126-F367-4525-8530-C3F27DA9057A", out code);
         this.UpgradeCode = code;
         _updater = Updater.GetInstance();
         _localDownloadFolder = localDownloadFolder;
         if (string.IsNullOrEmpty(_localDownloadFolder))
         {
            _localDownloadFolder = Path.Combine(Path.GetTempPath(), "SignApp_Update");
         }
         // Only files directly in the folder are deleted, so an installer left by an earlier run
         // is cleared while subfolders stay. IO errors are swallowed and can leave _logFilePath
         // null, in which case Log fails silently and nothing is written.
         try
         {
            if (Directory.Exists(_localDownloadFolder))
            {
               //delete all the downloaded packages
               DirectoryInfo di = new DirectoryInfo(_localDownloadFolder);
               FileInfo[] fileList = di.GetFiles();
               foreach (FileInfo fl in fileList)
               {
                  fl.Delete();
               }
            }
            else
            {
               Directory.CreateDirectory(_localDownloadFolder);
            }
            // The seconds-resolution timestamp gives each instance its own log file.
            _logFilePath = Path.Combine(_localDownloadFolder, string.Format("setup_log_{0}.log", DateTime.Now.ToString("yyyyMMddHHmmss")));
         }
         catch (Exception) { };
      }


      /// <summary>
      /// Get the version from server, and if it's newer than the current version, download the setup.msi to local
      /// </summary>
      /// <param name="topWindow"></param>
      public void StartUpdate(Window topWindow = null, string currentVersion = null)
      {
         // A missing server, manifest name or product name makes the call return silently, with no
         // log, message box or event.
         if (string.IsNullOrEmpty(UpdateServerLocation))
         {
            return;
         }
         if (string.IsNullOrEmpty(UpdateXmlName))
         {
            return;
         }
         if (string.IsNullOrEmpty(ProductName))
         {
            return;
         }

         Log("----Property----," +
            "DeployLevel: " + DeployLevel.ToString() + "," +
             "ProductName: " + ProductName + "," +
             "Xml: " + UpdateXmlName + "," +
             "Server: " + UpdateServerLocation + "," +
             "UpgradeCode: " + UpgradeCode.ToString());

         if (_updater == null)
         {
            _updater = Updater.GetInstance();
         }
         // A download still running in the shared Updater is reported through the normal "no
         // update" path and ends the call.
         if (_updater.IsBusy)
         {
            _notify_ui_on_update_check("Last update is still in progress");
            return;
         }
         // Only a SocketException from name resolution is handled; an UpdateServerLocation that is
         // not an absolute URI makes new Uri throw out of StartUpdate.
         try
         {
            // check to make sure that the computer reaches the network of the update server
            System.Net.Dns.GetHostEntry(new Uri(UpdateServerLocation).Host);
         }
         catch (SocketException)
         {
            _notify_ui_on_update_check("The network is disconnected.");
            return;
         }

         string strVersion = string.Empty;
         // Version sources in order: an explicit argument, then the uninstall registry entry
         // matching ProductName, then the entry assembly's AssemblyFileVersion, and finally "0.0"
         // from a default Version.
         if (string.IsNullOrEmpty(currentVersion))
         {
            //get current version from installed registrys
            strVersion = _get_local_install_version();

            Log("Current Product Version (From installed app): " + strVersion);

            if (string.IsNullOrEmpty(strVersion))
            {
               var attributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
               if (attributes.Length > 0)
               {
                  strVersion = (attributes[0] as System.Reflection.AssemblyFileVersionAttribute).Version;
               }
               else
               {
                  strVersion = new Version().ToString();
               }
               Log("Current Product Version (From current exe): " + strVersion);
            }
         }
         else
         {
            strVersion = currentVersion;
            Log("Current Product Version (From UI input): " + strVersion);
         }


         if (string.IsNullOrEmpty(strVersion))
         {
            _notify_ui_on_update_check("Could not get the current version to compare.");
            return;
         }
         // strVersion must parse as a Version, or the constructor throws before the check starts.
         // The continuation is scheduled on the synchronization context current at this call, so
         // StartUpdate must run on the UI thread. FromCurrentSynchronizationContext throws when
         // there is no context, and the window code below needs that thread.
         _updater.CheckUpdateAvailableAsync(UpdateServerLocation, ProductCode, UpdateXmlName, UpgradeCode, new Version(strVersion), false, DeployLevel).
            ContinueWith(lastTask =>
            {
               // A faulted task, such as one from an unparsable server URI inside the check, and a
               // null result both land in the generic failure branch.
               if (lastTask.IsCompleted && !lastTask.IsFaulted && lastTask.Result != null)
               {
                  UpdateCheckResult result = lastTask.Result;

                  if (result.IsUpdateAvailable)
                  {
                     Log("Update is available: ");

                     if (UpdateInfoChanged != null)
                     {
                        UpdateInfoChanged(this, new SoftwareUpdateInfoChangedEventArgs()
                        {
                           UpdateInfo = result.UpdateInfo,
                           IsNewVersionDetect = result.IsUpdateAvailable
                        });
                     }

                     if (!OnlyCheckUpdateInfo)
                     {
                        //window exist
                        bool isAlreadyStartDownLoad = false;
                        // A window named "window_software_download" is treated as a dialog already
                        // opened by an earlier check, so it is restored and brought forward
                        // instead of opening a second one.
                        foreach (Window win in Application.Current.Windows)
                        {
                           if (win is Window)
                           {
                              if (win.Name.Equals("window_software_download", StringComparison.Ordinal))
                              {
                                 isAlreadyStartDownLoad = true;
                                 if (!win.IsVisible)
                                 {
                                    win.Show();
                                 }
                                 if (win.WindowState == WindowState.Minimized)
                                 {
                                    win.WindowState = WindowState.Normal;
                                 }
                                 win.Activate();
                                 // Setting Topmost and clearing it again lifts the window above
                                 // others without leaving it always on top.
                                 win.Topmost = true;
                                 win.Topmost = false;
                                 win.Focus();
                                 break;
                              }
                           }
                        }

                        if (!isAlreadyStartDownLoad)
                        {
                           // The dialog's user action event is the only path into the download;
                           // its owner is set only when a parent window was passed.
                           _downloadDialog = DownloadDialog.Create(ProductName, result.NewVersion, null);
                           _downloadDialog.UserActionUpdated += _downloadDialog_UserActionUpdated;
                           if (topWindow != null)
                           {
                              _downloadDialog.Owner = topWindow;
                           }
                           _downloadDialog.Show();
                        }
                     }
                  }
                  else
                  {
                     _notify_ui_on_update_check(result.Reason);
                  }
               }
               else
               {
                  _notify_ui_on_update_check("Unknown error. Update Task fails.");
               }
            }, TaskScheduler.FromCurrentSynchronizationContext());
      }

      #region internal function
      /// <summary>
      /// Each outcome routed here is logged and, if NotifyWhenNoUpdateAvailable is set, shown in a
      /// message box queued on the application dispatcher. It is also raised as a non-cancel fault,
      /// so "already up to date" reaches InstallerDownloadCompleted subscribers with IsFault true.
      /// </summary>
      void _notify_ui_on_update_check(string message)
      {
         Log(message);
         if (NotifyWhenNoUpdateAvailable)
         {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
               System.Windows.MessageBox.Show(message);
            }), DispatcherPriority.Normal);
         }
         if (InstallerDownloadCompleted != null)
         {
            InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(false, message));
         }
      }

      /// <summary>
      /// Opens the log file in append mode on each call, so no handle stays open between entries.
      /// Values are joined with CRLF and the whole block gets one timestamp prefix; write errors
      /// are ignored.
      /// </summary>
      void Log(params string[] values)
      {
         if (TurnOnLog)
         {
            if (values != null)
            {
               try
               {
                  using (_logWriter = new StreamWriter(_logFilePath, true, Encoding.UTF8))
                  {
                     string replaceMsg = string.Empty;
                     foreach (string vl in values)
                     {
                        replaceMsg = replaceMsg + vl + "\r\n";
                     }
                     _logWriter.WriteLine(_format_message(replaceMsg));
                  }
               }
               catch (Exception) { }
            }

         }
      }


      /// <summary>
      /// Reads installed products from the machine uninstall key. A 64-bit process opens the
      /// Wow6432Node view; a 32-bit process opens the plain path, which Windows redirects to that
      /// same view on 64-bit systems. Each subkey whose DisplayName equals ProductName, ignoring
      /// case, and that has a DisplayVersion adds a (version, install date) pair.
      /// </summary>
      string _get_local_install_version()
      {
         List<Tuple<string, string>> resultTuple = new List<Tuple<string, string>>();
         RegistryKey rk = null;
         if (IntPtr.Size == 8)
         {
            rk = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\", false);
         }
         else
         {
            rk = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\", false);
         }
         if (rk != null)
         {
            foreach (string subKey in rk.GetSubKeyNames())
            {
               RegistryKey appKey = rk.OpenSubKey(subKey);
               if (appKey != null)
               {

                  object ver = appKey.GetValue("DisplayName");
                  if (ver != null && string.Compare(ver.ToString(), ProductName, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                     Log("Matched ProductName: " + ProductName);
                     ver = appKey.GetValue("DisplayVersion");
                     if (ver != null)
                     {
                        string installVersion = ver.ToString();
                        string installDate = string.Empty;
                        ver = appKey.GetValue("InstallDate");
                        if (ver != null)
                        {
                           installDate = ver.ToString();
                        }
                        resultTuple.Add(Tuple.Create<string, string>(installVersion, installDate));
                     }
                  }
                  appKey.Close();
                  appKey = null;
               }
            }
            rk.Close();
            rk = null;

         }

         // No matching entry gives an empty string, which sends StartUpdate on to the assembly
         // version.
         if (resultTuple.Count == 0)
         {
            return string.Empty;
         }
         else
         {
            string maxVersion = resultTuple[0].Item1;
            string maxDate = resultTuple[0].Item2;
            if (resultTuple.Count > 1)//find max version & date
            {
               // The first entry is the starting pick even without a date, and later entries
               // without an InstallDate are skipped. A later date replaces both version and date;
               // otherwise a larger version string replaces only the version. Both are culture
               // string comparisons, not numeric ones, so "9.0" beats "10.0" because '9' sorts
               // after '1'.
               for (int i = 1; i < resultTuple.Count; i++)
               {
                  if (!string.IsNullOrEmpty(resultTuple[i].Item2))
                  {
                     if (string.Compare(resultTuple[i].Item2, maxDate) > 0)
                     {
                        maxVersion = resultTuple[i].Item1;
                        maxDate = resultTuple[i].Item2;
                     }
                     else if (string.Compare(resultTuple[i].Item1, maxVersion) > 0)
                     {
                        maxVersion = resultTuple[i].Item1;
                     }
                  }
               }
            }

            return maxVersion;
         }
      }



      #endregion

      /// <summary>
      /// Acts on the dialog's choice. DoUpdate starts the download through the shared Updater, and
      /// SkipUpdate reports a cancel at once. CancelUpdate stops a running download, whose end then
      /// arrives through updater_UpdateCompleted, or reports a cancel directly if none is running.
      /// </summary>
      void _downloadDialog_UserActionUpdated(object sender, UserActionUpdateEventArgs doUpdateArgs)
      {
         Log("Action : " + doUpdateArgs.ActionType);
         switch (doUpdateArgs.ActionType)
         {

            case UserActionUpdateEventArgs.UserAction.DoUpdate:
               {
                  if (_updater != null)
                  {
                     _updater.UpdateProgressChanged += updater_UpdateProgressChanged;
                     _updater.UpdateCompleted += updater_UpdateCompleted;
                     // The download uses the installer URI stored by Updater during the last check
                     // that reached the .msi step.
                     _updater.DownloadAsync(_localDownloadFolder, LOCAL_UPDATE_FILENAME);
                  }
               }
               break;
            case UserActionUpdateEventArgs.UserAction.SkipUpdate:
               {
                  if (InstallerDownloadCompleted != null)
                  {
                     InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, "User do not want to download the new version."));
                  }
               }
               break;

            case UserActionUpdateEventArgs.UserAction.CancelUpdate:
               {
                  if (_updater != null && _updater.IsBusy)
                  {
                     _updater.CancelDownload();
                  }
                  else
                  {
                     if (InstallerDownloadCompleted != null)
                     {
                        InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, "Download process is being cancelled..."));
                     }
                  }
               }
               break;
         }

      }

      /// <summary>
      /// The dialog is closed and the result raised only when InstallerDownloadCompleted has
      /// subscribers. A failed download arrives with IsCancel false and no path, so it takes the
      /// "could not get the path" branch and its error text appears only in the log.
      /// </summary>
      void updater_UpdateCompleted(object sender, UpdateCompleteEventArgs args)
      {
         Log("[Update complete] IsCancel: " + args.IsCancel + ", Download Path: " + args.DownloadFilePath + ", Reason: " + args.Reason);
         if (InstallerDownloadCompleted != null)
         {
            if (args.IsCancel)
            {
               InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, args.Reason));
            }
            else
            {
               _downloadDialog.Close();

               //check if the file sucessfully downloaded
               if (string.IsNullOrEmpty(args.DownloadFilePath) || !File.Exists(args.DownloadFilePath))
               {
                  InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(false, "Could not get the path of the download file"));
               }
               else
               {
                  InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadSuccessArgs(args.DownloadFilePath));
               }


            }
         }
      }

      void updater_UpdateProgressChanged(object sender, UpdateProgressChangedEventArgs args)
      {
         // Runs for each progress event from Updater and writes into the dialog created by the
         // check that started this download.
         _downloadDialog.Progress = args.Progress;
      }

      /// <summary>
      /// Prefixes the message with the current time in the current culture's default format,
      /// followed by four spaces.
      /// </summary>
      string _format_message(string msg)
      {
         return string.Format("{0}    {1}", System.DateTime.Now.ToString(), msg);
      }




   }
}
