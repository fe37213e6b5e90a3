/*
 * Recursive directory copy and best-effort delete behind the static Copy and Delete entry points.
 * A missing source or target makes either one a silent no-op, copied files overwrite existing
 * ones, and delete errors are swallowed.
 */
using System;
using System.IO;
using System.Threading;

namespace ZennoLix.Sign.Utility
{
    public class DirectoryIO
    {
        public static void Copy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            _directoryCopy(sourceDirName, destDirName, copySubDirs);
        }

        public static void Delete(string strDirName)
        {
            _directoryDelete(strDirName);
        }


        /// <summary>
        /// Each level creates the destination, copies its own files with overwrite, and recurses
        /// into subfolders only when copySubDirs is true.
        /// </summary>
        private static void _directoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                return;
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    _directoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Deletes files, then subfolders, then the folder itself. It then polls up to 100 times
        /// with Thread.Sleep(0), which yields to other ready threads, while Windows may still
        /// report the folder. Any exception stops the work silently and can leave a partial delete.
        /// </summary>
        private static void _directoryDelete(string strDirName)
        {
            DirectoryInfo dir = new DirectoryInfo(strDirName);
            if (dir.Exists)
            {
                try
                {
                    int retry;
                    foreach (FileInfo file in dir.GetFiles())
                    {
                        file.Delete();
                    }

                    foreach (DirectoryInfo file in dir.GetDirectories())
                    {
                        file.Delete(true);
                    }

                    dir.Delete(true);
                    retry = 100;
                    while (Directory.Exists(strDirName) && retry-- > 0)
                    {
                        Thread.Sleep(0);
                    }

                }
                catch (Exception)
                {
                }
            }
        }
    }
}
