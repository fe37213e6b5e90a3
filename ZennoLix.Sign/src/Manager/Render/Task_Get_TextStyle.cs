/*
 * Reads a group's text style from the page by calling ia_gettextstyle with the escaped group name
 * and turning the comma-separated reply into a TextStyle. The constructor sets IsSynchronous so
 * the caller can read TextStyle after the run. TextStyle stays null when the page returns
 * undefined or a string that does not split into exactly three parts.
 */
using System;
using Awesomium.Core;
using ZennoLix.Sign.Model;
using System.Drawing;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Get_TextStyle : ProcessingTask
    {
        string _groupname;

        TextStyle _textstyle;

        public Task_Get_TextStyle(string group)
        {
            IsSynchronous = true;
            GroupName = group;
        }

        string GroupName
        {
            get
            {
                return _groupname;
            }
            set
            {
                _groupname = value;
            }
        }

        public TextStyle TextStyle
        {
            get
            {
                return _textstyle;
            }
            private set
            {
                _textstyle = value;
            }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            string str = "ia_gettextstyle('" + JSTask.JSTask_Set_Text.EscapeJsString(GroupName) + "');";
            JSValue jsvalue = info.Webview.ExecuteJavascriptWithResult(str);

            if (!jsvalue.IsUndefined)
            {
                // The reply is read as font,size,color, e.g. "'Open Sans',12.5,#FF0000". A font
                // list that itself contains commas gives more than three items, and then no style
                // is set.
                var items = ((string)jsvalue).Split(',');
                if (3 == items.Length)
                {
                    string font = items[0];
                    // Invariant culture makes the dot in "12.5" the decimal separator on any
                    // system locale; a size that is not a number throws FormatException.
                    double fontsize = Convert.ToDouble(items[1], System.Globalization.CultureInfo.InvariantCulture);
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(items[2]);

                    // For a quoted font, the text after the first single quote up to the next one
                    // is kept, so 'Open Sans' becomes Open Sans; an unquoted name is left as it
                    // is.
                    var match = System.Text.RegularExpressions.Regex.Match(font, @"'([^']*)");
                    if (match.Success)
                        font = match.Groups[1].Value;

                    TextStyle = new TextStyle()
                    {
                        Font = font,
                        Fontsize = fontsize,
                        Color = color
                    };
                }
            }
        }
    }
}
