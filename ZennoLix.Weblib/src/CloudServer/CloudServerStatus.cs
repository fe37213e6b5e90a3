using System;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// What a cloud server is doing: whether its credential and bucket were accepted, and the
    /// state of its last upload or removal job.
    /// </summary>
    public class CloudServerStatus
    {
        public CloudServerStatus() { }

        public CloudServerStatus(CloudServerStatus status)
        {
            Uuid = status.Uuid;
            AuthorityStatus = status.AuthorityStatus;
            JobStatus = status.JobStatus;
            ErrorMessage = status.ErrorMessage;
        }

        public Guid Uuid { get; internal set; }
        public AuthorityStatus AuthorityStatus { get; internal set; }
        public JobStatus JobStatus { get; internal set; }
        /// <summary>
        /// Why the last validation or job failed; null after a success.
        /// </summary>
        public string ErrorMessage { get; internal set; }
    }
}
