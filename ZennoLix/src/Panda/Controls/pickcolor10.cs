/*
 * A color picker combo box whose items are color swatches, text-only entries, a custom-color item
 * and a "more" item that opens the Windows Forms color dialog. The current color is held as four
 * ARGB bytes and exposed as a System.Drawing color, a WPF color and an HTML string. Setting any of
 * these runs _show, which selects the first swatch of that color or paints and selects the custom
 * item. A dictionary maps each item to a name so callers can select by name, and
 * CreateDynamicItems rebuilds the named items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for PickColor10.xaml
    /// </summary>
    public partial class PickColor10 : UserControl
    {
        #region 

        /// <summary>
        /// To see whether custom color has been changed.
        /// If some custom colors had been changed by colordialog, the ColorDialogCustomsChangedEvent fired,
        /// user can then save this ColorDialogCustoms.
        /// </summary>
        public int[] ColorDialogCustoms = new int[] { };

        public static readonly DependencyProperty CustomColorEnabledProperty = DependencyProperty.Register(
            "CustomColorEnabled", typeof(bool), typeof(PickColor10),
            new PropertyMetadata(true, new PropertyChangedCallback(CustomColorEnabledChanged)));

        public bool CustomColorEnabled
        {
            get { return (bool)GetValue(CustomColorEnabledProperty); }
            set { SetValue(CustomColorEnabledProperty, value); }
        }

        private static void CustomColorEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PickColor10)d).CustomCbxItem.IsEnabled = (bool)e.NewValue;
            ((PickColor10)d).MoreButton.IsEnabled = (bool)e.NewValue;
            // A disabled More item is Hidden rather than Collapsed, so the drop-down list keeps
            // its slot.
            if (((PickColor10)d).MoreButton.IsEnabled)
                ((PickColor10)d).MoreButton.Visibility = System.Windows.Visibility.Visible;
            else
                ((PickColor10)d).MoreButton.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Raised after the dialog closes with OK and its custom colors differ from
        /// ColorDialogCustoms; that field already holds the new array when handlers run, so they
        /// can store it.
        /// </summary>
        public static readonly RoutedEvent ColorDialogCustomsChangedEvent = EventManager.RegisterRoutedEvent("ColorDialogCustomsChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PickColor10));
        public event RoutedEventHandler ColorDialogCustomsChanged { add { AddHandler(ColorDialogCustomsChangedEvent, value); } remove { RemoveHandler(ColorDialogCustomsChangedEvent, value); } }


        public static readonly RoutedEvent ColorDialogOpeningEvent = EventManager.RegisterRoutedEvent("ColorDialogOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PickColor10));
        public event RoutedEventHandler ColorDialogOpening { add { AddHandler(ColorDialogOpeningEvent, value); } remove { RemoveHandler(ColorDialogOpeningEvent, value); } }


        public static readonly RoutedEvent ColorSelectionChangedEvent = EventManager.RegisterRoutedEvent("ColorSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PickColor10));
        public event RoutedEventHandler ColorSelectionChanged { add { AddHandler(ColorSelectionChangedEvent, value); } remove { RemoveHandler(ColorSelectionChangedEvent, value); } }


        /// <summary>
        /// The current color. Both color properties read and write these bytes, so the three views
        /// of the color always agree.
        /// </summary>
        private byte m_A;
        private byte m_R;
        private byte m_G;
        private byte m_B;

        /// <summary>
        /// Maps each combo item to its name: the XAML name for declared items, and the dictionary
        /// key for items built by CreateDynamicItems.
        /// </summary>
        private Dictionary<ComboBoxItem, string> _itemMetaData = new Dictionary<ComboBoxItem, string>();

        public PickColor10()
        {
            InitializeComponent();
            foreach (ComboBoxItem item in ComboBox.Items)
                _itemMetaData[item] = item.Name;
        }

        public System.Drawing.Color WindowFormColor // return System.Drawing.Color;
        {
            set
            {
                m_A = value.A;
                m_R = value.R;
                m_G = value.G;
                m_B = value.B;
                _show();
            }
            get
            {
                return System.Drawing.Color.FromArgb(m_A, m_R, m_G, m_B);
            }
        }

        public System.Windows.Media.Color WpfColor // return System.Windows.Media.Color;
        {
            set
            {
                m_A = value.A;
                m_R = value.R;
                m_G = value.G;
                m_B = value.B;
                _show();
            }
            get
            {
                return System.Windows.Media.Color.FromArgb(m_A, m_R, m_G, m_B);
            }
        }

        public string HtmlColor
        {
            get
            {
                // A color built from these bytes is not a named color, so this gives "#RRGGBB" and
                // drops alpha; for example, 255,255,0,0 gives "#FF0000".
                return System.Drawing.ColorTranslator.ToHtml(WindowFormColor);
            }
            set
            {
                // The parse result is discarded; text that fails to parse leaves the color
                // unchanged.
                TryParseHtmlColor(value);
            }
        }

        public string SelectedItemName
        {
            get
            {
                string name = string.Empty;

                ComboBoxItem item = ComboBox.SelectedItem as ComboBoxItem;
                if (item != null && _itemMetaData.ContainsKey(item))
                    name = _itemMetaData[item];

                return name;
            }
            set
            {
                if (_itemMetaData.ContainsValue(value))
                {
                    // With duplicate names, the first pair in dictionary enumeration order wins;
                    // an unknown name leaves the selection unchanged.
                    ComboBoxItem item = _itemMetaData.FirstOrDefault(x => x.Value == value).Key;
                    if (item != null)
                        ComboBox.SelectedItem = item;
                }
            }
        }

        public bool TryParseHtmlColor(string color)
        {
            try
            {
                // A null string throws here and is caught, so null also returns false.
                if (color.Length <= 0)
                    return false;

                // FromHtml throws on text it cannot read, and the catch turns that into false;
                // "#FF0000" gives opaque red.
                WindowFormColor = System.Drawing.ColorTranslator.FromHtml(color);
                _show();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CreateDynamicItems(Dictionary<string, System.Drawing.Color> dirNameToColor)
        {
            #region remove old

            List<ComboBoxItem> oldItems = new List<ComboBoxItem>();

            // Every item except MoreButton and CustomCbxItem is removed, including items declared
            // in XAML, and their names leave the map too.
            foreach (ComboBoxItem item in ComboBox.Items)
                if (MoreButton != item && CustomCbxItem != item)
                    oldItems.Add(item);

            foreach (ComboBoxItem item in oldItems)
            {
                ComboBox.Items.Remove(item);
                _itemMetaData.Remove(item);
            }

            #endregion

            #region add new

            int i = 0;
            foreach (KeyValuePair<string, System.Drawing.Color> pair in dirNameToColor)
            {
                string name = pair.Key;
                System.Drawing.Color color = pair.Value;

                ComboBoxItem item = new ComboBoxItem();
                // Only Color.Empty itself gives a text entry showing the name; a transparent
                // FromArgb(0, 0, 0, 0) is not equal to it and still gets a swatch.
                if (color != System.Drawing.Color.Empty)
                {
                    System.Windows.Media.Color wpfColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                    ColorBox colorBox = new ColorBox();
                    colorBox.SolidColorBrush = new SolidColorBrush(wpfColor);

                    item.Content = colorBox;
                }
                else
                {
                    System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock();
                    text.Text = name;
                    text.Margin = new Thickness(2);

                    item.Content = text;
                }

                // Inserting at the running index keeps the new items in dictionary order ahead of
                // the kept More and custom items; for example, three entries land at positions 0,
                // 1 and 2.
                ComboBox.Items.Insert(i, item);
                _itemMetaData[item] = name;

                ++i;
            }

            #endregion
        }

        private void _show()
        {
            foreach (ComboBoxItem item in ComboBox.Items)
            {
                ColorBox colorBoxContent = item.Content as ColorBox;
                if (colorBoxContent != null && colorBoxContent.SolidColorBrush != null)
                {
                    if (WpfColor.Equals(colorBoxContent.SolidColorBrush.Color))
                    {
                        ComboBox.SelectedItem = item;
                        return;
                    }
                }
            }

            // No swatch matched, so the custom item shows the color and becomes the selection.
            CustomColorBox.SolidColorBrush = new System.Windows.Media.SolidColorBrush(WpfColor);
            ComboBox.SelectedItem = CustomCbxItem;
        }

        private void _selection_changed(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = ComboBox.SelectedItem as ComboBoxItem;
            if (item == null)
                return;
            ColorBox selectedColorBox = item.Content as ColorBox;
            if (selectedColorBox != null)
            {
                // Setting WpfColor runs _show, which selects the first swatch of this color,
                // normally the item already selected.
                WpfColor = selectedColorBox.SolidColorBrush.Color;

                RaiseEvent(new RoutedEventArgs(ColorSelectionChangedEvent));
            }
            else if (item == MoreButton)
            {
                using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
                {
                    dialog.SolidColorOnly = true;
                    dialog.Color = WindowFormColor;
                    // Seeds the dialog's custom slots with the stored array, so custom colors
                    // picked in an earlier dialog reappear.
                    dialog.CustomColors = ColorDialogCustoms;

                    // On Cancel, the else branch runs _show, which moves the selection from the
                    // More item back to the current color's item.
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Runs _show, moving the selection off the More item to a matching swatch
                        // or to the custom item.
                        WindowFormColor = dialog.Color;

                        // An entry beyond the stored array's length counts as a change, so with
                        // the initial empty array, the first OK with any custom slots raises the
                        // event.
                        for(int i = 0; i < dialog.CustomColors.Length; ++i)
                            if (i >= ColorDialogCustoms.Length || dialog.CustomColors[i] != ColorDialogCustoms[i])
                            {
                                ColorDialogCustoms = dialog.CustomColors;
                                RaiseEvent(new RoutedEventArgs(ColorDialogCustomsChangedEvent));
                                break;
                            }
                    }
                    else
                        _show();
                }
            }
            else
            {
                // Text entries carry no color, so the current color stays as it was and only the
                // selection event is raised.
                if (item.Content is System.Windows.Controls.TextBlock)
                    RaiseEvent(new RoutedEventArgs(ColorSelectionChangedEvent));
            }
        }
    }
}
