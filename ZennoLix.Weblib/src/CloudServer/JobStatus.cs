namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// Upload moves pending, then uploading, then uploadSuccess or uploadFail; removal moves
    /// removing, then removeSuccess or removeFail. The first member is the default for a new job.
    /// </summary>
    public enum JobStatus
    {
        /** waiting till authority finished. */
        unkown,

        /** waiting till uploading started. */
        pending,

        /** In uploading. */
        uploading,

        /** Upload action success. */
        uploadSuccess,

        /** Upload action fail and move to error repo if contents exist. */
        uploadFail,

        /** In removing. */
        removing,

        /** Remove action success. */
        removeSuccess,

        /** Remove action fail. */
        removeFail
    }
}
