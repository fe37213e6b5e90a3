/*
 * Wraps an action as an ICommand. ICommand.Execute goes through the virtual DoExecute, which a
 * subclass such as AsynchronousCommand can override, and InvokeAction finally calls whichever
 * action the constructor stored. One flag decides whether the command may run, and both the
 * CanExecute property and ICommand.CanExecute read it.
 */
using System;
using System.Windows.Input;

namespace Apex.MVVM
{
    /// <summary>
    /// An ICommand over an action, with or without the command parameter.
    /// </summary>
    public class Command : ICommand
    {
        /// <summary>
        /// Each constructor sets only one of these two actions; the other stays null.
        /// </summary>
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

        /// <summary>
        /// The parameter is ignored; the answer is the flag alone.
        /// </summary>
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
            InvokeAction(param);
        }

        /// <summary>
        /// The parameterless action wins when set. When neither action is set, as after passing
        /// null to a constructor, nothing runs.
        /// </summary>
        protected void InvokeAction(object param)
        {
            if (_action != null)
                _action();
            else if (_parameterizedAction != null)
                _parameterizedAction(param);
        }
    }
}
