namespace ZennoLix.Sign.Synchronizer
{
    /// <summary>
    /// Unknown is zero, so an export mode that was never set reads as Unknown. The application's
    /// names stand for the same modes: None is Unknown, ToUSB is USB, ToLAN and Local are Player
    /// (players on the LAN), ToCloud is CloudServer, and LocalAndCloud is SERVER (the web drive,
    /// with the LAN players pointed at it).
    /// </summary>
    public enum ExportMode
    {
        Unknown = 0,
        Player = 1,
        USB = 2,
        SERVER = 3,
        CloudServer = 4,
        None = Unknown,
        ToUSB = USB,
        ToLAN = Player,
        ToCloud = CloudServer,
        Local = Player,
        LocalAndCloud = SERVER
    }
}
