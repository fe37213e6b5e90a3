/*
 * Renders the current page as a background image with chosen elements emptied. It serialises the
 * live view's DOM into indexTemp.html beside the loaded page and opens that copy in a separate
 * offscreen view. It pumps the web core until the main frame has loaded, then clears each listed
 * element by id, sets the body width and captures a screenshot into BackgroundImage. The temporary
 * file is deleted whether or not this succeeds, and any exception leaves BackgroundImage null, so
 * Result reads false.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Awesomium.Windows.Forms;

namespace ZennoLix.Sign.Manager.Render
{
    internal class Task_Generate_BackgoundImage : ProcessingTask, IDisposable
    {
        /// <summary>
        /// Backing field for BackgroundImage, changed only through its setter so that the previous
        /// image is disposed.
        /// </summary>
        private Image _image;
        private string[] _removedID;

        public void Dispose()
        {
            // Assigning null runs the setter, which disposes the held image and clears the
            // reference.
            BackgroundImage = null;
        }

        public Task_Generate_BackgoundImage(string[] removedID)
        {
            this.IsSynchronous = true;
            RemovedID = removedID;
        }


        public Image BackgroundImage
        {
            get => _image;
            private set
            {
                // A caller that kept the Image from an earlier run holds a disposed object once a
                // new value, or null, is assigned.
                _image?.Dispose();
                _image = value;
            }

        }

        private string[] RemovedID
        {
            get { return _removedID; }
            set { _removedID = value; }
        }

        /// <summary>
        /// True only after a run reached the screenshot without throwing; false before any run,
        /// after a failure, or after Dispose.
        /// </summary>
        public bool Result => BackgroundImage != null;

        internal override void _do_task(ref WebViewInfo info)
        {
            using (Awesomium.Core.JSObject jsDocument = (Awesomium.Core.JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                dynamic document = jsDocument;
                // With no document in the live view nothing is written and BackgroundImage keeps
                // its previous value.
                if (document == null) return;
                // outerHTML captures the DOM as it stands now, including script changes since
                // load, rather than the file on disk.
                string doc = (string)info.Webview.ExecuteJavascriptWithResult("document.documentElement.outerHTML");
                // The copy sits in the page's own directory so relative references resolve as
                // before; a source of C:\site\index.html gives C:\site\indexTemp.html.
                string tmpPath = Path.GetDirectoryName(info.Webview.Source.LocalPath) + "\\indexTemp.html";
                File.WriteAllText(tmpPath, doc, Encoding.UTF8);
                try
                {
                    using (var webview = Awesomium.Core.WebCore.CreateWebView(info.Webview.Width, info.Webview.Height, Awesomium.Core.WebCore.CreateWebSession(default(Awesomium.Core.WebPreferences))))
                    {
                        bool finishedLoading = false;
                        webview.Source = new Uri(tmpPath);
                        webview.LoadingFrameComplete += (s, e) =>
                        {
                            // Only completion of the main frame ends the wait; loads of subframes
                            // leave the flag false.
                            if (e.IsMainFrame)
                                finishedLoading = true;
                        };

                        // Wait for the page to finish loading.
                        while (!finishedLoading)
                        {
                            Thread.Sleep(1);
                            // Update lets the core process its events on this thread, which is
                            // what raises LoadingFrameComplete and ends the loop.
                            Awesomium.Core.WebCore.Update();
                        }
                        using (Awesomium.Core.JSObject jsDocument2 = (Awesomium.Core.JSObject)webview.ExecuteJavascriptWithResult("document"))
                        {
                            dynamic document2 = jsDocument2;
                            if (document2 != null)
                            {
                                string js = string.Empty;
                                foreach (var id in RemovedID)
                                {
                                    // The id is escaped for a single-quoted JS literal; the
                                    // element's children are removed from the end, its background
                                    // made transparent and its innerHTML emptied.
                                    js = "var ele = document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(id) + "');while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);ele.style.background = \"transparent\";ele.innerHTML = '';";
                                    webview.ExecuteJavascript(js);
                                }
                                // The body's CSS width is set to the view's pixel width before the
                                // capture.
                                document2.body.style.width = webview.Width;
                                
                                Image img = _generateScreenShot(webview, false);
                                BackgroundImage = img;
                            }
                        }
                    }
                }
                catch
                {
                    // A failure in loading, scripting or capture disposes any earlier image and
                    // leaves the property null.
                    BackgroundImage = null;
                }
                finally
                {
                    // Runs after success and failure alike, so the copy does not remain next to
                    // the page.
                    File.Delete(tmpPath);
                }
            }
        }
    }

}
