using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// A text block that turns into a text box over itself (an EditableTextBlockAdorner) while
    /// IsInEditMode is set: a double click starts editing, Enter, Escape or leaving the box ends
    /// it. The box writes into Text, so bind Text two-way to keep the edit.
    /// </summary>
    public class EditableTextBlock : TextBlock
    {
        private EditableTextBlockAdorner _adorner;

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(
            "MaxLength", typeof(int), typeof(EditableTextBlock), new PropertyMetadata(0));

        /// <summary>
        /// Longest text the box accepts; 0 for no limit.
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            "IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _is_in_edit_mode_changed));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                IsInEditMode = true;
                e.Handled = true;
            }
        }

        private static void _is_in_edit_mode_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (EditableTextBlock)d;
            var layer = AdornerLayer.GetAdornerLayer(block);
            if (layer == null)
                return;

            if ((bool)e.NewValue)
            {
                if (block._adorner == null)
                {
                    block._adorner = new EditableTextBlockAdorner(block);
                    block._adorner.TextBoxLostFocus += block._text_box_lost_focus;
                    block._adorner.TextBoxPreviewKeyDown += block._text_box_preview_key_down;
                }
                layer.Add(block._adorner);
            }
            else if (block._adorner != null)
            {
                layer.Remove(block._adorner);
            }
        }

        private void _text_box_lost_focus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void _text_box_preview_key_down(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
        }
    }
}
