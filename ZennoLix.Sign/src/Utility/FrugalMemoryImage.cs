/*
 * Holds an image either in memory through ThreadSafeImage or in a cache file, and serves whichever
 * copy is newer by comparing the in-memory set time with the file's last write time.
 * DecreaseMemory writes the image to the file and drops the memory copy; LoadToMemory reads it
 * back. The Image getter and Save choose the source the same way, and _lockCacheFile serializes
 * this instance's cache-file access.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.Utility
{
    public class FrugalMemoryImage : IDisposable
    {
        string _file_cached;
        ThreadSafeImage _image;
        public void Dispose()
        {
            if (_image != null)
                _image.Dispose();
        }

        ImageFormat _imgfmt = ImageFormat.Png;
        object _lockCacheFile = new object();
        /// <summary>
        /// Compared with File.GetLastWriteTime; both are local times.
        /// </summary>
        DateTime _timestamp_last_update_image = DateTime.MinValue;

        public FrugalMemoryImage(Uri file_cache_root, string key, Uri defaultfile, ImageFormat imgfmt)
        {
            this._imgfmt = imgfmt;
            var conv = new ImageFormatConverter();
            // For PNG the converter gives "Png", so the key "a1" under the root becomes
            // root\a1.png.
            string fm = conv.ConvertToString(imgfmt).ToLower();
            this._file_cached = string.Format("{0}.{1}", Path.Combine(file_cache_root.LocalPath, key), fm);
            this._image = new ThreadSafeImage(defaultfile);
        }
        
        /// <summary>
        /// When memory is at least as new, or no cache file exists, the getter returns the memory
        /// image; otherwise each call loads a fresh Image from the file. The setter stamps the
        /// time, so later reads prefer memory.
        /// </summary>
        public Image Image
        {
            get
            {
                DateTime time = this.Cached_File_Time;

                if (_timestamp_last_update_image >= time || DateTime.MinValue == time)
                    return _image.Image;

                lock (_lockCacheFile)
                {
                    return CommonAPIs.GetImage(new Uri(_file_cached));
                }
            }
            set
            {
                _image.Image = value;
                _timestamp_last_update_image = DateTime.Now;
            }
        }

        public void Save(String filename, ImageFormat format)
        {
            DateTime time = this.Cached_File_Time;

            if (_timestamp_last_update_image >= time || DateTime.MinValue == time)
            {
                _image.Save(filename, format);
            }
            else
            {
                lock (_lockCacheFile)
                {
                    try
                    {
                        File.Copy(_file_cached, filename, true);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the cache only when memory is newer than the file; the write then makes the
        /// file newer, so reads switch to it.
        /// </summary>
        public void DecreaseMemory()
        {
            if (_timestamp_last_update_image > this.Cached_File_Time)
            {
                using (Image img = _image.Image)
                {
                    if (img != null)
                    {
                        lock (_lockCacheFile)
                        {
                            try
                            {
                                img.Save(_file_cached, _imgfmt);
                            }
                            catch (Exception)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Memory is kept when the save failed; it is cleared when the save succeeded or was skipped.
            _image.Image = null;
        }

        /// <summary>
        /// Runs only when the file is newer. With no file, Cached_File_Time is MinValue and nothing
        /// loads. Assigning through Image stamps the time, making memory the newer copy.
        /// </summary>
        public void LoadToMemory()
        {
            if (_timestamp_last_update_image < this.Cached_File_Time)
            {
                lock (_lockCacheFile)
                {
                    using (var img = CommonAPIs.GetImage(new Uri(_file_cached)))
                    {
                        this.Image = img;
                    }
                }
            }
        }
        /// <summary>
        /// MinValue stands for "no cache file", which both comparisons treat as "use memory".
        /// </summary>
        private DateTime Cached_File_Time
        {
            get
            {
                DateTime time = DateTime.MinValue;
                if (File.Exists(_file_cached))
                {
                    time = File.GetLastWriteTime(_file_cached);
                }
                return time;
            }
        }
    }
}
