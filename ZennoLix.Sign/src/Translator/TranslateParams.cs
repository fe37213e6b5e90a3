/*
 * Bundles the playlist, its name, the export mode and the mode-specific export parameters for one
 * translation, and owns ExportParams for disposal. Both Dispose() and the finalizer go through
 * Dispose(bool), which runs its body at most once.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using System;

namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// 转换需要的参数
    /// </summary>
    public class TranslateParams : IDisposable
    {
        /// <summary>
        /// 播放列表项
        /// </summary>
        public Playlist Playlist { get; set; }
        /// <summary>
        /// 播放列表名
        /// </summary>
        public string PlaylistZennolixName { get; set; }
        /// <summary>
        /// 导出方式
        /// </summary>
        public ExportMode ExportMode { get; set; }
        /// <summary>
        /// 导出参数
        /// </summary>
        public object ExportParams { get; set; }

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // ExportParams is disposed only when its runtime type implements IDisposable.
                    // A null value fails the pattern match and is skipped.
                    if (this.ExportParams is IDisposable disposable)
                        disposable.Dispose();
                }

                // Both the explicit and the finalizer paths clear these references, so the
                // properties read null afterwards.
                Playlist = null;
                ExportParams = null;

                disposedValue = true;
            }
        }

        ~TranslateParams()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(false);
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
        }
        #endregion
    }

}
