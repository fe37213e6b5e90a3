/*
 * Pairs a player action mode with the ID of the player it applies to.
 */
using System;

using ZennoLix.Sign.Manager;

namespace SignExpress.UI.Utility
{
    public struct RetryArgument
    {
        public PlayerActionMode Mode;
        public Guid PlayerId;
    }
}
