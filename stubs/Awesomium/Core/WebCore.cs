// Stand-in for the Awesomium HTML renderer (Awesomium.Core), written from this program's callers:
// the core that owns the web views. Update() completes the pending page loads of every view, as the
// real core raises its load events only while it is pumped.
using System;
using System.Collections.Generic;

namespace Awesomium.Core
{
    public enum LogLevel
    {
        None,
        Normal,
        Verbose
    }

    public class WebConfig
    {
        public LogLevel LogLevel { get; set; }
    }

    public struct WebPreferences
    {
    }

    public class WebSession
    {
        internal WebSession(WebPreferences preferences)
        {
            Preferences = preferences;
        }

        public WebPreferences Preferences { get; private set; }
    }

    public class CoreShutdownEventArgs : EventArgs
    {
        public CoreShutdownEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public static class WebCore
    {
        private static readonly object s_lock = new object();
        private static readonly List<WebView> s_views = new List<WebView>();

        /// <summary>Raised when the core stops on its own; the stand-in core never fails.</summary>
        public static event EventHandler<CoreShutdownEventArgs> ShuttingDown;

        public static bool IsRunning { get; private set; }

        public static WebConfig Configuration { get; private set; }

        public static void Initialize(WebConfig config)
        {
            Configuration = config ?? new WebConfig();
            IsRunning = true;
        }

        public static WebSession CreateWebSession(WebPreferences preferences)
        {
            return new WebSession(preferences);
        }

        public static WebView CreateWebView(int width, int height, WebSession session)
        {
            IsRunning = true;
            WebView view = new WebView(width, height, session);
            lock (s_lock)
                s_views.Add(view);
            return view;
        }

        /// <summary>Finishes every pending page load: the views become ready, repaint and raise their events.</summary>
        public static void Update()
        {
            WebView[] views;
            lock (s_lock)
                views = s_views.ToArray();
            foreach (WebView view in views)
                view.CompletePendingLoad();
        }

        public static void Shutdown()
        {
            WebView[] views;
            lock (s_lock)
                views = s_views.ToArray();
            foreach (WebView view in views)
                view.Dispose();
            IsRunning = false;
        }

        internal static void Remove(WebView view)
        {
            lock (s_lock)
                s_views.Remove(view);
        }
    }
}
