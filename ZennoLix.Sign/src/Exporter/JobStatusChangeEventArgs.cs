/*
 * Holds the immutable arguments for JobStatusChanged; ExportBaseJob's status setter fills only the
 * status and mode, leaving description, progress and error null.
 */
using ZennoLix.Sign.Synchronizer;
using System;

namespace ZennoLix.Sign.Exporter
{
    public class JobStatusChangeEventArgs : EventArgs
    {
        public ExportJobStatus JobStatus { get; private set; }
        public string Error { get; private set; }
        public string Description { get; private set; }
        public string Progress { get; private set; }
        public ExportMode ExportMode { get; private set; }

        public JobStatusChangeEventArgs(ExportJobStatus jobStatus, ExportMode mode, string description, string progress, string error)
        {
            this.JobStatus = jobStatus;
            this.ExportMode = mode;
            this.Description = description;
            this.Progress = progress;
            this.Error = error;
        }
    }
}
