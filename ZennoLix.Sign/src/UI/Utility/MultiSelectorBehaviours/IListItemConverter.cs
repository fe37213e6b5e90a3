using System;

namespace ZennoLix.Sign.UI.Utility.MultiSelectorBehaviours
{
    /// <summary>
    /// Maps items between a master list and a target list in both directions, so ConvertBack should
    /// undo Convert, or selections drift when they are synchronised.
    /// </summary>
    public interface IListItemConverter
    {
        /// <summary>
        /// Converts an item in the master list to an item in the target list.
        /// </summary>
        object Convert(object masterListItem);
        /// <summary>
        /// Converts an item in the target list to an item in the master list.
        /// </summary>
        object ConvertBack(object targetListItem);
    }
}
