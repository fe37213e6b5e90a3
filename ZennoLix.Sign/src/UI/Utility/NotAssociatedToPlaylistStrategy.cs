using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.UI.Utility {
    public class NotAssociatedToPlaylistStrategy : CustomPriorityStrategy {
        /// <summary>
        /// Here LAN ranks first, and ZennoLixCare is also ranked, last.
        /// </summary>
        static readonly PlayerCategory[] ONLINE_STATUS_PRIORITY = new PlayerCategory[] {
            PlayerCategory.LAN, PlayerCategory.Transition, PlayerCategory.WAN, PlayerCategory.ZennoLixCare
        };

        public NotAssociatedToPlaylistStrategy() : base(ONLINE_STATUS_PRIORITY) {
        }
    }
}
