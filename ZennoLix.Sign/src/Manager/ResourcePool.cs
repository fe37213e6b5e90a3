/*
 * Manages a local directory of derived and cached files: shell thumbnails, cropped or stretched
 * images sized for sign zones, full-screen widget packages and local copies of cloud URLs. StartUp
 * must run first, because it sets the directory, the file limit and the Recent store that every
 * cache lookup and unique-name lookup goes through. Files made from local sources are named from
 * the source name, its last-write ticks and the crop parameters, so a file already in the pool is
 * reused and a source edit leads to a new name. Each reuse stamps the file's last-access time, and
 * Close cancels running downloads and then deletes the least recently accessed files once the
 * limit is passed. Cloud files are checked against server metadata, downloaded in the background
 * under a temporary name, renamed to include an MD5 prefix and announced through
 * UrlCacheFileUpdated.
 */
using System;
using System.IO;
using ZennoLix.Sign.Model;
using System.Drawing;
using System.Net;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using ZennoLix.Sign.Model.Playloops;
using Microsoft.WindowsAPICodePack.Shell;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// 1. 雲端檔名的組成格式為下：
    ///    $hash(url)_$filename_$md5前4碼.extension
    /// 2. 產短片的格式為下：
    ///    $filename_$getlasttimeticks_$width_$posX_$posY_$width_$height_$specialType.extension
    /// 3. 資源也有一個預設的檔案數目上限。
    /// </summary>
    public class ResourcePool
    {
        #region Public Members
        /// <summary>
        /// Fixed value exposed through AdditinalLength; nothing else in this class reads it.
        /// </summary>
        private const int ADDITINAL_LENGTH = 60;
        /// <summary>
        /// Set by StartUp and read only by Close, as the file count above which trimming starts.
        /// </summary>
        private int m_MaxFiles;
        /// <summary>
        /// Empty until StartUp runs; FilesCount and every generated path are built from it, so
        /// StartUp has to come before any other call.
        /// </summary>
        private string m_ResourcePoolDir = string.Empty;
        /// <summary>
        /// Store supplied by StartUp that keeps URL cache entries and the names made by
        /// GenerateUniqueName; cloud lookups, RemoveCache, SetUrlCacheFile and thumbnails all
        /// dereference it.
        /// </summary>
        private Recent m_Recent;

        /// <summary>
        /// Call GetCloudServerUrlCacheFile(Uri) or GetCloudServerUrlCacheFile(Uri, bool) 之後，
        /// 如果 cache 的檔案已不是最新檔，會重新下載最新檔，但因為下載費時，所以 
        /// GetCloudServerUrlCacheFile 仍會返回目前快取的快取檔案資訊，當下載完成
        /// 會發出此事件。
        /// 此事件的 UrlCacheFileInfo.LocalFilePath 目前會是新的快取檔案路徑，而 
        /// UrlCacheFileInfo.Url 則是原本 GetCloudServerUrlCacheFile 的參數 url。
        /// </summary>
        public event EventHandler<UrlCacheFileUpdatedEventArgs> UrlCacheFileUpdated;

        static ResourcePool c_Instance;
        /// <summary>
        /// 取得 ResourcePool singleton 實體。
        /// </summary>
        /// <returns>ResourcePool singleton 實體。</returns>
        public static ResourcePool GetInstance()
        {
            // Created on first request with no locking; later calls return the same instance.
            if (null == c_Instance)
            {
                c_Instance = new ResourcePool();
            }

            return c_Instance;
        }
        #endregion  // Public Interface

        #region implementation
        /// <summary>
        /// Download clients still running, keyed by URL, so Close can cancel them; the completion
        /// handler removes each entry.
        /// </summary>
        private ConcurrentDictionary<Uri, WebClient> _webClientDownloadAsync = new ConcurrentDictionary<Uri, WebClient>();
        /// <summary>
        /// One lock shared by registration, Close and the completion handler, so cancelling and
        /// promoting a finished download never interleave.
        /// </summary>
        private object _lockobjWebClient = new object();

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private ResourcePool() { }

        /// <summary>
        /// 暫存檔的數目。
        /// </summary>
        private int FilesCount
        {
            get
            {
                // Counts every file in the pool directory, including temporary downloads,
                // thumbnails and widgets, not only cache entries.
                return Directory.GetFiles(m_ResourcePoolDir).Length;
            }
        }

        /// <summary>
        /// 暫存檔目錄。
        /// </summary>
        public string WorkingPath
        {
            // Empty string until StartUp has run.
            get { return m_ResourcePoolDir; }
        }

        /// <summary>
        /// 檔名的附加長度。
        /// </summary>
        public int AdditinalLength
        {
            get { return ADDITINAL_LENGTH; }
        }

        /// <summary>
        /// 啟始 resource pool 系統。
        /// </summary>
        /// <param name="resource_pool_path">暫存路徑。</param>
        /// <param name="max_files_count_in_resource_pool"> 最大暫存數目。</param>
        public void StartUp(string resource_pool_path, int max_files_count_in_resource_pool, Recent recent)
        {
            m_MaxFiles = max_files_count_in_resource_pool;
            m_ResourcePoolDir = resource_pool_path;
            // Creating the directory when it is missing keeps the later file writes into it from
            // failing.
            if (!Directory.Exists(m_ResourcePoolDir))
            {
                Directory.CreateDirectory(m_ResourcePoolDir);
            }

            // Kept for every cache and unique-name lookup made after StartUp.
            m_Recent = recent;
        }

        /// <summary>
        /// 狀態的保存及檔案的清除。
        /// </summary>
        public void Close()
        {
            //取消未完成的 cloud file download
            if (!_webClientDownloadAsync.IsEmpty)
            {
                // Held while cancelling so the completion handler cannot remove entries or promote
                // a file while the map is being cleared.
                lock (_lockobjWebClient)
                {
                    foreach (var webclient in _webClientDownloadAsync.Values)
                    {
                        // CancelAsync makes the completion event report Cancelled, so the handler
                        // skips promoting the partial file.
                        webclient.CancelAsync();
                    }
                    _webClientDownloadAsync.Clear();
                }
            }

            int count = this.FilesCount;
            //
            // 清除過期的暫存檔。
            //
            if (count > m_MaxFiles)
            {
                // Sorted by last-access time, oldest first, as stamped by _markAccessTime.
                string[] files = _getSortedFilesByUsedTime();
                // Deletes indices 0 through count - m_MaxFiles; with 12 files and a limit of 10
                // that removes three files, the least recently accessed ones.
                for (int i = 0; i <= count - m_MaxFiles; i++)
                {
                    File.Delete(files[i]);
                }
            }
        }

        /// <summary>
        /// 取得 uri 的圖像縮圖。
        /// </summary>
        /// <param name="src">來源路徑。</param>
        /// <returns>縮圖路徑。</returns>
        public Uri GetVideoThumbnail(Uri src)
        {
            // video.png is returned when no shell thumbnail can be produced.
            Uri thumbnailPath = new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "video.png"));
            return _get_windows_thumbnail(src, thumbnailPath);
        }

        /// <summary>
        /// 取得 videoin 的縮圖。
        /// </summary>
        /// <returns>縮圖路徑。</returns>
        public Uri GetVideoinThumbnail()
        {
            // A fixed icon; no file is generated.
            return new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "videoin.png"));
        }

        public Uri GetIPTVThumbnail()
        {
            // A fixed icon from the internal images directory.
            return new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "iptv.jpg"));
        }
        
        /// <summary>
        /// 取得雲端檔案的快取檔案資訊。
        /// </summary>
        /// <param name="url">指向檔案的 URL。</param>
        /// <returns>快取檔案資訊。</returns>
        public UrlCacheFileInfo GetCloudServerUrlCacheFile(Uri url)
        {
            // A null URL returns null at once, without a lookup or a download.
            if (url == null)
                return null;

            // Entry left by an earlier download or by SetUrlCacheFile; null when this URL has
            // never been cached.
            var oldInfo = m_Recent.GetCacheFileInfo(url);

            var md5 = string.Empty;
            // Server metadata is fetched only when a valid old entry exists; if the entry is
            // missing or the metadata call fails, control falls through to the download below.
            if (oldInfo != null && oldInfo.IsValid && Weblib.CloudServerManager.GetInstance().GetFileMetaData(url, out var metadata))
            {
                // md5 keeps its value for the download task, which stores it on the new entry; if
                // it is empty, _add_urlcachefile hashes the downloaded file instead.
                metadata.TryGetValue("md5", out md5);

                if (!string.IsNullOrEmpty(md5))
                {
                    // _add_urlcachefile sets creation and last-write time to the same instant, so
                    // equal times mean the local copy has not been rewritten since it was cached.
                    if (File.GetCreationTime(oldInfo.LocalFilePath) == File.GetLastWriteTime(oldInfo.LocalFilePath))
                    {
                        //the locat file is the latest after downloaded!!
                        if (string.Equals(oldInfo.MD5, md5, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _markAccessTime(oldInfo.LocalFilePath);
                            return oldInfo;
                        }
                    }
                    else
                    {
                        // The local file was modified after caching, so the server's lastModified
                        // decides which side is newer.
                        metadata.TryGetValue("lastModified", out var lmString);
                        if (!string.IsNullOrEmpty(lmString))
                        {
                            if (DateTime.TryParse(lmString, out var dt))
                            {
                                //本機檔案下載之後被改過，且本機的編輯時間大於雲端
                                if (File.GetLastWriteTimeUtc(oldInfo.LocalFilePath) > dt)
                                {
                                    _markAccessTime(oldInfo.LocalFilePath);
                                    return oldInfo;
                                }

                                //不管是本機檔案被改過，或是上傳時間小於雲端時間，比較md5會是最準確的判斷依據
                                if (string.Equals(md5, Weblib.CommonAPIs.GetMD5(oldInfo.LocalFilePath), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    m_Recent.RemoveUrlCacheFileInfo(url);     //舊的 uri 移除
                                    var newInfo = new UrlCacheFileInfo { Url = url, MD5 = md5 };
                                    // The target name uses the same URL hash, file name and MD5
                                    // prefix, so it usually equals the old path; the file then
                                    // stays and only its creation and write times are reset, and
                                    // the equality check above passes next time.
                                    if (_add_urlcachefile(oldInfo.LocalFilePath, ref newInfo))
                                    {
                                        _markAccessTime(newInfo.LocalFilePath);
                                        return newInfo;
                                    }
                                    else
                                    {
                                        // If the entry cannot be registered again, the old copy is
                                        // removed and control continues to the download.
                                        try { File.Delete(oldInfo.LocalFilePath); } catch { }
                                    }
                                }
                            }
                            else  //parsing time failed
                            {
                                // A lastModified value that cannot be parsed keeps the local copy.
                                _markAccessTime(oldInfo.LocalFilePath);
                                return oldInfo;
                            }
                        }
                    }
                }
            }

            //url 有檔案需下載或更新
            Task.Factory.StartNew(() =>
            {
                // The temporary name is the URL hash code plus the file name inside the pool;
                // _add_urlcachefile later renames it to add the MD5 prefix. For example, a URL
                // ending in /media/logo.png with hash 12345 downloads to 12345_logo.png.
                var tmpPath = Path.Combine(m_ResourcePoolDir, string.Format("{0}_{1}", url.GetHashCode().ToString(), Path.GetFileName(url.LocalPath)));

                WebClient webClient = new WebClient();
                // The completion handler promotes the file, and it runs after this method has
                // returned.
                webClient.DownloadFileCompleted += _WebClient_DownloadFileCompleted;
                lock (_lockobjWebClient)
                {
                    // Registered before the download starts so Close can cancel it.
                    _webClientDownloadAsync.TryAdd(url, webClient);
                }

                UrlCacheFileInfo urlCacheFile = new UrlCacheFileInfo() { Url = url, MD5 = md5 };
                // The tuple passes the temporary path and the pending entry to the completion
                // handler through UserState.
                webClient.DownloadFileAsync(url, tmpPath, new Tuple<string, UrlCacheFileInfo>(tmpPath, urlCacheFile));
            });

            //
            // 下載檔案中，回目前暫存的檔名傳回
            //
            var oldFileInfo = m_Recent.GetCacheFileInfo(url);
            // The download runs in the background, so the entry cached now, if any, is returned
            // meanwhile; UrlCacheFileUpdated announces the new file later.
            if (oldFileInfo != null && oldFileInfo.IsValid)
            {
                _markAccessTime(oldFileInfo.LocalFilePath);
                return oldFileInfo;
            }

            //
            // This is the first time to download this URL...
            //
            return null;
        }
        /// <summary>
        /// set URL cache file
        /// </summary>
        /// <param name="localFile">local file path</param>
        /// <param name="url">URL</param>
        internal void SetUrlCacheFile(string localFile, Uri url)
        {
            // The local file is registered where it is, not copied into the pool, and its MD5 is
            // computed from its content.
            var newInfo = new UrlCacheFileInfo { Url = url, LocalFilePath = localFile, MD5 = Weblib.CommonAPIs.GetMD5(localFile) };
            if (newInfo.IsValid)
            {
                // Registering also raises UrlCacheFileUpdated on a separate task.
                _add_urlcache_to_recent(newInfo);
            }
        }

        /// <summary>
        /// 移除快取，是目前只會有用於移除雲端的檔案
        /// </summary>
        /// <param name="url">key url</param>
        public void RemoveCache(Uri url)
        {
            // The entry is read straight from m_Recent, so no cloud check or download runs.
            var info = m_Recent.GetCacheFileInfo(url);
            if (info != null)
            {
                try
                {
                    // Failures to delete are ignored; the entry is removed from m_Recent either
                    // way.
                    File.Delete(info.LocalFilePath);
                }
                catch { }
            }
            m_Recent.RemoveUrlCacheFileInfo(url);
        }


        /// <summary>
        /// 取得文字縮圖。
        /// </summary>
        /// <param name="src">文字文件。</param>
        /// <returns>縮圖路徑。</returns>
        public Uri GetTextThumbnail(Uri src)
        {
            // Always the fixed text icon; src is not read.
            return new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "text.png"));
        }

        /// <summary>
        /// 取得圖片的縮圖。
        /// If the src is not accessible, use windows thumbnail API to get a good-looking thumbnail.
        /// </summary>
        /// <param name="src">圖片路徑。</param>
        /// <returns>縮圖路徑。</returns>
        public Uri GetFileThumbnail(Uri src)
        {
            // A null default makes this return null whenever no shell thumbnail can be made.
            return _get_windows_thumbnail(src, null);
        }

        /// <summary>
        /// 取得 WebURLItem 的縮圖。
        /// </summary>
        /// <param name="src">src。</param>
        /// <returns>縮圖路徑。</returns>
        public Uri GetMediaUrlThumbnail(Uri src)
        {
            // Only the Image and Video types map to icons; any other type throws
            // ArgumentException.
            switch (WebMediaPlayitem.GetWebMediaType(src))
            {
                case WebMediaPlayitem.WebMediaType.Image:
                    return new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "media-url-image.png"));
                case WebMediaPlayitem.WebMediaType.Video:
                    return new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "video.png"));
            }
            throw new ArgumentException("GetMediaUrlThumbnail src is not supported type");
        }

        /// <summary>
        /// 取出簽署使用的剪裁影像。
        /// </summary>
        /// <param name="srcUri">原始影片檔路徑。</param>
        /// <param name="zoneSize">zone 的大小。</param>
        /// <param name="targetWidth">螢幕的寬度，也是影片剪裁後的寬度。</param>
        /// <param name="ptLeftTop">影片剪裁左上角座標。</param>
        /// <param name="specialType">special type.</param>
        /// <returns>剪裁影像路徑。</returns>
        public Uri GetCroppedImage(Uri srcUri, Size zoneSize, int targetWidth, Point ptLeftTop, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            try
            {
                // Converts zone coordinates into a rectangle in source pixels; the result is
                // Rectangle.Empty when the image resolution cannot be read.
                var rect = _get_cropped_rect(srcUri.LocalPath, zoneSize, targetWidth, ptLeftTop);
                // The name encodes the source's write time, zone width, source rectangle and
                // special type, so an existing file with this name is exactly this crop and is
                // reused.
                string resourceFile = _getPoolFilename(srcUri, zoneSize.Width, rect, specialType);
                if (resourceFile != string.Empty)
                {
                    if (!File.Exists(resourceFile))
                    {
                        // Only a false result from _crop_image returns null here; exceptions are
                        // handled by the catch below.
                        if (!_crop_image(srcUri.LocalPath, resourceFile, zoneSize, targetWidth, ptLeftTop, specialType))
                        {
                            return null;
                        }
                    }
                    // Stamps the access time so Close treats this crop as recently used.
                    _markAccessTime(resourceFile);
                    return new Uri(resourceFile);
                }
                return null;
            }
            catch
            {
                // Any exception, including a failed image load, becomes a null result.
                return null;
            }
        }

        /// <summary>
        /// Get image fit according to sign zone size.
        /// </summary>
        /// <param name="srcUri">src uri</param>
        /// <param name="sizeZone">target size</param>
        /// <param name="specialType">special type.</param>
        /// <returns>uri of resigned image.</returns>
        public Uri GetFitImage(Uri srcUri, Size sizeZone, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            Size sizeImage;
            // If the resolution cannot be read, nothing is produced.
            if (CommonAPIs.GetImageResolution(srcUri, out sizeImage))
            {
                var rect_zone = new Rectangle(0, 0, sizeZone.Width, sizeZone.Height);

                Rectangle rectCrop;
                // Fit scales the image to lie inside the zone; rectCrop holds the scaled size and
                // the offset of the zone within it, which is negative along any axis where the
                // image is smaller than the zone.
                if (GetImageFillFitSetting(rect_zone, sizeImage, FitOption.Fit, out rectCrop))
                {
                    // The scaled width becomes targetWidth, so GetCroppedImage scales the source
                    // by rectCrop.Width divided by the image width.
                    return GetCroppedImage(srcUri, rect_zone.Size, rectCrop.Width, rectCrop.Location, specialType);
                }
            }
            return null;
        }

        /// <summary>
        /// Get image strech according to sign zone size.
        /// </summary>
        /// <param name="srcUri">src uri</param>
        /// <param name="sizeZone">target size</param>
        /// <param name="specialType">special type.</param>
        /// <returns>uri of resigned image.</returns>
        public Uri GetStrechImage(Uri srcUri, Size sizeZone, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            try
            {
                var rect_zone = new Rectangle(0, 0, sizeZone.Width, sizeZone.Height);

                // The name uses the full zone rectangle at the origin and always the None special
                // type.
                string resourceFile = _getPoolFilename(srcUri, sizeZone.Width, rect_zone, TemplateSpecialType.None);
                if (resourceFile != string.Empty)
                {
                    if (!File.Exists(resourceFile))
                    {
                        // Stretching ignores the aspect ratio; the whole source fills the zone.
                        if (!_strech_image(srcUri.LocalPath, resourceFile, sizeZone))
                        {
                            return null;
                        }
                    }
                    _markAccessTime(resourceFile);
                    return new Uri(resourceFile);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 將圖片填滿 zone 設定, to asp
        /// </summary>
        /// <param name="rect">結果為 true 時，rectCrop 裡的 (x, y) 值是影片剪裁的左上角 offset 值。</param>
        /// <param name="sizeImage">影片剪裁的左上角 offset 值</param>
        /// <param name="fitOption">影像填滿方式</param>
        /// <param name="rectCropped">結果為 true 時，rectCrop 裡的 (Width, Height) 是影片剪裁的大小。</param>
        /// <returns> 影片剪裁的 offset and size </returns>
        public bool GetImageFillFitSetting(Rectangle rect, Size sizeImage, FitOption fitOption, out Rectangle rectCropped)
        {
            // Width and Height receive the scaled image size, and X and Y the offset of the zone's
            // top-left corner inside that scaled image.
            rectCropped = new Rectangle();

            var sizeZone = new Size(rect.Width, rect.Height);

            // With Shrink, an image that already fits keeps its natural size and is only centered;
            // a larger one is handled like Fit.
            if (fitOption == FitOption.Shrink && sizeImage.Width <= sizeZone.Width && sizeImage.Height <= sizeZone.Height)
            {
                rectCropped.Height = sizeImage.Height;
                rectCropped.Width = sizeImage.Width;
            }
            else
            {
                // Fit and Shrink keep the whole image inside the zone; any other option fills the
                // zone and crops what overflows.
                bool fit = (fitOption == FitOption.Fit || fitOption == FitOption.Shrink) ? true : false;

                // Orientation codes: 'w' is wider than tall, 't' taller than wide, 's' square; the
                // pair of codes decides which value _reisze_image gets as scaleT.
                char zone = 's';
                if (sizeZone.Width > sizeZone.Height)
                {
                    zone = 'w';
                }
                else if (sizeZone.Width < sizeZone.Height)
                {
                    zone = 't';
                }

                char image = 's';
                if (sizeImage.Width > sizeImage.Height)
                {
                    image = 'w';
                }
                else if (sizeImage.Width < sizeImage.Height)
                {
                    image = 't';
                }

                // With the same orientation the aspect ratios are compared: if the image scaled to
                // the zone height is at least as wide as the zone, the image is relatively wider
                // and true is passed.
                if (zone == 'w' && image == 'w' || zone == 't' && image == 't') //square or box
                {
                    // Integer arithmetic; an image of 1600x900 in a 1920x1200 zone gives
                    // 1600*1200/900 = 2133, which is at least 1920, so true.
                    if (sizeImage.Width * sizeZone.Height / sizeImage.Height >= sizeZone.Width)
                    {
                        rectCropped.Size = _reisze_image(true, sizeZone, sizeImage, fit);
                    }
                    else
                    {
                        rectCropped.Size = _reisze_image(false, sizeZone, sizeImage, fit);
                    }
                }
                else if (zone == 'w' && image == 't')
                {
                    // A wide zone with a tall image. Fit example: a 1920x1080 zone and a 1000x2000
                    // image give a size of 540x1080, then X = floor((540-1920)/2) = -690 and Y =
                    // 0.
                    rectCropped.Size = _reisze_image(false, sizeZone, sizeImage, fit);
                }
                else if (zone == 'w' && image == 's')
                {
                    rectCropped.Size = _reisze_image(false, sizeZone, sizeImage, fit);
                }
                else if (zone == 't' && image == 'w')
                {
                    // A tall zone with a wide image: the image is relatively wider, so true.
                    rectCropped.Size = _reisze_image(true, sizeZone, sizeImage, fit);
                }
                else if (zone == 't' && image == 's')
                {
                    rectCropped.Size = _reisze_image(true, sizeZone, sizeImage, fit);
                }
                else if (zone == 's' && image == 'w')
                {
                    // A square zone with a wide image: the image is relatively wider, so true.
                    rectCropped.Size = _reisze_image(true, sizeZone, sizeImage, fit);
                }
                else if (zone == 's' && image == 't')
                {
                    // A square zone with a tall image: the image is relatively taller, so false.
                    rectCropped.Size = _reisze_image(false, sizeZone, sizeImage, fit);
                }
                else if (zone == 's' && image == 's')
                {
                    rectCropped.Size = _reisze_image(false, sizeZone, sizeImage, fit);
                }
                else
                {
                    return false;
                }
            }
            // Centers the zone on the scaled image. Fill example: a 1920x1080 zone and a 1000x2000
            // image give 1920x3840, so X = 0 and Y = floor((3840-1080)/2) = 1380.
            rectCropped.X = Convert.ToInt32(Math.Floor( Convert.ToDouble(rectCropped.Width - sizeZone.Width) / 2 ));
            rectCropped.Y = Convert.ToInt32(Math.Floor( Convert.ToDouble(rectCropped.Height - sizeZone.Height) / 2 ));
            return true;
        }

        /// <summary>
        /// Scales the image while keeping its aspect ratio so that one side equals the parent's
        /// side. Width is matched when scaleT and fit are both true or both false, height
        /// otherwise; so a relatively wider image (scaleT true) matches width under Fit and height
        /// under Fill.
        /// </summary>
        private Size _reisze_image(bool scaleT, Size sizeParent, Size sizeImage, bool fit)
        {
            // Aspect ratio as width divided by height; 1000x2000 gives 0.5.
            double rate = Convert.ToDouble(sizeImage.Width) / sizeImage.Height;
            Size newSizeImage = new Size();

            if (scaleT & fit || !scaleT && !fit)
            {
                newSizeImage.Width = sizeParent.Width;
                // Convert.ToInt32 rounds to the nearest integer, taking the even value at .5.
                newSizeImage.Height = Convert.ToInt32(newSizeImage.Width / rate);
            }
            else
            {
                newSizeImage.Height = sizeParent.Height;
                newSizeImage.Width = Convert.ToInt32(newSizeImage.Height * rate);
            }

            return newSizeImage;
        }

        /// <summary>
        /// Builds or reuses a widget package that shows srcImage full screen; returns null if the
        /// source file is missing or building fails.
        /// </summary>
        public Uri GetFullScreenWidget(Uri srcImage)
        {
            if (!File.Exists(srcImage.LocalPath))
                return null;

            try
            {
                // The name holds the source name and its write ticks, so an unchanged source
                // reuses the package already in the pool.
                string widgetPath = _get_fullscreen_widget_name(srcImage);
                if (widgetPath != string.Empty)
                {
                    if (!File.Exists(widgetPath))
                    {
                        if (!_create_fullscreen_widget(srcImage, widgetPath))
                        {
                            return null;
                        }
                    }
                    // Stamps the access time so Close keeps the widget as recently used.
                    _markAccessTime(widgetPath);
                    return new Uri(widgetPath);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion // 功能函式

        #region Misc
        /// <summary>
        /// 產生 pool 裡待存檔的檔名。
        /// </summary>
        /// <param name="srcUri">來源檔。</param>
        /// <param name="width">影片剪裁後的目標寬度。</param>
        /// <param name="rect">影片剪裁大小及左上角 offset。</param>
        /// <param name="specialType">special type.</param>
        /// <returns>影片存檔的檔名。</returns>
        private string _getPoolFilename(Uri srcUri, int width, Rectangle rect, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            try
            {
                // The source's write time in ticks ties the name to this version of the file. For
                // example, photo.jpg cropped for a 1920-wide zone from source rectangle
                // (0,0,1920,1080) gives photo_<ticks>_1920_0_0_1920_1080_<type>.jpg.
                DateTime tmModifed = File.GetLastWriteTime(srcUri.LocalPath);
                string filename = Path.GetFileNameWithoutExtension(srcUri.LocalPath);
                string extension = Path.GetExtension(srcUri.LocalPath);
                // The special type is written as its integer value.
                int specialTemplate = (int)specialType;

                return Path.Combine(m_ResourcePoolDir, string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}{8}",
                    filename, tmModifed.Ticks.ToString(), width.ToString(), rect.Left.ToString(), rect.Top.ToString(), rect.Width.ToString(), rect.Height.ToString(), specialTemplate, extension));
            }
            catch
            {
                // Failures such as an unreadable path yield an empty string, which callers treat
                // as no result.
                return string.Empty;
            }
        }

        /// <summary>
        /// 轉成 fullscreen widget 圖檔的路徑。
        /// </summary>
        /// <param name="srcImage">來源 Uri。</param>
        /// <returns>widget 檔名。</returns>
        private string _get_fullscreen_widget_name(Uri srcImage)
        {
            string fullscreenName;
            try
            {
                DateTime tmModifed = File.GetLastWriteTime(srcImage.LocalPath);
                string filename = Path.GetFileNameWithoutExtension(srcImage.LocalPath);

                // The .wgt name starts with fullscreen_ and holds the base name and write ticks.
                fullscreenName = Path.Combine(m_ResourcePoolDir, string.Format("fullscreen_{0}_{1}.wgt"
                    , filename, tmModifed.Ticks.ToString()));
            }
            catch
            {
                fullscreenName = string.Empty;
            }
            return fullscreenName;
        }

        /// <summary>
        /// 轉成 fullscreen widget 圖檔。
        /// </summary>
        /// <param name="srcImage">來源。</param>
        /// <param name="widgetpath">widget 目的路徑。</param>
        /// <returns>成功，傳回 true；失敗，傳回 false。</returns>
        private bool _create_fullscreen_widget(Uri srcImage, string widgetpath)
        {
            // Template widget read from the internal content directory; its content folder is the
            // base of the new package.
            WidgetFile wf_widgetSource = WidgetFile.GetWidgetFile(new Uri(Path.Combine(
                                                    Settings.GetInstance().InternalContentDir, "fullscreenImage.wgt")));

            // One scratch folder under TmpPath, reused by every call.
            string strTmpWidgetFolder = Path.Combine(Settings.GetInstance().TmpPath, "fullscreenImage");

            if (Directory.Exists(strTmpWidgetFolder))
            {
                // Cleared first so files left from an earlier image are not zipped into this
                // widget.
                DirectoryIO.Delete(strTmpWidgetFolder);
            }

            DirectoryIO.Copy(wf_widgetSource.ContentDir, strTmpWidgetFolder, true);
            string strImageNewPath = Path.Combine(strTmpWidgetFolder, Path.GetFileName(srcImage.LocalPath));

            // The image is copied next to the template content under its own file name.
            File.Copy(srcImage.LocalPath, strImageNewPath);

            FastZip fzZip = new FastZip();
            // Zips the folder, with subfolders, into widgetpath, with no file filter.
            fzZip.CreateZip(widgetpath, strTmpWidgetFolder, true, "");

            return true;
        }


        /// <summary>
        /// Maps zone coordinates, given at a scale where the image is targetWidth wide, back to
        /// source pixels by dividing by rate. A source 4000 wide with targetWidth 2000 gives rate
        /// 0.5, so point (100,50) and zone 960x540 become rectangle (200,100,1920,1080).
        /// </summary>
        private static Rectangle _get_cropped_rect(string srcFilePath, Size zoneSize, int targetWidth, Point ptLeftTop)
        {
            Size sizeImage;
            if (!CommonAPIs.GetImageResolution(new Uri(srcFilePath), out sizeImage))
                return Rectangle.Empty;


            double rate = Convert.ToDouble(targetWidth) / sizeImage.Width;
            return new Rectangle(Convert.ToInt32(ptLeftTop.X / rate)
                                , Convert.ToInt32(ptLeftTop.Y / rate)
                                , Convert.ToInt32(zoneSize.Width / rate)
                                , Convert.ToInt32(zoneSize.Height / rate));
        }

        /// <summary>
        /// Looks for a codec whose FormatID equals the format's Guid; null makes _save_image fall
        /// back to a plain Save without the quality setting.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {

            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves with a single Encoder.Quality parameter, 100 by default.
        /// </summary>
        private static void _save_image(Bitmap saveBmp, string dest, ImageFormat srcImageFormat, long qualityLevel = 100)
        {
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            EncoderParameter myEncoderParameter;
            myEncoderParameter = new EncoderParameter(myEncoder, qualityLevel);
            myEncoderParameters.Param[0] = myEncoderParameter;

            var imageCodecInfo = GetEncoder(srcImageFormat);
            if (imageCodecInfo != null)
                saveBmp.Save(dest, imageCodecInfo, myEncoderParameters);
            else
                saveBmp.Save(dest, srcImageFormat);
        }
        private static bool _crop_image(string srcFilePath, string dest, Size zoneSize, int targetWidth, Point ptLeftTop
            , TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            // An empty zone produces no file and returns false.
            if (zoneSize.IsEmpty)
                return false;

            using (System.Drawing.Image sourceImg = System.Drawing.Image.FromFile(srcFilePath))
            {
                var rect = _get_cropped_rect(srcFilePath, zoneSize, targetWidth, ptLeftTop);
                var rectTarget = new Rectangle(0, 0, zoneSize.Width, zoneSize.Height);

                // When the source maps one-to-one onto the zone at the origin and is already
                // targetWidth wide, the file bytes are copied unchanged.
                if (rect == rectTarget && sourceImg.Width == targetWidth)   // 檔案數據即為需求時，則直接copy ... 可提高 backup and restore 的效率
                {
                    File.Copy(srcFilePath, dest);
                    return true;
                }

                // Removes an earlier output before drawing the new one.
                if (File.Exists(dest))
                { File.Delete(dest); }

                // new Bitmap(width, height) is 32bpp ARGB, so areas the source does not cover stay
                // transparent.
                using (Bitmap bitmap = new Bitmap(zoneSize.Width, zoneSize.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // SourceCopy writes the source pixels, alpha included, without blending.
                        graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                        using (ImageAttributes imageAttrs = new ImageAttributes())
                        {
                            // Draws the source rectangle scaled into the whole zone; parts of the
                            // rectangle outside the image leave those areas undrawn.
                            graphics.DrawImage(sourceImg, rectTarget, rect.X, rect.Y, rect.Width, rect.Height, System.Drawing.GraphicsUnit.Pixel, imageAttrs);
                        }
                    }

                    // LegacySD always keeps the source's format.
                    if (specialType == TemplateSpecialType.LegacySD)
                    {
                        try { _save_image(bitmap, dest, sourceImg.RawFormat, 100); } catch { }
                    }
                    else if (ptLeftTop.X < 0 || ptLeftTop.Y < 0
                        || targetWidth - ptLeftTop.X < rectTarget.Width
                        || ((double)targetWidth * sourceImg.Height) / sourceImg.Width - ptLeftTop.Y < rectTarget.Height)
                    {
                        // Reached when the zone extends past the scaled image on some side: a
                        // negative offset, a right edge beyond targetWidth, or a bottom edge
                        // beyond targetWidth * height / width; PNG keeps the transparent margins.
                        try { _save_image(bitmap, dest, System.Drawing.Imaging.ImageFormat.Png, 100); } catch { }
                    }
                    else
                    {
                        // The zone lies inside the image, so the source's format is kept.
                        try { _save_image(bitmap, dest, sourceImg.RawFormat, 100); } catch { }
                    }

                }

                return true;
            }
        }

        /// <summary>
        /// Stretches the whole image to the zone size without keeping its aspect ratio.
        /// </summary>
        private static bool _strech_image(string srcFilePath, string dest, Size zoneSize)
        {
            if (zoneSize.IsEmpty)
                return false;

            using (System.Drawing.Image sourceImg = System.Drawing.Image.FromFile(srcFilePath))
            {
                // A source already at the zone size is copied byte for byte.
                if (sourceImg.Width == zoneSize.Width && sourceImg.Height == zoneSize.Height)    // 檔案數據即為需求時，則直接copy ... 可提高 backup and restore 的效率
                {
                    File.Copy(srcFilePath, dest);
                    return true;
                }

                var rect = new Rectangle(0, 0, sourceImg.Width, sourceImg.Height);
                var rectTarget = new Rectangle(0, 0, zoneSize.Width, zoneSize.Height);

                if (File.Exists(dest))
                { File.Delete(dest); }

                using (Bitmap bitmap = new Bitmap(zoneSize.Width, zoneSize.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                        using (ImageAttributes imageAttrs = new ImageAttributes())
                        {
                            graphics.DrawImage(sourceImg, rectTarget, rect.X, rect.Y, rect.Width, rect.Height, System.Drawing.GraphicsUnit.Pixel, imageAttrs);
                        }
                    }

                    // Saved in the source's format at quality 100; errors while saving are
                    // swallowed.
                    try { _save_image(bitmap, dest, sourceImg.RawFormat, 100); } catch { }
                }

                return true;
            }
        }

        /// <summary>
        /// 更新檔案的存取時間。
        /// </summary>
        /// <param name="file_path">檔案全路徑。</param>
        private void _markAccessTime(string file_path)
        {
            try
            {
                // The last-access time is the key that _getSortedFilesByUsedTime sorts on; errors
                // such as a missing file are ignored.
                File.SetLastAccessTime(file_path, DateTime.Now);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取得 pool 裡所有的檔名。
        /// </summary>
        /// <returns>檔名陣列，依存取時間排序。</returns>
        private string[] _getSortedFilesByUsedTime()
        {
            var files = System.IO.Directory.GetFiles(m_ResourcePoolDir);
            var dates = new DateTime[files.Length];

            for (int i = 0; i < files.Length; i++)
            {
                dates[i] = new FileInfo(files[i]).LastAccessTime;
            }
            // Array.Sort with a key array reorders files by access time, oldest first.
            Array.Sort(dates, files);
            return files;
        }

        /// <summary>
        /// 取得 Windows 所提供的縮圖機制之縮圖 Uri。
        /// </summary>
        /// <param name="src">來源路徑。</param>
        /// <param name="defaultThumbnail">預設縮圖。</param>
        /// <returns>縮圖路徑。</returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private Uri _get_windows_thumbnail(Uri src, Uri defaultThumbnail)
        {
            // A null source returns the default, which may itself be null.
            if (null == src)
                return defaultThumbnail;

            if (!src.IsFile)
            {
                // Remote sources are resolved through the cloud cache; this can start a background
                // download, and the default is returned until a local copy exists.
                var cacheInfo = GetCloudServerUrlCacheFile(src);
                if (cacheInfo != null && cacheInfo.IsValid)
                {
                    src = new Uri(cacheInfo.LocalFilePath);
                }
                else
                {
                    return defaultThumbnail;
                }
            }

            if (!File.Exists(src.LocalPath))
                return defaultThumbnail;


            // File.Exists 沒有辦法判斷靜態連結
            // 目前已知無法判斷的連結包含：
            // \\localhost\C$\Users\...\menu_image01.jpg : 將這串字貼到網頁的網址列是可以開啟檔案的。
            // File.Exists(src.LocalPath) 測出來的結果是不存在！

            string nameWithoutDirAndExt = GenerateUniqueName(src);
            var tmModifed = File.GetLastWriteTime(src.LocalPath);
            // Combines the per-path unique name with the write ticks, so a changed source gets a
            // new thumbnail; C:\img\My Photo.jpg gives something like
            // MyPhoto.a1b2c3d4.jpg_<ticks>_thumbnail.png.
            string thumbnailFileName = string.Format("{0}_{1}_thumbnail.png", nameWithoutDirAndExt, tmModifed.Ticks.ToString());
            string thumbnailFilePath = Path.Combine(m_ResourcePoolDir, thumbnailFileName);

            if (!File.Exists(thumbnailFilePath))
            {
                GC.Collect();

                System.Drawing.Bitmap bitmap = null;
                // On .NET Framework the method attributes let this catch receive corrupted-state
                // exceptions, such as access violations from the shell thumbnail call, instead of
                // the process ending.
                try
                {
                    using (var shellFile = ShellFile.FromFilePath(src.LocalPath))
                    {
                        ShellThumbnail thumbnail = shellFile.Thumbnail;
                        thumbnail.FormatOption = ShellThumbnailFormatOption.Default;
                        bitmap = thumbnail.Bitmap;
                    }
                }
                catch
                {
                    bitmap = null;
                }

                if (bitmap == null)
                {
                    // No bitmap from the shell means the default is returned and nothing is
                    // written.
                    return defaultThumbnail;
                }

                try
                {
                    // Always saved as PNG, whatever the source type.
                    bitmap.Save(thumbnailFilePath, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch
                {
                    return defaultThumbnail;
                }
            }
            // Both reused and newly written thumbnails are stamped, so Close keeps them as
            // recently used.
            _markAccessTime(thumbnailFilePath);

            return new Uri(thumbnailFilePath);
        }

        /// <summary>
        /// Returns a name stored in m_Recent for each local path, creating it on the first call;
        /// later calls return the same name.
        /// </summary>
        public string GenerateUniqueName(Uri src)
        {
            if (m_Recent.GetUniqueName(src.LocalPath).Equals(string.Empty))
            {
                // Keeps only letters, digits, '.' and '_' from the base name, then adds '.', the
                // first 8 GUID characters and the original extension; My Photo (1).jpg becomes for
                // example MyPhoto1.a1b2c3d4.jpg.
                m_Recent.AddUniqueName(src.LocalPath, Regex.Replace(Path.GetFileNameWithoutExtension(src.LocalPath), @"[^0-9a-zA-Z._]", "") + "." + Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(src.LocalPath));
            }

            return m_Recent.GetUniqueName(src.LocalPath);
        }

        private void _WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The same lock as Close, so a completion cannot run while clients are being
            // cancelled.
            lock (_lockobjWebClient)
            {
                // The tuple was set as UserState in GetCloudServerUrlCacheFile.
                var tuple = e.UserState as Tuple<string, UrlCacheFileInfo>;
                var tmpPath = tuple.Item1;
                var urlCacheFile = tuple.Item2;

                // The client's entry is dropped whatever the outcome.
                _webClientDownloadAsync.TryRemove(urlCacheFile.Url, out var webClient);

                // Cancelled or failed downloads are not promoted to cache entries.
                if (!e.Cancelled && e.Error == null)
                {
                    _add_urlcachefile(tmpPath, ref urlCacheFile);
                }
            }
        }

        /// <summary>
        /// Moves or copies localPath into the pool under its final cache name, then registers the
        /// entry in m_Recent.
        /// </summary>
        bool _add_urlcachefile(string localPath, ref UrlCacheFileInfo newInfo)
        {
            try
            {
                Uri url = newInfo.Url;
                string filename = Path.GetFileName(newInfo.Url.LocalPath);

                // An MD5 taken from the server metadata is used when present; otherwise the file
                // itself is hashed.
                if (string.IsNullOrEmpty(newInfo.MD5))
                {
                    newInfo.MD5 = Weblib.CommonAPIs.GetMD5(localPath);
                }
                // Name is the URL hash code, base file name, first four MD5 characters and
                // extension; hash 12345, logo.png and an MD5 starting 9f3a give
                // 12345_logo_9f3a.png.
                newInfo.LocalFilePath = Path.Combine(m_ResourcePoolDir, string.Format("{0}_{1}_{2}{3}", url.GetHashCode().ToString(), Path.GetFileNameWithoutExtension(filename), newInfo.MD5.Substring(0, 4), Path.GetExtension(filename)));

                // If a file with this name exists it is replaced only when its content hash
                // differs; otherwise it stays and localPath is left where it is.
                if (File.Exists(newInfo.LocalFilePath))
                {
                    if (!string.Equals(Weblib.CommonAPIs.GetMD5(newInfo.LocalFilePath), newInfo.MD5, StringComparison.InvariantCultureIgnoreCase))
                    {
                        File.Delete(newInfo.LocalFilePath);

                        // Files already in the pool, such as temporary downloads, are moved; files
                        // outside it are copied so the original stays.
                        if (localPath.StartsWith(m_ResourcePoolDir))
                            File.Move(localPath, newInfo.LocalFilePath);
                        else
                            File.Copy(localPath, newInfo.LocalFilePath);
                    }
                }
                else
                {
                    if (localPath.StartsWith(m_ResourcePoolDir))
                        File.Move(localPath, newInfo.LocalFilePath);
                    else
                        File.Copy(localPath, newInfo.LocalFilePath);
                }

                var dtNow = DateTime.Now;
                // Equal creation and write times mark the file as untouched since caching, which
                // GetCloudServerUrlCacheFile checks.
                File.SetCreationTime(newInfo.LocalFilePath, dtNow);
                File.SetLastWriteTime(newInfo.LocalFilePath, dtNow);
            }
            catch
            {
                // On any exception the path is cleared, and the IsValid check below decides
                // whether registration is skipped.
                newInfo.LocalFilePath = string.Empty;
            }

            if (!newInfo.IsValid) return false;

            _add_urlcache_to_recent(newInfo);
            return true;
        }

        private void _add_urlcache_to_recent(UrlCacheFileInfo newInfo)
        {
            // Records the entry in the Recent store before any listener is told.
            m_Recent.AddUrlCacheFileInfo(newInfo);

            if (UrlCacheFileUpdated != null)
            {
                //new task that separated from the function thread
                Task.Factory.StartNew(() =>
                {
                    // Handlers run on a separate task, away from the caller's thread and the
                    // download lock; the arguments carry only the URL.
                    UrlCacheFileUpdated(this, new UrlCacheFileUpdatedEventArgs { Url = newInfo.Url });
                });
            }
        }
        #endregion
    }

}
