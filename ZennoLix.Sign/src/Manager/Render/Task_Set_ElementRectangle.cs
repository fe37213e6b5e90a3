/*
 * Places one element absolutely at a given rectangle by running a script that looks the element up
 * by id and sets its left, top, width and height. The task is synchronous. Because the assignments
 * sit inside an if (ele) check, an id with no matching element changes nothing in the page.
 */
using Awesomium.Core;
using System.Drawing;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_ElementRectangle : ProcessingTask
    {
        string _id;
        Rectangle _rect = Rectangle.Empty;

        public Task_Set_ElementRectangle(string id, Rectangle rect)
        {
            IsSynchronous = true;
            ID = id;
            Rectangle = rect;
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


        Rectangle Rectangle
        {
            get
            {
                return _rect;
            }
            set
            {
                _rect = value;
            }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            Rectangle rect = Rectangle;

            // Coordinates are written as the bare integers of the Rectangle; for example, a
            // rectangle at (10, 20) sized 100x50 gives left = 10, top = 20, width = 100 and height
            // = 50.
            string str = "var ele = document.getElementById('" + JSTask.JSTask_Set_Text.EscapeJsString(ID) + "');" +
                "if (ele) {" +
                    "ele.style.position = \"absolute\";" +
                    "ele.style.left = " + rect.X.ToString() + ";" +
                    "ele.style.top = " + rect.Y.ToString() + ";" +
                    "ele.style.width = " + rect.Width.ToString() + ";" +
                    "ele.style.height = " + rect.Height.ToString() + ";" +
                "}";
            info.Webview.ExecuteJavascript(str);
        }
    }
}
