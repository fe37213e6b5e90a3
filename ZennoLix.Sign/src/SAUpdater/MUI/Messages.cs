/*
 * Message keys numbered 0–7 by order, so inserting a member shifts every later value.
 */
namespace SAUpdater.MUI
{
    public enum Messages
    {
        UpdateFoundMessage,
        UpdateAvailableMessage,
        UpdateUnAvailableMessage,
        UpdateWaitMessage,
        UpdateLinkMessage,
        Cancel,
        Download,
        NewVersion
    }
}
