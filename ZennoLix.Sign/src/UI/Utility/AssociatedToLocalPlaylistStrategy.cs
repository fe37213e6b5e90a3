/*
 * Priority strategy for players tied to a local playlist, ranking WAN first, then LAN, then
 * Transition for the base logic.
 */
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.UI.Utility {
    public class AssociatedToLocalPlaylistStrategy : CustomPriorityStrategy {
        static readonly PlayerCategory[] ONLINE_STATUS_PRIORITY = new PlayerCategory[] {
            PlayerCategory.WAN,  PlayerCategory.LAN, PlayerCategory.Transition
        };

        public AssociatedToLocalPlaylistStrategy() : base(ONLINE_STATUS_PRIORITY) {
        }
    }
}
