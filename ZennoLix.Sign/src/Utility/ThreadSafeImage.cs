/*
 * Guards a System.Drawing Image with a ReaderWriterLockSlim, so reads can run concurrently while
 * replacing the image is exclusive. When no image is set, it falls back to a default image URI.
 * The getter returns either a clone or a freshly loaded default image, so the caller owns and
 * disposes what it receives. The setter stores its own clone and disposes the previous image.
 * Dispose releases the lock and the image, so no other member may be called afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace ZennoLix.Sign.Utility
{
    public class ThreadSafeImage : IDisposable
    {
        private Uri _defaultImagePath;
        private Image _image;
        private ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public ThreadSafeImage() { }
        public ThreadSafeImage(Uri defaultImagePath) { _defaultImagePath = defaultImagePath; }

        #region Dispose
        public void Dispose()
        {
            if (_lock != null)
            {
                _lock.Dispose();
                _lock = null;
            }

            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }
        #endregion

        public Image Image
        {
            get
            {
                Image image = null;

                _lock.EnterReadLock();
                // Any exception while cloning or loading is swallowed, and the getter then returns
                // null.
                try
                {
                    if (_image != null)
                    {
                        image = (Image)_image.Clone();
                    }
                    else if (_defaultImagePath != null)
                    {
                        image = CommonAPIs.GetImage(_defaultImagePath);
                    }

                }
                catch { }
                finally { _lock.ExitReadLock(); }

                return image;
            }

            set
            {
                _lock.EnterWriteLock();
                try
                {
                    if (_image != null)
                    {
                        _image.Dispose();
                    }

                    if (value != null)
                    {
                        // Cloning means the caller may dispose its own image after setting it
                        // without affecting the stored copy.
                        _image = (Image)value.Clone();
                    }
                    else
                    {
                        _image = null;
                    }
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }
        }

        public void Save(string filename, ImageFormat format)
        {
            _lock.EnterReadLock();
            try
            {
                if (_image != null)
                {
                    _image.Save(filename, format);
                }
				else if (_defaultImagePath != null)
				{
					/* Handle image not downloaded yet */
					var dstUri = new Uri(filename);
					// Skips the copy when the source and destination are the same file, which
					// File.Copy cannot copy onto itself.
					if (_defaultImagePath.LocalPath != dstUri.LocalPath)
					{
						System.IO.File.Copy(_defaultImagePath.LocalPath, dstUri.LocalPath, true);
					}
				}

			}
			catch (Exception) { throw; }
            finally { _lock.ExitReadLock(); }
        }
    }
}
