/*
 * Builds a watermark text box on a RichTextBox (formatTextbox) that can show text as words
 * separated by a split text, with separators in SplitTextColor and words in NormalTextColor. Typed
 * characters are intercepted in rtb_PreviewTextInput, inserted by hand as colored runs, and the
 * document's plain text is copied into the Text dependency property. Setting Text from outside
 * goes the other way: OnTextChanged empties the document and rebuilds it word by word. The static
 * _updateTextInside flag links the two paths, so a Text update made by typing does not rebuild the
 * document.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace ZennoLix.Sign.UI.Controls {
    /// <summary>
    /// Interaction logic for CustomWatermarkTextBox.xaml
    /// </summary>
    public partial class CustomWatermarkTextBox : UserControl {
        /// <summary>
        /// Set by rtb_PreviewTextInput just before it writes Text, and cleared by every
        /// OnTextChanged call; being static, it is shared by all instances.
        /// </summary>
        protected static bool _updateTextInside = false;

        /// <summary>
        /// Sets the split defaults used by both the typing path and the rebuild path; SplitText and
        /// the colors are plain properties, so bindings cannot change them.
        /// </summary>
        public CustomWatermarkTextBox() {
            InitializeComponent();
            SplitText = "-";
            SplitTextColor = Brushes.Gray;
            NormalTextColor = Brushes.Black;
        }


        #region IsInputValid
        public static readonly DependencyProperty ValidationRuleProperty =
            DependencyProperty.Register("ValidationRule"
                    , typeof(string), typeof(CustomWatermarkTextBox)
                    , new PropertyMetadata(""));
        [Bindable(true)]
        public string ValidationRule {
            get { return (string)this.GetValue(CustomWatermarkTextBox.ValidationRuleProperty); }
            set { this.SetValue(CustomWatermarkTextBox.ValidationRuleProperty, value); }
        }

        #endregion

        #region WatermarkText
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText"
                    , typeof(string), typeof(CustomWatermarkTextBox)
                    , new PropertyMetadata("This is a watermark textbox"));
        [Bindable(true)]
        public string WatermarkText {
            get { return (string)this.GetValue(CustomWatermarkTextBox.WatermarkTextProperty); }
            set { this.SetValue(CustomWatermarkTextBox.WatermarkTextProperty, value); }
        }
        #endregion

        #region Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text"
                    , typeof(string), typeof(CustomWatermarkTextBox)
                    , new PropertyMetadata("", OnTextChanged));

        [Bindable(true)]
        public string Text {
            get { return (string)this.GetValue(CustomWatermarkTextBox.TextProperty); }
            set { this.SetValue(CustomWatermarkTextBox.TextProperty, value); }
        }

        /// <summary>
        /// Rebuilds the document when Text changes from outside. The document is emptied first but
        /// refilled only when UseMultiFormatText is true. For example, Text "ab-cd" with SplitText
        /// "-" inserts "ab", "-", "cd", "-" and then deletes one character backward from the caret.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs arg) {
            CustomWatermarkTextBox s = (d as CustomWatermarkTextBox);
            if (s != null && !_updateTextInside) {
                string textValue = arg.NewValue as string;
                s.formatTextbox.CaretPosition = s.formatTextbox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);

                var textRange = new TextRange(s.formatTextbox.Document.ContentStart, s.formatTextbox.Document.ContentEnd);
                textRange.Text = "";
                if (s.UseMultiFormatText) {

                    if (!String.IsNullOrEmpty(textValue)) {
                        // Split treats each character of SplitText as a separator, so a
                        // multi-character SplitText splits on any one of its characters.
                        foreach (string word in textValue.Split(s.SplitText.ToCharArray())) {
                            s._apply_normal_text(ref s.formatTextbox, word);
                            s._apply_split_text(ref s.formatTextbox);
                        }
                        s.formatTextbox.CaretPosition.DeleteTextInRun(-1);
                    }
                }
            }
            // Reset even when the rebuild was skipped, so only the single Text change that follows
            // typed input is ignored.
            _updateTextInside = false;
        }
        #endregion

        #region IsInputValue
        public static readonly DependencyProperty IsInputValidProperty =
            DependencyProperty.Register("IsInputValid"
                    , typeof(bool), typeof(CustomWatermarkTextBox)
                    , new PropertyMetadata(false));
        [Bindable(true)]
        public bool IsInputValid {
            get { return (bool)this.GetValue(CustomWatermarkTextBox.IsInputValidProperty); }
            set { this.SetValue(CustomWatermarkTextBox.IsInputValidProperty, value); }
        }

        #endregion

        #region UseMultiFormatText
        public static readonly DependencyProperty UseMultiFormatTextProperty =
            DependencyProperty.Register("UseMultiFormatText"
                    , typeof(bool), typeof(CustomWatermarkTextBox)
                    , new PropertyMetadata(false, OnUseMultiFormatTextChanged));

        [Bindable(true)]
        public bool UseMultiFormatText {
            get { return (bool)this.GetValue(CustomWatermarkTextBox.UseMultiFormatTextProperty); }
            set { this.SetValue(CustomWatermarkTextBox.UseMultiFormatTextProperty, value); }
        }

        private static void OnUseMultiFormatTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs arg) {
            if (arg.NewValue != arg.OldValue) {
                bool multiFormatText = (bool)arg.NewValue;
            }
        }

        #endregion

        #region SplitText
        public String SplitText { get; set; }
        #endregion

        #region SplitTextColor
        public SolidColorBrush SplitTextColor { get; set; }
        #endregion

        #region NormalTextColor
        public SolidColorBrush NormalTextColor { get; set; }
        #endregion

        /// <summary>
        /// Inserts the typed text itself and decides whether to add a split text from the lengths
        /// of the text runs on either side of the caret.
        /// </summary>
        private void rtb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            _updateTextInside = true;
            var rtb = sender as RichTextBox;
            if (rtb == null)
                return;
            int backHitRunLen = 0;
            int forwardHitRunLen = 0;
            string backHitText = String.Empty;
            string forwardHitText = String.Empty;
            bool combineSplitText = false;
            TextPointer ip = rtb.CaretPosition.GetInsertionPosition(LogicalDirection.Backward);
            backHitRunLen = ip.GetTextRunLength(LogicalDirection.Backward);
            backHitText = ip.GetTextInRun(LogicalDirection.Backward);
            forwardHitRunLen = ip.GetTextRunLength(LogicalDirection.Forward);
            forwardHitText = ip.GetTextInRun(LogicalDirection.Forward);

            // A run of one or two characters after the caret makes a split text follow the
            // inserted text, but only when the run before the caret holds no split text and is not
            // two characters long.
            if ((forwardHitRunLen == 1) || (forwardHitRunLen == 2)) {
                combineSplitText = true;
            }

            rtb.CaretPosition = rtb.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            var range = new TextRange(rtb.CaretPosition, rtb.CaretPosition);

            // When the text before the caret holds no split text and is two characters long, for
            // example "ab" with SplitText "-", a split text is inserted before the typed
            // character. If that text already holds a split text, only the typed text is inserted.
            if (backHitText.IndexOf(SplitText) < 0) {
                if (backHitRunLen == 2) {
                    _apply_split_text(ref rtb);
                    _apply_normal_text(ref rtb, e.Text);
                } else {
                    _apply_normal_text(ref rtb, e.Text);
                    if (combineSplitText) {
                        _apply_split_text(ref rtb);
                    }
                }
            } else {
                _apply_normal_text(ref rtb, e.Text);
            }

            // Marks the input as handled so the RichTextBox does not insert e.Text a second time.
            e.Handled = true;
            range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            // Removes the line breaks TextRange places between paragraphs; this assignment reaches
            // OnTextChanged while _updateTextInside is still true, so the document stays as typed.
            this.Text = range.Text.Replace("\r\n", "");
        }

        /// <summary>
        /// Both helpers insert at the current caret position through an empty TextRange and color
        /// only the inserted characters, with NormalTextColor here and SplitTextColor in
        /// _apply_split_text.
        /// </summary>
        private void _apply_normal_text(ref RichTextBox rtb, string s) {
            var range = new TextRange(rtb.CaretPosition, rtb.CaretPosition) { Text = s };
            range.ApplyPropertyValue(TextElement.ForegroundProperty, NormalTextColor);
        }

        private void _apply_split_text(ref RichTextBox rtb) {
            var range = new TextRange(rtb.CaretPosition, rtb.CaretPosition) { Text = SplitText };
            range.ApplyPropertyValue(TextElement.ForegroundProperty, SplitTextColor);
        }
    }
}
