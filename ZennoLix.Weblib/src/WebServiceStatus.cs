using System;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// State of a web service: enabled by the user, connected to the server, and the last error.
    /// </summary>
    public class WebServiceStatus
    {
        public WebServiceStatus()
        {
            IsEnabled = false;
            IsConnect = false;
            ErrorType = WebServiceErrorType.None;
            ErrorMessage = null;
        }

        public WebServiceStatus(WebServiceStatus status)
        {
            IsEnabled = status.IsEnabled;
            IsConnect = status.IsConnect;
            ErrorType = status.ErrorType;
            ErrorMessage = status.ErrorMessage;
        }

        public bool IsEnabled { get; internal set; }
        public bool IsConnect { get; internal set; }
        public WebServiceErrorType ErrorType { get; internal set; }
        public string ErrorMessage { get; internal set; }
    }

    /// <summary>
    /// Carries a copy of the status as it was when the change was raised.
    /// </summary>
    public class SAServiceStatusChangedEventArgs : EventArgs
    {
        public SAServiceStatusChangedEventArgs(WebServiceStatus status)
        {
            Status = new WebServiceStatus(status);
        }

        public WebServiceStatus Status { get; private set; }
    }

    /// <summary>
    /// Result of a query to the signage service: the request kind, whether it failed and why, and
    /// what it returned.
    /// </summary>
    public class SAWebQueryCompleteEventArgs : EventArgs
    {
        public SAWebQueryCompleteEventArgs(SAWebRequestType requestType, object result, string error = null)
        {
            RequestType = requestType;
            Result = result;
            Error = error;
        }

        public SAWebRequestType RequestType { get; private set; }
        public bool IsFault { get { return Error != null; } }
        public string Error { get; private set; }
        public object Result { get; private set; }
    }
}
