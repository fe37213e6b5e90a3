/*
 * Loads a task package, a zip archive, by extracting it into a cache folder under the data
 * directory. It checks that the thumbnail and index page are present and that the index page
 * contains the template library key, then reads the package's metadata from info.xml. System tasks
 * go under SysUnzip and user tasks under UserUnzip, in a subfolder per parent root ID; a user task
 * can also be reopened from its cached folder without the archive. Two static dictionaries record
 * the cache folders found on disk and those loaded since, and ReleaseCache deletes the ones never
 * loaded. Instances come only from the static load methods.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using ZennoLix.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Utility;
using File = System.IO.File;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// 任務檔(*.tsk)。此檔內容為一個壓縮檔(zip)，內含一個範本畫面(首頁 + 版型設計)。
   /// 因此，用來描述畫面所需要的感應區、離線影片等檔案，都會出現在此壓縮檔中。
   /// </summary>
   public class TaskFileInfo
   {
      /// <summary>
      /// Empty when no load has run or the last load failed; otherwise it holds the full path of
      /// the extracted folder.
      /// </summary>
      public string              UnzipPath { get { return _unzipPath; } private set { _unzipPath = value; } }
      public Guid                UUID      { get { return _uuid; }      private set { _uuid = value; } }
      public string              Name      { get { return _name; }      private set { _name = value; } }
      public string              Version   { get { return _version; }   private set { _version = value; } }
      public string ThumbnailPath { get { return Path.Combine(UnzipPath, Presentation.STR_THUMBNAIL); } }

      public TemplateSpecialType        TemplateSpecialType              { get { return _specialType; } set { _specialType = value; } }
      /// <summary>
      /// Returns the size read from info.xml when one was given; otherwise it reads the thumbnail
      /// image size on every get without storing it.
      /// </summary>
      public Size        Resolution   
      { 
         get 
         { 
            if (!_resolution.IsEmpty)
               return _resolution; 

            Size size = new Size();
            CommonAPIs.GetImageResolution(new Uri(ThumbnailPath), out size);
            return size;
         } 
         
         private set { _resolution = value; } 
      }
      /// <summary>
      /// Stored as the EmptyLayout bit of DesignCategory, so setting it to false clears only that
      /// bit and leaves the category bits as they are.
      /// </summary>
      public bool IsEmptyLayout    { get { return HasDesignType(DesignType.EmptyLayout); }    private set { if(value) DesignCategory |= DesignType.EmptyLayout;       else DesignCategory &= ~DesignType.EmptyLayout; } }
      /// <summary>
      /// Stays -1 unless a v1 info.xml has an emptylayout element with a count.
      /// </summary>
      public int  ZoneCount        { get { return _zone_count; }          private set { _zone_count = value; }     }

      /// <summary>
      /// True only when every bit of dtype is set. Unknow is zero, so it always gives true, and a
      /// combined value such as Retail | QSR needs both bits.
      /// </summary>
      public bool HasDesignType(DesignType dtype) { return (this.DesignCategory & dtype) == dtype; }

      private DesignType DesignCategory                  { get { return _design_category; }  set { _design_category = value; } }
      private IEnumerable<string> ProductFilterKeys      { get { return _productfilterkey; } }
      private IEnumerable<string> SearchKeys             { get { return _searchKey; } }

      public static readonly string STR_UNZIP_DIR = "TaskUnzip";
      public static readonly string STR_SYSUNZIP  = "SysUnzip";
      public static readonly string STR_USERUNZIP = "UserUnzip";
      private static readonly string XML_INFO_FILE_NAMESPACE_V1 = "http://schemas.signapps.org/sign-config-file-1.0";

      /// <summary>
      /// Keyed by full folder path. Each is null until the first load of its kind, when it is
      /// filled with every existing cache folder marked false; each successful load then marks its
      /// own folder true.
      /// </summary>
      private static Dictionary<string, bool> s_CacheUserTaskUnzipDir = null;
      private static Dictionary<string, bool> s_CacheSysTaskUnzipDir  = null;
      public static void ReleaseCache()
      {
         _release_cache(s_CacheUserTaskUnzipDir);
         _release_cache(s_CacheSysTaskUnzipDir);
      }

      /// <summary>
      /// For each entry marked false whose folder still exists, deletes the folder, then deletes
      /// its parent if no subdirectories are left. For a user task the parent is its parent root
      /// folder; for a system task it is SysUnzip itself. Entries stay in the dictionary
      /// afterwards.
      /// </summary>
      private static void _release_cache(Dictionary<string, bool> dir)
      {
         if (null == dir)
            return;

         foreach (var pair in dir)
         {
            bool bRefCount = pair.Value;
            string f = pair.Key;
            // bRefCount: True - 正在使用，不能刪除
            if (true != bRefCount)
            {
               var info = new DirectoryInfo(f);
               if (info.Exists)
               {
                  var parent = info.Parent;
                  DirectoryIO.Delete(info.FullName);
                  if (parent.EnumerateDirectories().Count() == 0)
                     DirectoryIO.Delete(parent.FullName);
               }
            }
         }
      }

      /// <summary>
      /// Builds the system cache first, so folders left from earlier runs are recorded before this
      /// one is marked in use. The archive's existence is checked later, in _update_unzip_path. On
      /// failure the result is null and the error text is in errorMessage.
      /// </summary>
      public static TaskFileInfo LoadSysTask(string strTaskFilePath, out string errorMessage)
      {
         errorMessage = string.Empty;
         if (null == s_CacheSysTaskUnzipDir)
            _create_cache_sys_task_unzip_dir();

         var unzipRootDir = System.IO.Path.Combine(Manager.Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_SYSUNZIP);
         var taskInfo = new TaskFileInfo();
         var result = taskInfo._loadTask(strTaskFilePath, unzipRootDir, TaskFileInfo.TaskType.SYSLOC);
         if (result.IsFault)
         {
            errorMessage = result.ErrorMsg;
            return null;
         }

         s_CacheSysTaskUnzipDir[taskInfo.UnzipPath] = true;
         return taskInfo;
      }

      /// <summary>
      /// Walks two levels, parent root folder then task folder, to match the
      /// UserUnzip/parentRootID/task layout. The system variant below walks one level because
      /// system tasks have no parent folder.
      /// </summary>
      private static void _create_cache_user_task_unzip_dir()
      {
         s_CacheUserTaskUnzipDir = new Dictionary<string,bool>();
         var dir  = Path.Combine(Manager.Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_USERUNZIP);
         var dirInfo = new DirectoryInfo(dir);
         if (!dirInfo.Exists)
            return;

         foreach (var topDirInfo in dirInfo.EnumerateDirectories())
            foreach (var subDirInfo in topDirInfo.EnumerateDirectories())
               s_CacheUserTaskUnzipDir[subDirInfo.FullName] = false;
      }

      private static void _create_cache_sys_task_unzip_dir()
      {
         s_CacheSysTaskUnzipDir = new Dictionary<string,bool>();
         var dir  = Path.Combine(Manager.Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_SYSUNZIP);
         var dirInfo = new DirectoryInfo(dir);
         if (!dirInfo.Exists)
            return;

         foreach (var subDirInfo in dirInfo.EnumerateDirectories())
            s_CacheSysTaskUnzipDir[subDirInfo.FullName] = false;
      }

      /// <param name="parentRootID">用於區分不同的父Root</param>
      public static TaskFileInfo LoadUserTask(string strTaskFilePath, string parentRootID, out string errorMessage)
      {
         // Unlike LoadSysTask, this checks the archive up front and returns before the cache is
         // built.
         if (!File.Exists(strTaskFilePath))
         {
            errorMessage = "Tsk file not exist. Path = " + strTaskFilePath;
            return null;
         }

         errorMessage = string.Empty;
         if (null == s_CacheUserTaskUnzipDir)
            _create_cache_user_task_unzip_dir();

         var unzipRootDir = Path.Combine(Manager.Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_USERUNZIP, parentRootID);
         var taskInfo = new TaskFileInfo();
         var result = taskInfo._loadTask(strTaskFilePath, unzipRootDir, TaskFileInfo.TaskType.USER);
         if (result.IsFault)
         {
            errorMessage = result.ErrorMsg;
            return null;
         }

         s_CacheUserTaskUnzipDir[taskInfo.UnzipPath] = true;
         return taskInfo;
      }

      /// <summary>
      /// Opens an already extracted user task without its archive. The folder name is the
      /// ConvertToZennoLixID form of taskID, the same name _update_unzip_path gives an archive
      /// whose file name is a GUID. Any exception is reported through errorMessage with a null
      /// result.
      /// </summary>
      public static TaskFileInfo LoadUserTask(Guid parentRootID, Guid taskID, out string errorMessage)
      {
         if (null == s_CacheUserTaskUnzipDir)
            _create_cache_user_task_unzip_dir();

         string[] unzipPath = new string[] { Manager.Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_USERUNZIP, CommonAPIs.ConvertToZennoLixID(parentRootID), CommonAPIs.ConvertToZennoLixID(taskID) };
         var path = Path.Combine(unzipPath);

         try
         {
            var taskInfo = new TaskFileInfo();
            var dirInfo = new DirectoryInfo(path);
            var result = taskInfo._load_from_directory(dirInfo);
            if (result.IsFault)
            {
               errorMessage = result.ErrorMsg;
               return null;
            }

            s_CacheUserTaskUnzipDir[taskInfo.UnzipPath] = true;
            errorMessage = string.Empty;
            return taskInfo;
         }
         catch(Exception e)
         {
            errorMessage = e.Message;
            return null;
         }
      }

      private TaskFileInfo()
      {
         _clear_property();
      }

      private string _unzipPath = string.Empty;
      private Guid   _uuid      = Guid.Empty;
      private string _name      = string.Empty;
      private string _version   = string.Empty;
      private string _tskfilepath = string.Empty;

      private TemplateSpecialType        _specialType = TemplateSpecialType.None;
      private Size           _resolution  = Size.Empty;
      private int            _zone_count  = -1;
      private List<string>   _productfilterkey = new List<string>();
      private List<string>   _searchKey          = new List<string>();

      /// <summary>
      /// Flag values that are ORed together from the designtype tokens in info.xml; EmptyLayout
      /// shares this field with the four categories.
      /// </summary>
      [Flags] 
      public enum DesignType
      {
         Unknow        = 0x00,
         EmptyLayout   = 0x01, 

         Education     = 0x02,  // 教育
         Hospitality   = 0x04,  // 醫療
         Retail        = 0x08,  // 零售
         QSR           = 0x10   // 餐飲
      }
      private DesignType _design_category = DesignType.Unknow;

      private enum TaskType
      {
         UNKNOWN,
         USER,
         SYSLOC
      }
      /// <summary>
      /// The steps run in order: reset, choose the folder, extract if needed, validate, then read
      /// info.xml. Any failure after the folder is chosen deletes it, even one reused from an
      /// earlier run, and empties UnzipPath. Only extraction fills error, so a validation or
      /// info.xml failure gives the message with no error detail.
      /// </summary>
      private CommonResult _loadTask(string srcTskFilePath, string unzipRootFolderPath, TaskType type)
      {
         _clear_property();

         var result = _update_unzip_path(srcTskFilePath, unzipRootFolderPath, type);
         if (result.IsFault)
            return CommonResult.Fail(result);

         string error = string.Empty;
         if (_extract_task_file(srcTskFilePath, unzipRootFolderPath, type, out error) && _is_unzip_file_valid() && _load_info_file())
            return CommonResult.Success();

         if (Directory.Exists(UnzipPath))
            DirectoryIO.Delete(UnzipPath);

         UnzipPath = string.Empty;
         return CommonResult.Fail("[_loadTask] failed. Error = " + error);
      }

      /// <summary>
      /// An invalid cache folder only fails and is left on disk, while a folder whose info.xml can
      /// be read in neither format is deleted.
      /// </summary>
      private CommonResult _load_from_directory(DirectoryInfo dirInfo)
      {
         _clear_property();
         if (!dirInfo.Exists)
            return CommonResult.Fail("task file cache path does not exist");

         this.UnzipPath = dirInfo.FullName;

         if (!_is_unzip_file_valid())
            return CommonResult.Fail("invalid task file cache");

         if (_load_info_file())
            return CommonResult.Success();

         // 清除無法正確讀取的 info.xml (可能有因為版號格式不符而無法讀取)
         if (Directory.Exists(UnzipPath))
            DirectoryIO.Delete(UnzipPath);

         UnzipPath = string.Empty;
         return CommonResult.Fail("[_load_from_directory] failed.");
      }

      /// <summary>
      /// Extracts only into a newly created folder, or into a user task's existing folder that
      /// fails validation, unpacking over what is already there. An existing system folder is
      /// reused as it is; its name is built from the archive's last write time.
      /// </summary>
      private bool _extract_task_file(string srcTskFilePath, string unzipRootFolderPath, TaskType type, out string errorMessage)
      {
         errorMessage = string.Empty;
         var unzipFolder = new DirectoryInfo(UnzipPath);
         bool bNeedUnzip = false;
         if (!Directory.Exists(UnzipPath))
         {
            Directory.CreateDirectory(UnzipPath);
            bNeedUnzip = true;
         }
         else if (TaskType.USER == type && !_is_unzip_file_valid())
            bNeedUnzip = true;

         bool result = true;
         if (bNeedUnzip)
            result = CommonAPIs.ExtractZip(new Uri(srcTskFilePath), new DirectoryInfo(UnzipPath), out errorMessage);

         return result;
      }

      /// <summary>
      /// Sets UnzipPath only; nothing is created here. A system task Foo.tsk gets
      /// root/Foo.&lt;Id.NewFromTime(last write time)&gt;, and a user task with a GUID file name
      /// gets root/&lt;ConvertToZennoLixID of that GUID&gt;. Any other user name gets
      /// Id.NewFromTime(creation time) followed by at most four leading characters of the name, so
      /// menus.tsk ends in menu and ab.tsk ends in ab.
      /// </summary>
      private CommonResult _update_unzip_path(string srcTskFilePath, string unzipRootFolderPath, TaskType type)
      {
         if (!File.Exists(srcTskFilePath))
            return CommonResult.Fail("File 'srcTskFilePath' not exist. Path = " + srcTskFilePath);

         if (string.IsNullOrEmpty(unzipRootFolderPath))
            return CommonResult.Fail("Folder 'unzipRootFolderPath' not exist. Path = " + unzipRootFolderPath);

         if (type == TaskType.SYSLOC)
         {
            var fileTime = File.GetLastWriteTime(srcTskFilePath);
            UnzipPath = Path.Combine(unzipRootFolderPath, string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(srcTskFilePath), Id.NewFromTime(fileTime).ToString()));
         }
         else
         {
            Guid taskID;
            if (Guid.TryParse(Path.GetFileNameWithoutExtension(srcTskFilePath), out taskID))
               UnzipPath = Path.Combine(unzipRootFolderPath, CommonAPIs.ConvertToZennoLixID(taskID));
            else
            {
               var fileCreateTime = File.GetCreationTime(srcTskFilePath);
               var fileName = Path.GetFileNameWithoutExtension(srcTskFilePath);
               UnzipPath = Path.Combine(unzipRootFolderPath, string.Format("{0}{1}", Id.NewFromTime(fileCreateTime).ToString(), fileName.Substring(0, Math.Min(4, fileName.Length))));
            }
         }

         return CommonResult.Success();
      }

      /// <summary>
      /// Lets a load start from a blank state; the filter and search key lists are cleared rather
      /// than replaced.
      /// </summary>
      private void _clear_property()
      {
         this.UnzipPath      = string.Empty;
         this.UUID           = Guid.Empty;
         this.Name           = string.Empty;
         this.Version        = string.Empty;
         this.Resolution     = Size.Empty;
         this.DesignCategory = DesignType.Unknow;
         this.ZoneCount      = -1;
         _productfilterkey.Clear();
         _searchKey.Clear();
      }

      /// <summary>
      /// Tries the namespaced v1 layout first and falls back to the older root layout only when v1
      /// reports failure.
      /// </summary>
      private bool _load_info_file()
      {
         var fileinfo = new FileInfo(Path.Combine(UnzipPath, Presentation.STR_INFO_XML));
         if (!fileinfo.Exists)
            return false;

         return (_load_info_file_v1(fileinfo) || _load_info_file_v0(fileinfo));
      }

      /// <summary>
      /// A missing uuid, version or name element, or a bad GUID, number or specialType name, throws
      /// into the catch. The catch blanks the three required values, so the result is false.
      /// Optional elements are skipped when absent, and no external resources are resolved while
      /// the document loads.
      /// </summary>
      private bool _load_info_file_v1(FileInfo infofile)
      {
         try
         {
            var doc = new XmlDocument { XmlResolver = null }; doc.Load(infofile.FullName);
            var nsmr = new XmlNamespaceManager(doc.NameTable);
            nsmr.AddNamespace("sign", XML_INFO_FILE_NAMESPACE_V1);

            var templateNode = doc.SelectSingleNode("/sign:template", nsmr);
            var uuidNode = templateNode.SelectSingleNode("sign:uuid", nsmr);
            this.UUID = new Guid(uuidNode.InnerText);

            var versionNode = templateNode.SelectSingleNode("sign:version", nsmr);
            this.Version = versionNode.InnerText;

            var nameNode = templateNode.SelectSingleNode("sign:name", nsmr);
            this.Name = nameNode.InnerText;

            var productfilterkeyNode = templateNode.SelectSingleNode("sign:productfilterkey", nsmr);
            if(null != productfilterkeyNode)
               foreach (var filter in _get_token(productfilterkeyNode.InnerText))
                  _productfilterkey.Add(filter);

            var resolutionNode = templateNode.SelectSingleNode("sign:resolution", nsmr);
            if (null != resolutionNode)
            {
               var widthNode = resolutionNode.SelectSingleNode("sign:width", nsmr);
               var heightNode = resolutionNode.SelectSingleNode("sign:height", nsmr);
               this.Resolution = new System.Drawing.Size(Convert.ToInt32(widthNode.InnerText), Convert.ToInt32(heightNode.InnerText));
            }

            var specialTypeNode = templateNode.SelectSingleNode("sign:specialType", nsmr);
            if(null != specialTypeNode)
               _specialType = (TemplateSpecialType)Enum.Parse(typeof(TemplateSpecialType), specialTypeNode.InnerText);

            var isEmptyLayoutNode = templateNode.SelectSingleNode("sign:emptylayout", nsmr);
            if (null != isEmptyLayoutNode)
            {
               this.IsEmptyLayout = true;
               var zoneCountNode = isEmptyLayoutNode.SelectSingleNode("sign:count", nsmr);
               this.ZoneCount = Convert.ToInt32(zoneCountNode.InnerText);
            }

            // Each token that parses as a DesignType, ignoring case, is ORed into the category,
            // and all others are lowercased into the search keys. For example, Retail, qsr,
            // Outdoor gives Retail | QSR and the key outdoor. Enum.TryParse also accepts numbers,
            // so 3 sets EmptyLayout | Education.
            var designTypeNode = templateNode.SelectSingleNode("sign:designtype", nsmr);
            if (null != designTypeNode)
               foreach (var d in _get_token(designTypeNode.InnerText))
               {
                  var dtype = DesignType.Unknow;
                  if (Enum.TryParse(d, true, out dtype))
                     this.DesignCategory |= dtype;
                  else
                     _searchKey.Add(d.ToLower());
               }
         }
         catch
         {
            this.UUID    = Guid.Empty;
            this.Name    = string.Empty;
            this.Version = string.Empty;
         }

         return (UUID != Guid.Empty && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Version));
      }

      /// <summary>
      /// Splits on commas, trims each piece and drops the ones left empty, so a, ,b gives a and b.
      /// </summary>
      private IEnumerable<string> _get_token(string src)
      {
         var tokens = new List<string>();
         foreach (var t in src.Split(','))
         {
            var token = t.Trim();
            if (!string.IsNullOrEmpty(token))
               tokens.Add(token);
         }

         return tokens;
      }

      /// <summary>
      /// Older layout under a root element: version and name are required and no uuid is read. The
      /// orientation element holds the resolution, and emptylayout is parsed as boolean text. Any
      /// exception blanks version and name, so the result is false.
      /// </summary>
      private bool _load_info_file_v0(FileInfo fileinfo)
      {
         try
         {
            var doc = new XmlDocument { XmlResolver = null }; doc.Load(fileinfo.FullName);
            var node = doc.SelectSingleNode("root");

            XmlNode item = null;
            item = node.SelectSingleNode("version");
            this.Version = item.InnerText;

            item = node.SelectSingleNode("name");
            this.Name = item.InnerText;

            item = node.SelectSingleNode("orientation");
            if (null != item)
            {
               var widthNode = item.SelectSingleNode("width");
               var heightNode = item.SelectSingleNode("height");
               this.Resolution = new System.Drawing.Size(Convert.ToInt32(widthNode.InnerText), Convert.ToInt32(heightNode.InnerText));
            }

            item = node.SelectSingleNode("emptylayout");
            if (item != null)
               this.IsEmptyLayout = Convert.ToBoolean(item.InnerText);

            item = node.SelectSingleNode("customizeinfo");
            if (null != item)
               foreach (var filter in item.SelectSingleNode("productfilterkey").InnerText.Split(','))
                  if (filter.Trim() != "")
                     _productfilterkey.Add(filter.Trim());
         }
         catch
         {
            this.Version = string.Empty;
            this.Name = string.Empty;
         }

         return (!string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(Name));
      }

      /// <summary>
      /// A folder counts as a task only if the thumbnail and the index page both exist and the
      /// index page text contains TEMPLATE_LIB_KEY. The whole index page is read to check this.
      /// </summary>
      private bool _is_unzip_file_valid()
      {
         if (!File.Exists(Path.Combine(UnzipPath, Presentation.STR_THUMBNAIL)))
            return false;

         var indexFilePath = Path.Combine(UnzipPath, Presentation.STR_INDEX_HTML);
         if (!File.Exists(indexFilePath))
            return false;

         return File.ReadAllText(indexFilePath).Contains(Presentation.TEMPLATE_LIB_KEY);
      }

      /// <summary>
      /// A task with no product filter keys is never filtered out. Otherwise it is filtered out
      /// unless productfilterKey exactly equals one of the keys, so with keys A and B, a returns
      /// true.
      /// </summary>
      public bool IsFilterOut(string productfilterKey)
      {
         if (ProductFilterKeys.Count() <= 0)
            return false;

         return (!ProductFilterKeys.Contains(productfilterKey));
      }

      /// <summary>
      /// Zips sourceDirectory into taskFilename; the error message from CreateZip is dropped and
      /// only success or failure is returned.
      /// </summary>
      public static bool CreateTaskFile(DirectoryInfo sourceDirectory, string taskFilename)
      {
         string errorMsg;
         var r = CommonAPIs.CreateZip(new Uri(taskFilename), sourceDirectory, out errorMsg);
         return r;
      }

   }
}
