/*
 * Maps a three-state setting onto a WPF control's Visibility and IsEnabled, so callers can hide a
 * control, show it disabled, or show it enabled with one value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    public enum ControlVisibility
    {
        Visible = 0,
        Disabled = 1,
        Collapsed = 2
    }

    public class ControlVisibilityUtility
    {
        public static void SwitchControlVisibility(Control ctrl, ControlVisibility visibility)
        {
            switch (visibility)
            {
                case ControlVisibility.Visible:
                    ctrl.Visibility = Visibility.Visible;
                    ctrl.IsEnabled = true;
                    break;
                case ControlVisibility.Disabled:
                    ctrl.Visibility = Visibility.Visible;
                    ctrl.IsEnabled = false;
                    break;
                // Collapsed leaves IsEnabled unchanged; only the Visible case sets it back to
                // true.
                case ControlVisibility.Collapsed:
                    ctrl.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private ControlVisibilityUtility()
        {
        }
    }
}
