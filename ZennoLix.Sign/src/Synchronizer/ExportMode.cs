/*
 * Export targets; Unknown is 0, so an unset ExportMode reads as Unknown.
 */
namespace ZennoLix.Sign.Synchronizer
{
    public enum ExportMode
    {
        Unknown = 0,
        Player = 1,
        USB = 2,
        SERVER = 3,
        CloudServer = 4
    }
}
