namespace SignExpress
{
    /// <summary>
    /// What a page is handed when MainWindow asks it to run or check a command. It is passed by
    /// ref, so the page's answer (handled, result) is what MainWindow reads afterwards.
    /// </summary>
    public struct CommandExcuteArgs
    {
        public object parameter;
        /// <summary>
        /// Set by a page that answered the command itself; MainWindow then skips its own handling.
        /// </summary>
        public bool handled;
        /// <summary>
        /// The can-execute answer of a page that set handled.
        /// </summary>
        public bool result;

        public CommandExcuteArgs(object parameter)
        {
            this.parameter = parameter;
            this.handled = false;
            this.result = false;
        }
    }
}
