namespace ZennoLix.Sign.Exporter
{
    /// <summary>
    /// Status of one export job. InQueue is zero, so a new job starts InQueue; Cancel, Success
    /// and Fail are final.
    /// </summary>
    public enum ExportJobStatus
    {
        InQueue = 0,
        Waiting,
        Translating,
        Exporting,
        Cancelling,
        Cancel,
        Success,
        Fail
    }
}
