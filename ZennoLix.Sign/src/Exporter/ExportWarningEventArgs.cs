/*
 * Holds the warning arguments that export jobs raise, such as the cloud job's size-limit warning.
 * The constructor fixes the message and whether the warning can be cancelled, and sets the status
 * to Stop_Failed.
 */
using ZennoLix.Sign.Synchronizer;

namespace ZennoLix.Sign.Exporter
{
    internal class ExportWarningEventArgs : WarningEventArgs
    {
        private bool _retry = false;
        private string _message = string.Empty;
        private bool _iscancelable = true;
        private bool _cancel = true;
        private ProcessingStatus _status = ProcessingStatus.Unknown;

        internal ExportWarningEventArgs(string msg, bool iscancelable)
        {
            Message = msg;
            IsCancelable = iscancelable;
            Status = ProcessingStatus.Stop_Failed;
        }

        public override string Message
        {
            get
            {
                return _message;
            }
            protected set
            {
                _message = value;
            }
        }

        public override bool IsCancelable
        {
            get
            {
                return _iscancelable;
            }
            protected set
            {
                _iscancelable = value;
            }
        }

        /// <summary>
        /// When IsCancelable is false, writes are ignored and Cancel keeps its initial value, true.
        /// </summary>
        public override bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                if (IsCancelable)
                {
                    _cancel = value;
                }
            }
        }

        public override ProcessingStatus Status
        {
            get
            {
                return _status;
            }
            protected set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Handlers outside this assembly can read Retry but cannot set it.
        /// </summary>
        public override bool Retry
        {
            get
            {
                return _retry;
            }

            internal set
            {
                _retry = value;
            }
        }
    }
}
