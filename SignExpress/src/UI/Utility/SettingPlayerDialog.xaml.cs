/*
 * Wraps one FuncFilterEntity as a bindable row for a WPF list. The constructor copies the entity's
 * type, title and description into change-notifying properties, and keeps both the entity and a
 * command for the row. Each setter stores its value and raises PropertyChanged with a cached
 * event-args instance, even when the value has not changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ZennoLix.Sign.Model.FunctionFilter;

namespace SignExpress.UI.Utility {
    #region Model_Player

    public class Model_Player : INotifyPropertyChanged {
        /// <summary>
        /// These event-args objects are static and shared by all instances, so raising a
        /// notification allocates nothing. Each name string must match its property name exactly,
        /// or bindings to that property will not update.
        /// </summary>
        private static readonly PropertyChangedEventArgs _modelFuncInfoEventArgs
            = new PropertyChangedEventArgs("ModelFunctionInfo");

        private static readonly PropertyChangedEventArgs _modelTitleEventArgs
            = new PropertyChangedEventArgs("ModelTitle");

        private static readonly PropertyChangedEventArgs _modelFuncTypeEventArgs
            = new PropertyChangedEventArgs("ModelFuncType");

        private static readonly PropertyChangedEventArgs _modelResponseCommandEventArgs
            = new PropertyChangedEventArgs("ModelResponseCommand");

        private static readonly PropertyChangedEventArgs _isCheckedEventArgs
            = new PropertyChangedEventArgs("IsChecked");

        private FuncFilterEntity _funcFilter;
        private ICommand _modelResponseCommand;
        private bool _isChecked;
        private string _modelFuncInfo = string.Empty;
        private string _modelTitle = string.Empty;
        private string _modelFuncType = string.Empty;

        public Model_Player(FuncFilterEntity filter, ICommand command) {
            _funcFilter = filter;

            ModelFuncType = filter.FuncType;
            ModelTitle = filter.Title;
            // Turns the literal four-character sequence backslash, r, backslash, n into a real
            // line break. A description stored as A, backslash, r, backslash, n, B therefore shows
            // as two lines.
            ModelFunctionInfo = filter.Description.Replace("\\r\\n", "\r\n");
            ModelResponseCommand = command;
        }

        /// <summary>
        /// The wrapped entity is set once in the constructor and has no setter, so a row always
        /// refers to the entity it was built from.
        /// </summary>
        public FuncFilterEntity FuncFilter {
            get { return _funcFilter; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            if (PropertyChanged != null) {
                PropertyChanged(this, eventArgs);
            }
        }

        public string ModelFunctionInfo {
            get { return _modelFuncInfo; }
            set {
                _modelFuncInfo = value;
                OnPropertyChanged(_modelFuncInfoEventArgs);
            }
        }

        public string ModelTitle {
            get { return _modelTitle; }
            set {
                _modelTitle = value;
                OnPropertyChanged(_modelTitleEventArgs);
            }
        }

        public string ModelFuncType {
            get { return _modelFuncType; }
            set {
                _modelFuncType = value;
                OnPropertyChanged(_modelFuncTypeEventArgs);
            }
        }

        public ICommand ModelResponseCommand {
            get { return _modelResponseCommand; }
            set {
                _modelResponseCommand = value;
                OnPropertyChanged(_modelResponseCommandEventArgs);
            }
        }

        /// <summary>
        /// Starts false; the constructor takes nothing from the entity for it.
        /// </summary>
        public bool IsChecked {
            get { return _isChecked; }
            set {
                _isChecked = value;
                OnPropertyChanged(_isCheckedEventArgs);
            }
        }
    }

    #endregion
}
