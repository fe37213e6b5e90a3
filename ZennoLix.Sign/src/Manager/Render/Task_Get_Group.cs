/*
 * Asks the page for an element's group by calling its ia_getgroup function with the stored id and
 * keeps the returned string in GroupName.
 */
namespace ZennoLix.Sign.Manager.Render
{
    internal class Task_Get_Group : ProcessingTask
    {
        private string _id;
        private string _groupname;

        public Task_Get_Group(string id)
        {
            this.IsSynchronous = true;
            ID = id;
        }

        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string GroupName
        {
            get { return _groupname; }
            private set { _groupname = value; }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            string js = "ia_getgroup(\"" + ID + "\");";
            // The script result is cast to string; GroupName stays null until the task has run.
            GroupName = (string)info.Webview.ExecuteJavascriptWithResult(js);
        }
    }

}
