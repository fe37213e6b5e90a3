/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// CtrlDefaultPresentationSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CtrlDefaultPresentationSetting : UserControl
    {
        public CtrlDefaultPresentationSetting()
        {
            InitializeComponent();
        }
    }
}
