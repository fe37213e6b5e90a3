/*
 * Renders the page's static content as a transparent image. Like the background task, it copies
 * the live DOM to indexTemp.html, loads it in an offscreen view and pumps the core until the main
 * frame is done. This view draws into an explicit BitmapSurface and is made transparent. Elements
 * named in PlayloopID are emptied and made transparent, and those in StaticContentID get opacity
 * 0.99. The result of _generateScreenShot(webview, true) is stored in imgStaticContent. A failure
 * leaves the image null and Result false, and the temporary file is always deleted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Awesomium.Windows.Forms;

namespace ZennoLix.Sign.Manager.Render
{
    internal class Task_Generate_StaticContent : ProcessingTask, IDisposable
    {
        /// <summary>
        /// Backing field for imgStaticContent, replaced only through its setter so that the old
        /// image is disposed.
        /// </summary>
        private Image _image;
        private string[] _staticContentID;

        public void Dispose()
        {
            // Going through the setter disposes the held image and sets it to null.
            imgStaticContent = null;
        }

        /// <summary>
        /// Both arrays are iterated inside the try block, so a null array makes the run fail and
        /// leaves imgStaticContent null.
        /// </summary>
        public Task_Generate_StaticContent(string[] playloopID, string[] staticContentID)
        {
            this.IsSynchronous = true;
            PlayloopID = playloopID;
            StaticContentID = staticContentID;
        }

        public Image imgStaticContent
        {
            get => _image;
            private set
            {
                // Any reference taken from an earlier run points to a disposed Image once the
                // value is replaced.
                _image?.Dispose();
                _image = value;
            }
        }

        private string[] PlayloopID
        {
            get { return _playloopID; }
            set { _playloopID = value; }
        }
        private string[] _playloopID;

        private string[] StaticContentID
        {
            get { return _staticContentID; }
            set { _staticContentID = value; }
        }

        /// <summary>
        /// True only when the last run produced a screenshot and Dispose has not been called since.
        /// </summary>
        public bool Result => imgStaticContent != null;

        internal override void _do_task(ref WebViewInfo info)
        {
            using (Awesomium.Core.JSObject jsDocument = (Awesomium.Core.JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                dynamic document = jsDocument;
                // Returns without writing the temporary file when the live view has no document.
                if (document == null) return;
                string doc = (string)info.Webview.ExecuteJavascriptWithResult("document.documentElement.outerHTML");
                // The copy is placed beside the loaded page so relative asset paths resolve the
                // same way in the new view.
                string tmpPath = Path.GetDirectoryName(info.Webview.Source.LocalPath) + "\\indexTemp.html";
                File.WriteAllText(tmpPath, doc, Encoding.UTF8);
                try
                {
                    // The surface takes the live view's size, and the new view is created at the
                    // surface's size, so the render target and the view match. Nested using blocks
                    // dispose the view before the surface.
                    using (var surface = new Awesomium.Core.BitmapSurface(info.Webview.Width, info.Webview.Height))
                    using (var webview = Awesomium.Core.WebCore.CreateWebView(surface.Width, surface.Height, Awesomium.Core.WebCore.CreateWebSession(default(Awesomium.Core.WebPreferences))))
                    {
                        webview.Surface = surface;
                        bool finishedLoading = false;
                        webview.Source = new Uri(tmpPath);
                        webview.LoadingFrameComplete += (s, e) =>
                        {
                            // Only the main frame's completion stops the wait loop.
                            if (e.IsMainFrame)
                                finishedLoading = true;
                        };

                        // Wait for the page to finish loading.
                        while (!finishedLoading)
                        {
                            Thread.Sleep(1);
                            // Each Update processes pending core events, which is how the
                            // load-complete handler comes to run.
                            Awesomium.Core.WebCore.Update();
                        }
                        using (Awesomium.Core.JSObject jsDocument2 = (Awesomium.Core.JSObject)webview.ExecuteJavascriptWithResult("document"))
                        {
                            dynamic document2 = jsDocument2;
                            if (document2 != null)
                            {
                                // Transparency is applied only after the page has loaded.
                                webview.IsTransparent = true;
                                document2.body.style.background = "transparent";
                                string js = string.Empty;
                                foreach (var id in PlayloopID)
                                {
                                    // Removes the children and the background but, unlike the
                                    // background task, does not reset innerHTML; the element box
                                    // stays in place.
                                    js = "var ele = document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(id) + "');while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);ele.style.background = \"transparent\";";
                                    webview.ExecuteJavascript(js);
                                }
                                foreach (var id in StaticContentID)
                                {
                                    // Content is kept and only the opacity is set, to 0.99.
                                    js = "var ele = document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(id) + "');ele.style.opacity = 0.99;";
                                    webview.ExecuteJavascript(js);
                                }
                                // Reapplied right before the capture so the body is transparent
                                // when the screenshot is taken, after all the per-element scripts
                                // have run.
                                document2.body.style.background = "transparent";
                                Image img = _generateScreenShot(webview, true);
                                imgStaticContent = img;
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure leaves no image, and the earlier one is disposed by the setter.
                    imgStaticContent = null;
                }
                finally
                {
                    // The temporary copy is removed on every path once the file has been written.
                    File.Delete(tmpPath);
                }
            }
        }
    }

}
