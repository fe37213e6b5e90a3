/*
 * Applies a text style to a group by passing its font, size and HTML colour to the page's
 * ia_settextstyle function. Unlike the reading tasks, it does not set IsSynchronous and produces
 * no result.
 */
using System;
using System.Linq;
using Awesomium.Core;
using ZennoLix.Sign.Model;
using System.Drawing;
using System.Globalization;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_TextStyle : ProcessingTask
    {
        string _groupname;

        TextStyle _textstyle;


        public Task_Set_TextStyle(string group, TextStyle style)
        {
            GroupName = group;
            TextStyle = style;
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

        TextStyle TextStyle
        {
            get
            {
                return _textstyle;
            }
            set
            {
                _textstyle = value;
            }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            string str_font = TextStyle.Font; ;
            double str_fontsize = TextStyle.Fontsize;
            // ColorTranslator.ToHtml gives a name such as Red for a known colour and #RRGGBB
            // otherwise.
            string str_color = ColorTranslator.ToHtml(TextStyle.Color);

            // A font name with spaces is wrapped in single quotes inside the double-quoted
            // argument, so Open Sans reaches the page as 'Open Sans', the form that
            // Task_Get_TextStyle strips again when it reads the style back.
            if (str_font.Contains(' '))
                str_font = string.Format("'{0}'", str_font);

            // The size is formatted with the invariant culture, so 12.5 is always written with a
            // dot and arrives in the page as one argument.
            string jscode = string.Format(CultureInfo.InvariantCulture, "ia_settextstyle('{0}',\"{1}\",{2},'{3}')", JSTask.JSTask_Set_Text.EscapeJsString(GroupName), str_font, str_fontsize, str_color);
            info.Webview.ExecuteJavascript(jscode);
        }
    }
}
