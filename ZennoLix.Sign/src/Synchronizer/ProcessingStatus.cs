namespace ZennoLix.Sign.Synchronizer
{
    /// <summary>
    /// Unknown is 9 and not 0, so a default status reads as normal instead. Stop_Failed is the
    /// status an export warning carries while the job waits for the user's answer.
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
        Stop_Failed = 10
    }
}
