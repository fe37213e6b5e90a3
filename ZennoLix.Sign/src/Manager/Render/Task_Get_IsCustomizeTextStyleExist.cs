/*
 * Asks the page, through its ia_isgroupstyleexist function, whether a style exists for one group,
 * and stores the answer in IsExist for the caller to read once the task has run. The constructor
 * sets IsSynchronous, as the other task here that returns a value also does.
 */
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Get_IsCustomizeTextStyleExist : ProcessingTask
    {
        string _groupname;

        bool _isexist;

        public Task_Get_IsCustomizeTextStyleExist(string group)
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

        public bool IsExist
        {
            get
            {
                return _isexist;
            }
            private set
            {
                _isexist = value;
            }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            string str = string.Format("ia_isgroupstyleexist('{0}')", GroupName);
            JSValue jsvalue = info.Webview.ExecuteJavascriptWithResult(str);
            // An undefined result leaves IsExist unchanged, which is false on a new task; any
            // other result is cast straight to bool.
            if (!jsvalue.IsUndefined)
            {
                IsExist = (bool)jsvalue;
            }
        }
    }
}
