/*
 * A small self-bound editing window whose TextContent dependency property raises a plain
 * TextChanged event on every change, letting callers follow edits live. Pressing Enter closes the
 * window, while Shift+Enter inserts a line break at the caret only when AcceptNewLine is true. On
 * load, all of the text is selected and focused so it can be replaced straight away.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SignExpress.UI.Utility
{
    public partial class TextEditDialog : Window
    {
        public TextEditDialog()
        {
            InitializeComponent();

            // Setting itself as the DataContext makes bindings in the window resolve against its
            // own properties.
            this.DataContext = this;
        }

        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register(
                "TextContent",
                typeof(string),
                typeof(TextEditDialog),
                new UIPropertyMetadata(string.Empty, IsTextChanged));
        
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value);}
        }

        public event EventHandler TextChanged;

        /// <summary>
        /// This is the property-changed callback. It fires TextChanged with the dialog as sender
        /// and does nothing when no handler is attached.
        /// </summary>
        static void IsTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextEditDialog ted = obj as TextEditDialog;
            if (null != ted && null != ted.TextChanged) 
            {
                ted.TextChanged(ted, new EventArgs());
            }
        }

        public static readonly DependencyProperty AcceptNewLineProperty =
            DependencyProperty.Register(
                "AcceptNewLine",
                typeof(bool),
                typeof(TextEditDialog),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Enables the user to press shift-enter to enter a new line.
        /// </summary>
        public bool AcceptNewLine
        {
            get { return (bool)GetValue(AcceptNewLineProperty); }
            set { SetValue(AcceptNewLineProperty, value); }
        }

        void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // When AcceptNewLine is false, Shift+Enter closes the window just like Enter does.
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && this.AcceptNewLine)
                {
                    // The caret is set explicitly after replacing Text. For example, with a
                    // two-character line break, a caret at 5 ends up at 7, just past the break.
                    int idx = _textBox.CaretIndex;
                    string content = _textBox.Text.Insert(idx, Environment.NewLine);
                    _textBox.Text = content;
                    _textBox.CaretIndex = idx + Environment.NewLine.Length;
                }
                else
                {
                    Close();
                }
            }
        }

        void _Loaded(object sender, RoutedEventArgs e)
        {
            _textBox.SelectAll();
            _textBox.Focus();
        }
    }
}
