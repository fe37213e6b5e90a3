namespace ZennoLix.Sign.UI.Utility
{
    /// <summary>
    /// Unknown is zero, so content that has not been checked yet reads as Unknown and not as
    /// Normal.
    /// </summary>
    public enum ContentState
    {
        Unknown,

        /// <summary> 
        /// All files in content are available 
        /// </summary>
        Normal,

        /// <summary> 
        /// Some files in content are missing, but left one is available 
        /// </summary>
        Warning,

        /// <summary>
        /// Some files in content are missing, and left files are unavailable
        /// </summary>
        Error
    }
}
