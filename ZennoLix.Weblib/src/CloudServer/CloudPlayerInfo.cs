using System;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// One player as its cloud server sees it. All times are UTC on the server's clock.
    /// ContentAssigned is the script the player was told to play and ContentCurrent the one it
    /// reported as fully prefetched, both as "contentId/scriptFilename".
    /// </summary>
    public class CloudPlayerInfo
    {
        public Guid PlayerID { get; set; }
        public Guid ServerID { get; set; }
        public string AssignedContentID { get; set; }
        public string ContentAssigned { get; set; }
        public string ContentCurrent { get; set; }
        public DateTime ContentAssignedTime { get; set; }
        public DateTime Heartbeat { get; set; }
        /// <summary>
        /// When the server answered the query this record came from.
        /// </summary>
        public DateTime ServerTime { get; set; }

        public DateTime BaseInfoUpdateTime { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public string ModelDescription { get; set; }
    }
}
