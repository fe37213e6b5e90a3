using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace Apex.MVVM
{
    /// <summary>
    /// A Command whose action runs on a worker thread. The action hands UI work back with
    /// ReportProgress, which runs it on the thread that created the command. While a run is going
    /// on (IsExecuting), a further Execute is ignored.
    /// </summary>
    public class AsynchronousCommand : Command, INotifyPropertyChanged
    {
        private readonly Dispatcher _callingDispatcher;
        private bool _isExecuting;

        public AsynchronousCommand(Action action, bool canExecute = true)
            : base(action, canExecute)
        {
            _callingDispatcher = Dispatcher.CurrentDispatcher;
        }

        public AsynchronousCommand(Action<object> parameterizedAction, bool canExecute = true)
            : base(parameterizedAction, canExecute)
        {
            _callingDispatcher = Dispatcher.CurrentDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsExecuting
        {
            get { return _isExecuting; }
            private set
            {
                if (_isExecuting != value)
                {
                    _isExecuting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExecuting"));
                }
            }
        }

        public override void DoExecute(object param)
        {
            if (IsExecuting)
                return;

            IsExecuting = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    InvokeAction(param);
                }
                finally
                {
                    ReportProgress(() => IsExecuting = false);
                }
            });
        }

        /// <summary>
        /// Runs the action on the creating thread: at once when called there, else queued to it.
        /// </summary>
        public void ReportProgress(Action action)
        {
            if (_callingDispatcher.CheckAccess())
                action();
            else
                _callingDispatcher.BeginInvoke(action);
        }
    }
}
