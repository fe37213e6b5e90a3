/*
 * Replaces the content of page elements with images inside an Awesomium view. Each entry maps an
 * element id to an image file URI and a background colour. When the task runs, a JavaScript
 * snippet is built for each usable entry, all snippets are joined, and the result is run in one
 * call on the view passed in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render.JSTask
{
    sealed class JSTask_Set_Image : ProcessingTask
    {
        /// <summary>
        /// Maps an element id to an image file URI and a background colour. Keys are unique, so one
        /// element gets at most one image per task.
        /// </summary>
        private Dictionary<string, Tuple<Uri, Color>> _srcs;

        public JSTask_Set_Image(string zoneID, Uri filepath, Color bgcolor)
        {
            _srcs = new Dictionary<string, Tuple<Uri, Color>>();
            _srcs.Add(zoneID, Tuple.Create(filepath, bgcolor));
        }

        /// <summary>
        /// Stores the caller's dictionary itself, not a copy, so entries the caller adds or removes
        /// before the task runs are included.
        /// </summary>
        public JSTask_Set_Image(Dictionary<string, Tuple<Uri, Color>> srcs)
        {
            _srcs = srcs;
        }

        #region Override
        internal override void _do_task(ref WebViewInfo info)
        {
            // check document is ready
            using (JSObject doc = (JSObject)info.Webview.ExecuteJavascriptWithResult(@"document"))
            {
                // With no document yet, nothing is built or run.
                if (doc == null)
                    return;

                var strJS = string.Empty;
                foreach (var kvp in _srcs)
                {
                    var zoneid = kvp.Key;
                    var filePath = kvp.Value.Item1;
                    var bgcolor = kvp.Value.Item2;
                    if (filePath != null)
                    {
                        // Entries with a null URI, or with a file that does not exist on disk, are
                        // skipped. The check uses OriginalString, while the script uses
                        // AbsoluteUri.
                        if (File.Exists(filePath.OriginalString))
                        {
                            // Only Color.Transparent itself takes this branch, which puts the
                            // image straight into the emptied element. Color equality also
                            // compares known-colour identity, so a custom colour with alpha 0 goes
                            // to the else branch and gets a full-size coloured div around the
                            // image.
                            if (Color.Transparent == bgcolor)
                                strJS += @"var ele = document.getElementById('" + JSTask_Set_Text.EscapeJsString(zoneid) + "');" +
                                         @"while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);" +
                                         @"var eleimg = document.createElement('img');" +
                                         @"eleimg.src = '" + JSTask_Set_Text.EscapeJsString(filePath.AbsoluteUri) + "';" +
                                         @"ele.appendChild(eleimg);";
                            else
                            {
                                var bgcolor_webcontrol = ColorTranslator.ToHtml(bgcolor);
                                // Fully opaque and fully transparent colours keep the ToHtml form.
                                // Partial alpha becomes rgba with alpha/255 at two significant
                                // digits; for example, A=128 gives 128/255 = 0.50196, written as
                                // 0.5.
                                if (bgcolor.A != 255 && bgcolor.A != 0)
                                {
                                    bgcolor_webcontrol = String.Format("rgba({0},{1},{2},{3})", bgcolor.R.ToString(CultureInfo.InvariantCulture), bgcolor.G.ToString(CultureInfo.InvariantCulture), bgcolor.B.ToString(CultureInfo.InvariantCulture), ((double)(bgcolor.A) / 255.0).ToString("G02", CultureInfo.InvariantCulture));
                                }

                                strJS += @"var ele = document.getElementById('" + JSTask_Set_Text.EscapeJsString(zoneid) + "');" +
                                         @"while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);" +
                                         @"var eleimg = document.createElement('img');" +
                                         @"eleimg.src = '" + JSTask_Set_Text.EscapeJsString(filePath.AbsoluteUri) + "';" +
                                         @"var subdiv = document.createElement('div');" +
                                         @"subdiv.setAttribute('style','background-color:" + bgcolor_webcontrol + "; width: 100%; height: 100%;');" +
                                         @"subdiv.appendChild(eleimg);" +
                                         @"ele.appendChild(subdiv);";
                            }
                        }
                    }
                }
                // Runs the joined snippets of all entries in a single call; with an empty
                // dictionary the script is empty.
                info.Webview.ExecuteJavascript(strJS);
            }
        }
        #endregion
    }
}
