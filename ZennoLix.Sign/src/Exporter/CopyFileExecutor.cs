/*
 * Copies one file for an export job and skips the copy when overwriting is off and the destination
 * already has the source's length and last write time. Each copy attempt counts toward
 * ExecuteCount and first sleeps one second per earlier attempt, so a caller can re-queue a failed
 * executor and cap its retries by that count. During the copy it checks the owning job's status
 * after every chunk and deletes the partial file if the job was cancelled. Disposing clears the
 * job reference, so any later copy treats itself as cancelled.
 */
using System;
using System.IO;
using System.Threading;

namespace ZennoLix.Sign.Exporter
{
    class CopyFileExecutor : IDisposable
    {
        private const int RETRY_WAITING_MSEC = 1000;

        private string _src;
        private string _dest;
        private bool _overwrite;

        private ExportBaseJob _job;
        private int _copyCount;

        public void Dispose()
        {
            this.Job = null;
        }

        public CopyFileExecutor(ExportBaseJob job, string src, string dest, bool overwrite)
        {
            this.Job = job;
            this.SrcFilePath = src;
            this.DestFilePath = dest;
            this.IsOverwrite = overwrite;
        }

        private ExportBaseJob Job
        {
            get { return _job; }
            set { _job = value; }
        }
        public string SrcFilePath
        {
            get { return _src; }
            private set { _src = value; }
        }
        public string DestFilePath
        {
            get { return _dest; }
            private set { _dest = value; }
        }
        private bool IsOverwrite
        {
            get { return _overwrite; }
            set { _overwrite = value; }
        }
        public int ExecuteCount
        {
            get { return _copyCount; }
        }
        private bool IsCanceled
        {
            get 
            {
                if (Job == null)
                {
                    return true;
                }
                return ExportJobStatus.Cancel == Job.JobStatus;
            }
        }

        /// <summary>
        /// Returns true both when the copy succeeds and when it is skipped, and a skip does not
        /// count as an attempt.
        /// </summary>
        public bool CopyFile()
        {
            if (!this.IsOverwrite && this._is_same_file())
            {
                return true;
            }
            return this._copy_file();
        }

        private bool _is_same_file()
        {
            FileInfo srcFile = new FileInfo(this.SrcFilePath);
            FileInfo destFile = new FileInfo(this.DestFilePath);
            // Matches only when the destination exists with the same UTC write time and the same
            // byte length; the contents are not compared.
            return (destFile.Exists && destFile.LastWriteTimeUtc == srcFile.LastWriteTimeUtc && destFile.Length == srcFile.Length);
        }

        private bool _copy_file()
        {
            bool result = true;

            // Paths that differ only in letter case count as the same file, so nothing is copied,
            // no attempt is counted and the result is true.
            if (this.SrcFilePath.ToLower() == this.DestFilePath.ToLower())
            {
                return result;
            }

            // Add one second sleep time to retry
            Thread.Sleep(RETRY_WAITING_MSEC * _copyCount);
            // The sleep above uses the count from before this increment, so the first attempt
            // waits 0 ms and the third waits 2000 ms.
            ++_copyCount;

            byte[] b = new byte[1048576];
            try
            {
                if (File.Exists(this.DestFilePath))
                {
                    // The existing file is deleted first because the CreateNew open below would
                    // throw if the file were still there.
                    File.Delete(this.DestFilePath);
                }

                using (FileStream ifs = new FileStream(this.SrcFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream ofs = new FileStream(this.DestFilePath, FileMode.CreateNew, FileAccess.Write))
                    {
                        int readsize = 0;
                        while ((readsize = ifs.Read(b, 0, b.Length)) > 0)
                        {
                            ofs.Write(b, 0, readsize);

                            // Checked after each 1,048,576-byte chunk is written, so a cancel
                            // stops the copy within one chunk and the result becomes false.
                            if (this.IsCanceled)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }

                if (result == false)
                {
                    if (File.Exists(this.DestFilePath))
                    {
                        File.Delete(this.DestFilePath);
                    }
                }
                else
                {
                    // Copying the source's write time lets a later non-overwrite run find the file
                    // unchanged in _is_same_file.
                    File.SetLastWriteTime(this.DestFilePath, File.GetLastWriteTime(this.SrcFilePath));
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only access-denied errors become a false result; other IO exceptions propagate
                // to the caller.
                result = false;
            }
            return result;
        }
    }
}
