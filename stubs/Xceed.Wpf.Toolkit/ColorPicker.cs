// Stand-in for the Xceed WPF toolkit's ColorPicker, written from this program's callers:
// a drop-down button showing SelectedColor; the drop-down offers a palette and a "#AARRGGBB" text box.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Fixed palette of 18 colours; the toolkit's ColorPicker has no such hard-coded list and takes
    /// its palette from its AvailableColors and StandardColors collections, and it also offers an
    /// advanced colour canvas that this stub lacks.
    /// </summary>
    public class ColorPicker : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private static readonly Color[] Palette =
        {
            Colors.White, Colors.Silver, Colors.Gray, Colors.Black, Colors.Red, Colors.Maroon, Colors.Orange,
            Colors.Yellow, Colors.Olive, Colors.Lime, Colors.Green, Colors.Aqua, Colors.Teal, Colors.Blue,
            Colors.Navy, Colors.Fuchsia, Colors.Purple, Colors.Transparent
        };

        private readonly Border _swatch = new Border { MinWidth = 24, MinHeight = 16, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        private readonly TextBox _text = new TextBox { Width = 90, Margin = new Thickness(0, 4, 0, 0) };

        public ColorPicker()
        {
            ToggleButton button = new ToggleButton { Content = _swatch, Padding = new Thickness(2) };
            Popup popup = new Popup { PlacementTarget = button, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new System.Windows.Data.Binding("IsChecked") { Source = button, Mode = System.Windows.Data.BindingMode.TwoWay });

            UniformGrid grid = new UniformGrid { Columns = 6 };
            foreach (Color c in Palette)
            {
                Button b = new Button { Width = 18, Height = 18, Margin = new Thickness(1), Background = new SolidColorBrush(c), ToolTip = c.ToString() };
                Color picked = c;
                b.Click += (s, e) => { SelectedColor = picked; popup.IsOpen = false; };
                grid.Children.Add(b);
            }
            _text.LostFocus += (s, e) => ApplyText();
            _text.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) { ApplyText(); popup.IsOpen = false; } };

            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(grid);
            panel.Children.Add(_text);
            popup.Child = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };

            Grid root = new Grid();
            root.Children.Add(button);
            root.Children.Add(popup);
            Content = root;
            UpdateView();
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.UpdateView();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        private void ApplyText()
        {
            try
            {
                // Only ColorConverter's FormatException is handled: an unparsable entry leaves
                // SelectedColor as it was, and UpdateView writes the current colour back into the
                // box.
                SelectedColor = (Color)ColorConverter.ConvertFromString(_text.Text);
            }
            catch (FormatException)
            {
                UpdateView();
            }
        }

        private void UpdateView()
        {
            Color? c = SelectedColor;
            _swatch.Background = c.HasValue ? new SolidColorBrush(c.Value) : null;
            _text.Text = c.HasValue ? c.Value.ToString() : string.Empty;
        }
    }
}
