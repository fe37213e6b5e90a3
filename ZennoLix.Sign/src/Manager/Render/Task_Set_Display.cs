/*
 * Sets the CSS display of one element, found by id, to inline or none. The page's document object
 * is fetched first, and the task returns with no change if that comes back null; the using block
 * disposes the JSObject. The enum value is mapped to a CSS keyword, and the script runs only when
 * that mapping produced a non-empty string, so a value outside the two cases changes nothing.
 */
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_Display : ProcessingTask
    {
        string _id;
        DisplayType _display;

        public Task_Set_Display(string id, DisplayType visibility)
        {
            ID = id;
            Display = visibility;
        }

        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        DisplayType Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            using (JSObject obj = (JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                dynamic dynamic = obj;
                if (null == dynamic)
                    return;

                string str = string.Empty;
                switch (Display)
                {
                    case DisplayType.inline:
                        str = "inline";
                        break;
                    case DisplayType.none:
                        str = "none";
                        break;
                }

                if (false == string.IsNullOrEmpty(str))
                {
                    // The id is escaped for a single-quoted JS string; for example, id sig1 with
                    // none gives document.getElementById('sig1').style.display = 'none';.
                    string script = "document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(ID) + "').style.display = '" + str + "';";
                    info.Webview.ExecuteJavascript(script);
                }
            }
        }

        public enum DisplayType
        {
            inline,
            none
        }
    }
}
