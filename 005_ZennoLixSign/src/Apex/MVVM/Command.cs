using System;
using System.Windows.Input;

namespace Apex.MVVM
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs args);

    public delegate void CancelCommandEventHandler(object sender, CancelCommandEventArgs args);

    /// <summary>
    /// An ICommand over an action, with or without the command parameter. Executing is raised
    /// first and may cancel the run; Executed follows the action.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _action;
        private readonly Action<object> _parameterizedAction;
        private bool _canExecute;

        public Command(Action action, bool canExecute = true)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public Command(Action<object> parameterizedAction, bool canExecute = true)
        {
            _parameterizedAction = parameterizedAction;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public event CancelCommandEventHandler Executing;

        public event CommandEventHandler Executed;

        /// <summary>
        /// Whether the command can run; a change raises CanExecuteChanged.
        /// </summary>
        public bool CanExecute
        {
            get { return _canExecute; }
            set
            {
                if (_canExecute != value)
                {
                    _canExecute = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return _canExecute;
        }

        void ICommand.Execute(object parameter)
        {
            DoExecute(parameter);
        }

        public virtual void DoExecute(object param)
        {
            var args = new CancelCommandEventArgs() { Parameter = param, Cancel = false };
            InvokeExecuting(args);
            if (args.Cancel)
                return;

            InvokeAction(param);
            InvokeExecuted(new CommandEventArgs() { Parameter = param });
        }

        protected void InvokeAction(object param)
        {
            if (_action != null)
                _action();
            else if (_parameterizedAction != null)
                _parameterizedAction(param);
        }

        protected void InvokeExecuting(CancelCommandEventArgs args)
        {
            Executing?.Invoke(this, args);
        }

        protected void InvokeExecuted(CommandEventArgs args)
        {
            Executed?.Invoke(this, args);
        }
    }
}
