/*
 * Puts an element, by id, into a named group by calling the page's ia_setgroup with both strings.
 * The task is synchronous, and the script's return value is not kept.
 */
namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_Group : ProcessingTask
    {
        string _id;
        string _groupname;

        public Task_Set_Group( string id, string group)
        {
            IsSynchronous = true;
            ID = id;
            GroupName = group;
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

        internal override void _do_task(ref WebViewInfo info)
        {
            // Both values go between single quotes as given, so id sig1 and group title produce
            // ia_setgroup('sig1', 'title');.
            string str = "ia_setgroup('" + ID + "', '" + GroupName + "');";
            info.Webview.ExecuteJavascriptWithResult(str);
        }
    }
}
