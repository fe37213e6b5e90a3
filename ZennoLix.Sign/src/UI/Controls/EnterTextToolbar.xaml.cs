/*
 * Keeps a one-line entry in step between its inner text box or password box and the bindable Text
 * and Password, and enables OK only while IsInputValid holds. Typing flows through the change
 * handlers into Text or Password with _syncing set, so the property callbacks only refresh the OK
 * button; values set from outside flow the other way into the inner control. TextType decides
 * which of the two controls is visible and which value is checked, and both the button and Enter
 * raise the same bubbling BtnOKClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// A one-line entry with an OK button. TextType says what is entered: a password goes into a
    /// password box and is read from Password; anything else is read from Text. OK (or Enter) is
    /// possible only for a valid entry (an IP address, a file name, anything non-empty, or also
    /// nothing for AcceptEmpty), and raises BtnOKClick. A toolbar whose Password is bound and whose
    /// TextType is left Normal takes a password.
    /// </summary>
    public partial class EnterTextToolbar : UserControl
    {
        /// <summary>
        /// True only while a typed value is being copied into Text or Password, so the change
        /// callback does not write that value back into the control that raised the change.
        /// </summary>
        private bool _syncing;

        /// <summary>
        /// Two-way by default, so a plain binding carries typed text back to its source; a null
        /// from outside shows as an empty box.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EnterTextToolbar),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _text_changed));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Kept apart from Text: a Password-type entry is checked and confirmed on this value only.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(EnterTextToolbar),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _password_changed));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// The callback swaps which inner control is visible; the Loaded check in the constructor
        /// may set Password here when Password is bound.
        /// </summary>
        public static readonly DependencyProperty TextTypeProperty = DependencyProperty.Register(
            "TextType", typeof(TextType), typeof(EnterTextToolbar),
            new PropertyMetadata(TextType.Normal, _text_type_changed));

        public TextType TextType
        {
            get { return (TextType)GetValue(TextTypeProperty); }
            set { SetValue(TextTypeProperty, value); }
        }

        public static readonly DependencyProperty OKTextProperty = DependencyProperty.Register(
            "OKText", typeof(string), typeof(EnterTextToolbar), new PropertyMetadata("OK"));

        public string OKText
        {
            get { return (string)GetValue(OKTextProperty); }
            set { SetValue(OKTextProperty, value); }
        }

        /// <summary>
        /// Bubbling, so a containing element can handle BtnOKClick; the source is always this
        /// toolbar, whether OK was clicked or Enter pressed.
        /// </summary>
        public static readonly RoutedEvent BtnOKClickEvent = EventManager.RegisterRoutedEvent(
            "BtnOKClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EnterTextToolbar));

        public event RoutedEventHandler BtnOKClick
        {
            add { AddHandler(BtnOKClickEvent, value); }
            remove { RemoveHandler(BtnOKClickEvent, value); }
        }

        public EnterTextToolbar()
        {
            InitializeComponent();
            // Checked on Loaded because bindings written on this toolbar in the markup that uses
            // it are not attached yet in the constructor; any TextType other than Normal is left
            // as set.
            Loaded += (sender, e) =>
            {
                if (TextType == TextType.Normal && BindingOperations.IsDataBound(this, PasswordProperty))
                    TextType = TextType.Password;
            };
        }

        /// <summary>
        /// Whether the current entry may be confirmed.
        /// </summary>
        public bool IsInputValid
        {
            get
            {
                // Only the Password type reads Password; a hidden control's leftover value is
                // never checked.
                string value = (TextType == TextType.Password) ? Password : Text;
                switch (TextType)
                {
                    case TextType.AcceptEmpty:
                        // AcceptEmpty passes even for an empty entry, so OK is always enabled.
                        return true;
                    case TextType.IP:
                        return !string.IsNullOrEmpty(value) && CommonAPIs.isIPAddressValid(value);
                    case TextType.Filename:
                        // An empty value fails before either CommonAPIs check is called.
                        return !string.IsNullOrEmpty(value) && CommonAPIs.isNameValidToPath(value) && CommonAPIs.isFilenameValid(value);
                    default:
                        // Normal and Password only need a non-empty value: " " passes, "" does
                        // not.
                        return !string.IsNullOrEmpty(value);
                }
            }
        }

        private static void _text_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (EnterTextToolbar)d;
            if (!bar._syncing)
                bar.tbText.Text = (string)e.NewValue ?? string.Empty;
            // Runs on every change, typed or set in code, so the button always follows the current
            // value.
            bar.btnOK.IsEnabled = bar.IsInputValid;
        }

        private static void _password_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (EnterTextToolbar)d;
            if (!bar._syncing)
                bar.pbPassword.Password = (string)e.NewValue ?? string.Empty;
            bar.btnOK.IsEnabled = bar.IsInputValid;
        }

        private static void _text_type_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (EnterTextToolbar)d;
            bool isPassword = (TextType)e.NewValue == TextType.Password;
            // Exactly one of the two controls is visible at a time; the hidden one keeps whatever
            // it held.
            bar.tbText.Visibility = isPassword ? Visibility.Collapsed : Visibility.Visible;
            bar.pbPassword.Visibility = isPassword ? Visibility.Visible : Visibility.Collapsed;
            bar.btnOK.IsEnabled = bar.IsInputValid;
        }

        /// <summary>
        /// With _syncing set, _text_changed skips rewriting tbText but still refreshes the OK
        /// button.
        /// </summary>
        private void tbText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _syncing = true;
            Text = tbText.Text;
            _syncing = false;
        }

        private void pbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _syncing = true;
            Password = pbPassword.Password;
            _syncing = false;
        }

        private void _input_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on an invalid entry stays unhandled and raises nothing, matching the disabled
            // button.
            if (e.Key == Key.Enter && IsInputValid)
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(BtnOKClickEvent, this));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Stops the button's own Click here, so parents hear only BtnOKClick.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(BtnOKClickEvent, this));
        }
    }
}
