/*
 * Writes text into HTML elements of a page in an Awesomium web view, one element for each zone ID.
 * Both constructors fill a map from element ID to text. _do_task turns the whole map into one
 * script of innerHTML assignments and runs it in a single ExecuteJavascript call.
 */
using Awesomium.Core;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System;

namespace ZennoLix.Sign.Manager.Render.JSTask
{
    /// <summary>
    /// The JSTask_Set_Text class: Implement ProcessingTask that set text.
    /// </summary>
    internal sealed class JSTask_Set_Text : ProcessingTask
    {
        private Dictionary<string, string> _srcs;

        public JSTask_Set_Text(string zoneID, string text)
        {
            _srcs = new Dictionary<string, string>();
            _srcs.Add(zoneID, text);
        }

        public JSTask_Set_Text(Dictionary<string, string> srcs)
        {
            // Keeps the caller's dictionary itself, so changes made to it before the task runs are
            // included.
            _srcs = srcs;
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            using (JSObject js = (JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                // When the document lookup gives null, nothing is written.
                if ((dynamic)js == null)
                    return;
                string cmd = string.Empty;

                foreach (KeyValuePair<string,string> kvp in _srcs)
                {
                    // The text is HTML-encoded, its backslashes are doubled, and then line breaks
                    // become <br>. Environment.NewLine is replaced first, so on Windows "a\r\nb"
                    // gives "a<br>b" rather than two breaks.
                    string tmp = WebUtility.HtmlEncode(kvp.Value).Replace("\\", "\\\\").Replace(Environment.NewLine, "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
                    cmd = cmd + "document.getElementById('" + EscapeJsString(kvp.Key) + "').innerHTML = '" + tmp + "';";
                }
                info.Webview.ExecuteJavascript(cmd);
            }
        }

        internal static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
