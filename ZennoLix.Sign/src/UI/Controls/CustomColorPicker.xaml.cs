/*
 * A WPF user control that owns a CustomColorPickerViewModel and keeps two dependency properties in
 * step with it: CustomColorCategory (a string) and SelectedCustomColor (a brush). Color flows both
 * ways. A non-null brush set through the SelectedCustomColor setter is pushed into the view model.
 * The view model's ColorChanged event turns its new color text into a SolidColorBrush and sets it
 * back on the property. The radio buttons' Checked handler feeds their text content into the view
 * model too, so it ends up on the property through the same event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// Interaction logic for CustomColorPicker.xaml
    /// </summary>
    public partial class CustomColorPicker: UserControl
    {
        public CustomColorPicker()
        {
            InitializeComponent();
            // The field initializer has already created _viewModel, so the view model's color
            // events reach the control from construction on.
            _viewModel.ColorChanged += new CustomColorPickerViewModel.CustomColorChangeHandler(_viewModel_ColorChanged);
        }

        private void _viewModel_ColorChanged(object sender, CustomColorChangeEventArgs args)
        {
            // The `as` cast yields null if the converted brush is not a SolidColorBrush. The null
            // is then stored, but the setter does not push it back into the view model.
            SelectedCustomColor = new BrushConverter().ConvertFromString(args.NewColorText) as SolidColorBrush;
        }

        CustomColorPickerViewModel _viewModel = new CustomColorPickerViewModel();
        public CustomColorPickerViewModel CustomColorViewModel
        {
            get { return _viewModel; }
        }

        private static void OnColorCategoryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomColorPicker customColor = d as CustomColorPicker;
            if (customColor != null)
            {
                // Bindings and styles call SetValue directly and skip the CLR setter, so this
                // callback goes back through the setter to update the view model's category.
                customColor.CustomColorCategory = (string)e.NewValue;
            }
        }

        public string CustomColorCategory
        {
            get { return (string)GetValue(CustomColorCategoryProperty); }
            set 
            { 
                SetValue(CustomColorCategoryProperty, value);
                _viewModel.ColorCategory = value;
            }
        }

        /// <summary>
        /// Registered with no default value, so the category is null until set.
        /// </summary>
        public static readonly DependencyProperty CustomColorCategoryProperty =
            DependencyProperty.Register("CustomColorCategory", typeof(string), typeof(CustomColorPicker)
            , new PropertyMetadata(OnColorCategoryPropertyChanged));

        #region Selected Color

        public static readonly DependencyProperty SelectedCustomColorProperty =
        DependencyProperty.Register("SelectedCustomColor", typeof(Brush)
        , typeof(CustomColorPicker), new PropertyMetadata(OnSelectedColorPropertyChanged));

        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomColorPicker customColor = d as CustomColorPicker;
            if (customColor != null)
            {
                try
                {
                    Brush newColor = e.NewValue as Brush;
                    Brush oldColor = e.OldValue as Brush;
                    // Exactly one side is null, so the value really changed; reassigning it
                    // through the CLR setter forwards it to the view model.
                    if ((oldColor == null || newColor == null) && oldColor != newColor)
                    {
                        customColor.SelectedCustomColor = (Brush)e.NewValue;
                    }
                    else
                    {
                        // Brushes are compared by their string form. Two distinct SolidColorBrush
                        // instances that both convert to the same color text count as unchanged
                        // and are not forwarded.
                        string oldClr = new BrushConverter().ConvertToString(oldColor);
                        string newClr = new BrushConverter().ConvertToString(newColor);
                        if (oldClr != newClr)
                        {
                            customColor.SelectedCustomColor = (Brush)e.NewValue;
                        }
                    }
                }
                catch { }
            }
        }

        public Brush SelectedCustomColor
        {
            get { return (Brush)GetValue(SelectedCustomColorProperty); }
            set { 
                SetValue(SelectedCustomColorProperty, value);
                // Setting null leaves the view model's previous color untouched.
                if (value != null)
                {
                    _viewModel.Color = value;
                }
            }
        }

        #endregion

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
             RadioButton rdb = sender as RadioButton;
            
            if (rdb != null)
            {
                // The radio button's Content must be color text the BrushConverter can parse, such
                // as "Red" or "#FF0000".
                SolidColorBrush b = new BrushConverter().ConvertFromString(rdb.Content as string) as SolidColorBrush;
                _viewModel.Color = b; 
            }
        }
    }

    public class CustomColorChangeEventArgs : System.EventArgs
    {
        public string OldColorText { get; set; }
        public string NewColorText { get; set; }
    }
}
