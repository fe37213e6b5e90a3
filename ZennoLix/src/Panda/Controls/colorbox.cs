/*
 * Shows a single solid color: setting the SolidColorBrush dependency property runs ColorChanged,
 * which paints the new brush onto the background of the control's border element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for ColorBox.xaml
    /// </summary>
    public partial class ColorBox : UserControl
    {
        #region color

        /// <summary>
        /// Registered under the name "SolidColorBrush" to match the CLR property. The default is
        /// null, and the callback runs only on a change, so that default is never pushed to the
        /// border.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "SolidColorBrush", typeof(SolidColorBrush), typeof(ColorBox),
            new PropertyMetadata(null, new PropertyChangedCallback(ColorChanged)));

        public SolidColorBrush SolidColorBrush
        {
            get { return (SolidColorBrush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        #endregion

        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorBox)d).border.Background = (SolidColorBrush)e.NewValue;
        }

        public ColorBox()
        {
            InitializeComponent();
        }
    }
}
