/*
 * Kinds of server subscription; Unknown is zero, so an unset value reads as Unknown.
 */
namespace ZennoLix.Adapi.Smil
{
    public enum ServerSubscriptionType
    {
        Unknown,

        PlayerInfoReport,

        InventoryReport,

        PlayLogCollection,

        EventLogCollection,

		TaskSchedule,

        TaskExecutionReport
    }
}
