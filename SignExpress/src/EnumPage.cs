/*
 * The pages the application can switch between; ConfirmSwitch receives one of these as the target.
 */
namespace SignExpress
{
    public enum enumPage
    { 
        PAGE_MAIN,
        PAGE_TEMPLATE_SELECT,
        PAGE_PRESENTATION_EDITOR,
        PAGE_SCHEDULE,
        PAGE_PLAYER_CONFIG,
    }
}
