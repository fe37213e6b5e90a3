/*
 * Asks the loaded page to run its ia_removegroupstyle function for one group name given at
 * construction. It does not set IsSynchronous and reads nothing back.
 */
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Clear_CustomizeTextStyle : ProcessingTask
    {
        string _groupname;

        public Task_Clear_CustomizeTextStyle(string group)
        {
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

        internal override void _do_task(ref WebViewInfo info)
        {
            // The name goes between single quotes as it stands, so group title gives
            // ia_removegroupstyle('title').
            string str = string.Format("ia_removegroupstyle('{0}')", GroupName);
            info.Webview.ExecuteJavascript(str);
        }
    }
}
