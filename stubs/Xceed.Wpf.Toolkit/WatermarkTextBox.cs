// Stand-in for the Xceed WPF toolkit's WatermarkTextBox, written from this program's callers:
// a TextBox that shows its Watermark in grey while it is visible, empty and without keyboard focus.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnWatermarkChanged));

        private WatermarkAdorner _adorner;

        public WatermarkTextBox()
        {
            Loaded += (s, e) => UpdateWatermark();
            IsVisibleChanged += (s, e) => UpdateWatermark();
            Unloaded += (s, e) => RemoveAdorner();
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WatermarkTextBox)d).UpdateWatermark();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateWatermark();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            // The watermark is always hidden while focus is inside the box, unlike the toolkit's
            // WatermarkTextBox, whose KeepWatermarkOnGotFocus property can keep it shown.
            bool show = Watermark != null && IsVisible && string.IsNullOrEmpty(Text) && !IsKeyboardFocusWithin;
            if (show && _adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer == null)
                    return;
                _adorner = new WatermarkAdorner(this);
                layer.Add(_adorner);
            }
            else if (!show)
            {
                RemoveAdorner();
            }
            _adorner?.InvalidateVisual();
        }

        private void RemoveAdorner()
        {
            if (_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(this)?.Remove(_adorner);
            _adorner = null;
        }

        private sealed class WatermarkAdorner : Adorner
        {
            public WatermarkAdorner(WatermarkTextBox box) : base(box)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                WatermarkTextBox box = (WatermarkTextBox)AdornedElement;
                // Draws Watermark's ToString text in grey over the box, unlike the toolkit, which
                // shows Watermark through its WatermarkTemplate, so content other than text
                // appears as content there.
                FormattedText text = new FormattedText(box.Watermark?.ToString() ?? string.Empty,
                    CultureInfo.CurrentUICulture, box.FlowDirection,
                    new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch),
                    box.FontSize, Brushes.Gray);
                double left = box.Padding.Left + box.BorderThickness.Left + 2;
                double top = (box.ActualHeight - text.Height) / 2;
                dc.PushClip(new RectangleGeometry(new Rect(box.RenderSize)));
                dc.DrawText(text, new Point(left, top < 0 ? 0 : top));
                dc.Pop();
            }
        }
    }
}
