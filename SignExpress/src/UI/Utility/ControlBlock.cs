using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SignExpress.UI.Utility
{
    public delegate void ControlBlockSelectedEventHandler(object sender, string selectedID);

    /// <summary>
    /// A small picture of the presentation layout used to pick the zone that drives the lightbar:
    /// every zone is drawn as an outline and this block's zone is filled. Clicking the block
    /// selects it and raises ControlBlockSelected with its zone id.
    /// </summary>
    public class ControlBlock : UserControl
    {
        /// <summary>
        /// Width of the drawn layout; the height follows the presentation's aspect ratio.
        /// </summary>
        private const double BlockWidth = 64;

        private static readonly Brush ZoneOutline = Brushes.DimGray;
        private static readonly Brush OwnZoneFill = Brushes.SteelBlue;
        private static readonly Brush SelectedBorder = Brushes.Orange;

        private readonly string _blockID;
        private readonly Border _border;
        private bool _isSelected = false;

        public event ControlBlockSelectedEventHandler ControlBlockSelected;

        public ControlBlock(string blockID, Dictionary<string, System.Drawing.Rectangle> zoneRects, System.Drawing.Size resolution)
        {
            _blockID = blockID;

            double scale = resolution.Width > 0 ? BlockWidth / resolution.Width : 0;
            double height = resolution.Width > 0 ? resolution.Height * scale : BlockWidth;

            var canvas = new Canvas
            {
                Width = BlockWidth,
                Height = height,
                Background = Brushes.White,
                ClipToBounds = true
            };
            foreach (var zone in zoneRects)
            {
                var rect = new Rectangle
                {
                    Width = zone.Value.Width * scale,
                    Height = zone.Value.Height * scale,
                    Stroke = ZoneOutline,
                    StrokeThickness = 1,
                    Fill = zone.Key == blockID ? OwnZoneFill : Brushes.Transparent
                };
                Canvas.SetLeft(rect, zone.Value.X * scale);
                Canvas.SetTop(rect, zone.Value.Y * scale);
                canvas.Children.Add(rect);
            }

            _border = new Border
            {
                BorderThickness = new Thickness(2),
                BorderBrush = Brushes.Transparent,
                Margin = new Thickness(2),
                Child = canvas,
                Cursor = Cursors.Hand
            };
            this.Content = _border;
            this.ToolTip = blockID;
            this.MouseLeftButtonUp += ControlBlock_MouseLeftButtonUp;
        }

        /// <summary>
        /// The zone id of this block.
        /// </summary>
        public string BlockID
        {
            get { return _blockID; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                _border.BorderBrush = value ? SelectedBorder : Brushes.Transparent;
            }
        }

        private void ControlBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsSelected = true;
            if (ControlBlockSelected != null)
            {
                ControlBlockSelected(this, _blockID);
            }
            e.Handled = true;
        }
    }
}
