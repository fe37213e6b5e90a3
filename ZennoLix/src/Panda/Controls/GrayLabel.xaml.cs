/*
 * GrayLabel is a label control that shows Text inside a Border and runs in one of two modes. In
 * Header mode it is restyled once on Loaded to a dim gray 12-point caption. In Button mode it
 * inverts its colours while the mouse is over it by swapping the border background with the label
 * foreground. The mode is read only when Loaded or a mouse event fires, never through a change
 * callback.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace ZennoLix.Panda.Controls
{
    public partial class GrayLabel
    {
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set 
            {
                SetValue(TextProperty, value);
            }
        }
        /// <summary>
        /// The default is "Text". The callback does not run for the default, so the inner Label
        /// keeps its XAML content until a different value is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                                        typeof(string),
                                        typeof(GrayLabel),
                                        new PropertyMetadata("Text", TextChanged));
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GrayLabel control = (GrayLabel)d;

            // The raw new value becomes Label.Content as an object, so a null Text leaves the
            // label empty.
            control.Label.Content = e.NewValue;
        }

        public HeaderOrButton HeaderOrButton
        {
            get
            {
                return (HeaderOrButton)GetValue(HeaderOrButtonProperty);
            }
            set
            {
                SetValue(HeaderOrButtonProperty, value);
            }
        }
        /// <summary>
        /// Registered without a change callback, and defaulting to Header. Switching modes after
        /// Loaded does not restyle the label; only the mouse handlers see the new mode.
        /// </summary>
        public static readonly DependencyProperty HeaderOrButtonProperty =
            DependencyProperty.Register("HeaderOrButton",
                                        typeof(HeaderOrButton),
                                        typeof(GrayLabel),
                                        new PropertyMetadata(HeaderOrButton.Header));

        public GrayLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The swap exchanges Border.Background and Label.Foreground. For example, a white
        /// background with gray text becomes gray with white text while hovered.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.HeaderOrButton != HeaderOrButton.Button)
                return;

            Brush brush = this.Border.Background;
            this.Border.Background = this.Label.Foreground;
            this.Label.Foreground = brush;
        }

        /// <summary>
        /// MouseLeave performs exactly the same swap as MouseEnter. Swapping twice restores the
        /// original pair, so no stored state is needed.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.HeaderOrButton != HeaderOrButton.Button)
                return;

            Brush brush = this.Border.Background;
            this.Border.Background = this.Label.Foreground;
            this.Label.Foreground = brush;
        }

        /// <summary>
        /// Header styling overrides the XAML foreground and font size once per Loaded event. Button
        /// mode keeps whatever the XAML declared.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.HeaderOrButton == HeaderOrButton.Header)
            {
                this.Label.Foreground = Brushes.DimGray;
                this.Label.FontSize = 12d;
            }
        }
    }
}
