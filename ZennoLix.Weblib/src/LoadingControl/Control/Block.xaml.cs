using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LoadingControl.Control
{
    /// <summary>
    /// Interaction logic for Block.xaml
    /// </summary>
    public partial class Block : UserControl
    {
        /// <summary>
        /// Only loads the markup; the control has no behaviour of its own beyond its empty
        /// LayoutRoot grid.
        /// </summary>
        public Block()
        {
            InitializeComponent();
        }
    }
}
