namespace ZennoLix.Sign.Synchronizer
{
    /// <summary>
    /// Unknown is 9 and not 0, so a default status reads as normal instead. The application's
    /// names stand for the same states: Idle is normal, None is Unknown, Cancelling is canceling,
    /// Flushing is pending, Processing is playlist_translate, Uploading is playlist_upload,
    /// Exporting is export_processing, Complete is export_success and Fail is export_fail.
    /// Stop_Failed is export_processing too: it is the status an export warning carries while the
    /// job waits for the user's answer.
    /// </summary>
    public enum ProcessingStatus
    {
        normal = 0,
        cancel = 1,
        canceling = 2,
        pending = 3,
        playlist_translate = 4,
        playlist_upload = 5,
        export_processing = 6,
        export_success = 7,
        export_fail = 8,
        Unknown = 9,
        Idle = normal,
        None = Unknown,
        Cancel = cancel,
        Cancelling = canceling,
        Flushing = pending,
        Processing = playlist_translate,
        Uploading = playlist_upload,
        Exporting = export_processing,
        Stop_Failed = export_processing,
        Complete = export_success,
        Fail = export_fail
    }
}
