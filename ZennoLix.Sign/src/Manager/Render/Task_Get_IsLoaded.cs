/*
 * Reports whether the view has loaded by copying the WebViewInfo flag when the task runs.
 */
namespace ZennoLix.Sign.Manager.Render
{
    internal class Task_Get_IsLoaded : ProcessingTask
    {
        private bool _loaded;

        public Task_Get_IsLoaded()
        {
            this.IsSynchronous = true;
        }

        public bool IsLoaded
        {
            get { return _loaded; }
            private set { _loaded = value; }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            // A snapshot taken at run time; later changes to info.IsLoaded are not reflected.
            IsLoaded = info.IsLoaded;
        }
    }

}
