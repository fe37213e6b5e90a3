// Stand-in for the Awesomium HTML renderer (Awesomium.Core), written from this program's callers:
// an off-screen view. Setting Source starts a load that WebCore.Update completes; the page is drawn as a
// blank surface of the view's size (white, or clear when IsTransparent) and scripts return undefined.
using System;

namespace Awesomium.Core
{
    public enum Error
    {
        None
    }

    public class FrameEventArgs : EventArgs
    {
        public FrameEventArgs(Uri url, bool isMainFrame)
        {
            Url = url;
            IsMainFrame = isMainFrame;
        }

        public Uri Url { get; private set; }

        public bool IsMainFrame { get; private set; }
    }

    public class WebView : IDisposable
    {
        private Uri _source;
        private ISurface _surface;
        private bool _isTransparent;
        private bool _pendingLoad;

        internal WebView(int width, int height, WebSession session)
        {
            Width = width;
            Height = height;
            Session = session;
        }

        public event EventHandler<FrameEventArgs> LoadingFrameComplete;

        public WebSession Session { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsLoading { get; private set; }

        public bool IsDocumentReady { get; private set; }

        public bool IsDisposed { get; private set; }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                IsDocumentReady = false;
                IsLoading = value != null;
                _pendingLoad = value != null;
            }
        }

        public ISurface Surface
        {
            get { return _surface; }
            set
            {
                _surface = value;
                Paint();
            }
        }

        public bool IsTransparent
        {
            get { return _isTransparent; }
            set
            {
                _isTransparent = value;
                Paint();
            }
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            Paint();
        }

        /// <summary>The stand-in runs no script.</summary>
        public void ExecuteJavascript(string script)
        {
        }

        /// <summary>The stand-in runs no script: the result is always undefined.</summary>
        public JSValue ExecuteJavascriptWithResult(string script)
        {
            return JSValue.Undefined;
        }

        public Error GetLastError()
        {
            return Error.None;
        }

        /// <summary>The stand-in keeps no caches to drop.</summary>
        public void ReduceMemoryUsage()
        {
        }

        internal void CompletePendingLoad()
        {
            if (!_pendingLoad || IsDisposed)
                return;
            _pendingLoad = false;
            IsLoading = false;
            IsDocumentReady = true;
            Paint();
            LoadingFrameComplete?.Invoke(this, new FrameEventArgs(_source, true));
        }

        private void Paint()
        {
            (_surface as IBlankSurface)?.Paint(Width, Height, _isTransparent);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            _pendingLoad = false;
            WebCore.Remove(this);
        }
    }
}
