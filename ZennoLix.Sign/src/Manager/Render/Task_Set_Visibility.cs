/*
 * Shows or hides one element, by id, by setting its CSS visibility to visible or hidden. It takes
 * the same steps as Task_Set_Display: fetch document, return if it is null, map the enum to a
 * keyword, and run the script only when the keyword is non-empty. Unlike display none, hidden
 * keeps the element's layout space.
 */
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_Visibility : ProcessingTask
    {
        string _id;
        VisibilityType _visibility;

        public Task_Set_Visibility(string id, VisibilityType visibility)
        {
            ID = id;
            Visibility = visibility;
        }


        string ID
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

        VisibilityType Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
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
                // A value outside the two cases leaves str empty, and then no script is run.
                switch (Visibility)
                {
                    case VisibilityType.Visible:
                        str = "visible";
                        break;
                    case VisibilityType.Hidden:
                        str = "hidden";
                        break;
                }

                if (false == string.IsNullOrEmpty(str))
                {
                    // For example, id sig1 with Hidden gives
                    // document.getElementById('sig1').style.visibility = 'hidden';.
                    string script = "document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(ID) + "').style.visibility = '" + str + "';";
                    info.Webview.ExecuteJavascript(script);
                }
            }
        }

        public enum VisibilityType
        {
            Visible,
            Hidden
        }
    }
}
