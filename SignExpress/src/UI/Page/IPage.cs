/*
 * Contract every page implements: refresh itself, approve leaving for another page, and handle or
 * query commands through by-reference arguments.
 */
using SignExpress;

namespace SignExpress.UI.Page
{
    public interface IPage
    {
        void Refresh();
        bool ConfirmSwitch(enumPage nextPage);
        void Execute(ref CommandExcuteArgs args, CommandType command);
        void CanExecute(ref CommandExcuteArgs args, CommandType command);
    }
}
