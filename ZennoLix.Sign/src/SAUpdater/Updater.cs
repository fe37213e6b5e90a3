/*
 * Checks a server manifest for a newer version and downloads its installer.
 * CheckUpdateAvailableAsync runs on a thread-pool task: it builds the manifest URI, loads and
 * filters the manifest through UpdateXml, and may switch to a manifest on an alternate server. It
 * then compares versions and confirms that the .msi answers with HTTP 200, storing its URI in
 * m_serverMsiUri. DownloadAsync fetches that stored URI with a reused WebClient, so it depends on
 * a prior successful check, and WebClient events become UpdateProgressChanged and UpdateCompleted.
 */
using SAUpdater.FileFormat;
using SAUpdater.MUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace SAUpdater
{
   /// <summary>
   /// Passed to UpdateCompleted; DownloadFilePath is set only for a download that ended without
   /// cancel or error.
   /// </summary>
   public class UpdateCompleteEventArgs : EventArgs
   {
      /// <summary>
      /// Get/Set the flag "if update process is cancelled"
      /// </summary>
      public bool IsCancel
      {
         get;
         internal set;
      }
      /// <summary>
      /// Get/Set the path of the download file
      /// </summary>
      public string DownloadFilePath
      {
         get;
         internal set;
      }
      /// <summary>
      /// Get/Set the reason why update fails
      /// </summary>
      public string Reason
      {
         get;
         internal set;
      }
   }

   /// <summary>
   /// Built only through its two factory methods: a "no update" result carries just a reason, while
   /// an available one carries the version text and the manifest.
   /// </summary>
   public class UpdateCheckResult
   {
      /// <summary>
      /// Get the flag "if new version is available"
      /// </summary>
      public bool IsUpdateAvailable
      {
         get;
         private set;
      }
      /// <summary>
      /// Set the new version
      /// </summary>
      public string NewVersion
      {
         get;
         private set;
      }
      /// <summary>
      /// Set the new feature
      /// </summary>
      public string NewFeature
      {
         get;
         private set;
      }
      /// <summary>
      /// Get/Set the reason if update is not available
      /// </summary>
      public string Reason
      {
         get;
         private set;
      }

      public UpdateXml UpdateInfo
      {
         get;
         private set;
      }
      public static UpdateCheckResult CreateNoUpdateResult(string reason)
      {
         return new UpdateCheckResult()
         {
            IsUpdateAvailable = false,
            Reason = reason
         };
      }

      public static UpdateCheckResult CreateUpdateAvailableResult(string newVersion, string newFeature = null, UpdateXml updateInfo = null)
      {
         return new UpdateCheckResult()
         {
            IsUpdateAvailable = true,
            NewVersion = newVersion,
            NewFeature = newFeature,
            UpdateInfo = updateInfo
         };
      }
   }



   public class Updater
   {
      Uri m_serverMsiUri;
      WebClient m_downloadAgent;
      String m_downloadLocalFilePath;

      public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteEventArgs args);

      public delegate void UpdateProgressChangeEventHandler(object sender, UpdateProgressChangedEventArgs args);
      public event UpdateProgressChangeEventHandler UpdateProgressChanged;
      public event UpdateCompleteEventHandler UpdateCompleted;

      /// <summary>
      /// False until the first download creates the WebClient; afterwards it follows
      /// WebClient.IsBusy.
      /// </summary>
      public bool IsBusy
      {
         get {
            if (m_downloadAgent == null) {
               return false;
            } return m_downloadAgent.IsBusy; }
      }

      static Updater c_Instance;



      /// <summary>
      /// Lazily created shared instance, so check state and download state are shared by all
      /// callers.
      /// </summary>
      public static Updater GetInstance()
      {
         if (c_Instance == null)
         {
            c_Instance = new Updater();
         }

         return c_Instance;
      }

      

      public Task<UpdateCheckResult> CheckUpdateAvailableAsync(string serverLink, string productCode, string xmlFileName, Guid upgradeCode, Version currentVersion, bool silent, int deployLevel)
      {
         return Task.Factory.StartNew(() => {
            UpdateXml xmlResult = null;
            Uri serverLinkUri = new Uri(serverLink);
            UriBuilder builder = new UriBuilder(serverLinkUri);
            // The manifest lives under the server path, then the product code, then the file name.
            // With deployLevel 2 the path becomes server path, product code, "2", file name.
            builder.Path = System.IO.Path.Combine(builder.Path, productCode, xmlFileName);
            if (deployLevel > 0)
            {
               UriBuilder levelbuilder = new UriBuilder(serverLinkUri);
               builder.Path = System.IO.Path.Combine(levelbuilder.Path, productCode, deployLevel.ToString(), xmlFileName);
            }
            // A null result covers a missing file, network errors, a malformed manifest and no
            // product matching upgradeCode.
            xmlResult = UpdateXml.LoadFrom(builder.Uri, upgradeCode);
            if (xmlResult == null)
            {
               return UpdateCheckResult.CreateNoUpdateResult("Could not load the xml from the server.");
            }
            //!! support other download server
            if (xmlResult.OtherDownloadServer != null)
            {
               // The alternate manifest is looked for directly under the alternate server path
               // with the same file name and no product code. If it fails to load, the first
               // manifest is kept.
               UriBuilder otherServerBuilder = new UriBuilder(xmlResult.OtherDownloadServer);
               otherServerBuilder.Path = Path.Combine(otherServerBuilder.Path, xmlFileName);
               UpdateXml otherxmlResult = UpdateXml.LoadFrom(otherServerBuilder.Uri, upgradeCode);
               if (otherxmlResult != null)
               {
                  xmlResult = otherxmlResult;
               }
            }
            if (xmlResult.Version <= currentVersion)
            {
               return UpdateCheckResult.CreateNoUpdateResult(MUIHandler.GetMUIWording(Messages.UpdateUnAvailableMessage, null));
            }

            string serverMsiPath = xmlResult.File;
            String ext = System.IO.Path.GetExtension(serverMsiPath);

            // File stays empty when the main module has no usable file element, and an empty path
            // has no extension, so such a manifest stops here.
            if ((!ext.Equals(".msi", StringComparison.InvariantCultureIgnoreCase)))
            {
               return UpdateCheckResult.CreateNoUpdateResult("Could not get the path of the new installer.");
            }

            // Stored for the later DownloadAsync; a check that returns before this line leaves the
            // previously stored URI in place.
            m_serverMsiUri = new Uri(serverMsiPath);
            //check http exists
            if (!_check_http_exist(m_serverMsiUri))
            {
               return UpdateCheckResult.CreateNoUpdateResult("Could not connect to " + m_serverMsiUri?.ToString());
            }
            return UpdateCheckResult.CreateUpdateAvailableResult(xmlResult.Version.ToString(), string.Empty, xmlResult);

         });
      }


      /// <summary>
      /// Creates the folder when needed, then starts an asynchronous download to folder plus name;
      /// the outcome is reported only through UpdateCompleted.
      /// </summary>
      public void DownloadAsync(String localDownloadFolder, string name)
      {
         if (!Directory.Exists(localDownloadFolder))
         {
            Directory.CreateDirectory(localDownloadFolder);
         }

         if (Directory.Exists(localDownloadFolder))
         {
            if (m_downloadAgent == null)
            {
               m_downloadAgent = new WebClient();
            }
            else
            {
               // Detaching before attaching keeps exactly one handler of each kind on the reused
               // WebClient, so each progress or completion event is forwarded once.
               m_downloadAgent.DownloadProgressChanged -= _download_progress_changed;
               m_downloadAgent.DownloadFileCompleted -= _download_completed;
            }

            m_downloadAgent.DownloadProgressChanged += new DownloadProgressChangedEventHandler(_download_progress_changed);
            m_downloadAgent.DownloadFileCompleted += new AsyncCompletedEventHandler(_download_completed);
            m_downloadLocalFilePath = Path.Combine(localDownloadFolder, name);
            m_downloadAgent.DownloadFileAsync(m_serverMsiUri, m_downloadLocalFilePath);

         }


      }

      /// <summary>
      /// Cancel download from the server
      /// </summary>
      public void CancelDownload()
      {
         // Cancellation is asynchronous; the outcome arrives later through _download_completed
         // with Cancelled set.
         if (m_downloadAgent != null && m_downloadAgent.IsBusy)
         {
            m_downloadAgent.CancelAsync();
         }
      }

      /// <summary>
      /// Close the dedicated download thread
      /// </summary>
      public void Close()
      {
         // Stops a running download and detaches the handlers so no further events are forwarded;
         // the WebClient itself is kept for reuse.
         if (m_downloadAgent != null)
         {
            if (m_downloadAgent.IsBusy)
            {
               m_downloadAgent.CancelAsync();
            }
            m_downloadAgent.DownloadProgressChanged -= _download_progress_changed;
            m_downloadAgent.DownloadFileCompleted -= _download_completed;
         }
      }

      void _download_progress_changed(object sender, DownloadProgressChangedEventArgs e)
      {
         if (UpdateProgressChanged != null)
         {
            UpdateProgressChanged(this, new UpdateProgressChangedEventArgs()
            {
               Progress = e.ProgressPercentage
            });
         }
      }

      /// <summary>
      /// Maps the three WebClient outcomes: a cancel sets IsCancel with a fixed reason, an error
      /// passes its message with no path, and success passes the stored local path. Nothing is
      /// raised when there are no subscribers.
      /// </summary>
      void _download_completed(object sender, AsyncCompletedEventArgs e)
      {
         if (UpdateCompleted != null)
         {
            if (e.Cancelled)
            {
               UpdateCompleted(this, new UpdateCompleteEventArgs()
               {
                  IsCancel = true,
                  DownloadFilePath = null,
                  Reason = "User cancels the download."
               });
            }
            else if (e.Error != null)
            {
               UpdateCompleted(this, new UpdateCompleteEventArgs()
               {
                  IsCancel = false,
                  DownloadFilePath = null,
                  Reason = e.Error.Message
               });
            }
            else
            {
               UpdateCompleted(this, new UpdateCompleteEventArgs()
               {
                  IsCancel = false,
                  DownloadFilePath = m_downloadLocalFilePath,
                  Reason = null
               });
            }
         }
         
      }

      /// <summary>
      /// Sends a GET request and treats only status 200 as existing. WebRequest throws WebException
      /// for error statuses such as 404, which the catch turns into false; a non-HTTP URI makes the
      /// cast yield null and also ends in false. The response is closed in finally.
      /// </summary>
      bool _check_http_exist(Uri uri)
      {
         bool isSuccess = false;
         HttpWebResponse webResponse = null;
         try
         {
            HttpWebRequest webRequest = WebRequest.Create(uri) as HttpWebRequest;
            webResponse = webRequest.GetResponse() as HttpWebResponse;
            isSuccess = (webResponse.StatusCode == HttpStatusCode.OK);
         }
         catch
         {
            isSuccess = false;
         }
         finally
         {
            if (webResponse != null)
            {
               webResponse.Close();
            }
         }
         return isSuccess;
      }
   }
}
