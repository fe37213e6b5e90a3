/*
 * Overlays an editing control on an EditableTextBlock. The control is either a TextBox bound to
 * the block's Text or a caller-supplied ComboBox whose SelectedValue is bound to it. The adorner
 * hosts that single control in its own VisualCollection, sizes it from the adorned block, and
 * gives it keyboard focus whenever it is arranged. In TextBox mode, pressing Return or losing
 * keyboard focus pushes the edited text back into the block. The event properties forward
 * subscriptions to the inner control. The constructor used decides which control field is set, and
 * layout branches on whether _combobox is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZennoLix.Sign.UI.Controls
{
	public class EditableTextBlockAdorner : Adorner
	{
		/// <summary>
		/// Holds the one hosted control; GetVisualChild and VisualChildrenCount expose it so WPF
		/// lays it out and renders it as this adorner's child.
		/// </summary>
		private readonly VisualCollection _collection;
		private readonly TextBox _textBox;
		private readonly ComboBox _combobox;
		private readonly TextBlock _textBlock;

		/// <summary>
		/// Extra width so the TextBox is roomier than the text it covers, e.g. a block 80 wide
		/// gives a box 95 wide.
		/// </summary>
		private const double _extraWidth = 15;

		public EditableTextBlockAdorner(EditableTextBlock adornedElement)
			: base(adornedElement)
		{
			_collection = new VisualCollection(this);

			this._textBox = new TextBox();
			_textBlock = adornedElement;

			var binding = new Binding("Text")
			{
				Source = adornedElement
			};

			this._textBox.SetBinding(TextBox.TextProperty, binding);
			// With AcceptsReturn, Return inserts a line break into the text, which the KeyUp
			// handler then strips before committing.
			this._textBox.AcceptsReturn = true;
			// Copied once here, so later changes to the block's MaxLength do not reach the
			// TextBox.
			_textBox.MaxLength = adornedElement.MaxLength;
			this._textBox.KeyUp += new KeyEventHandler(_textBox_KeyUp);
			this._textBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(_textBox_LostKeyboardFocus);
			this._collection.Add(this._textBox);
		}

		~EditableTextBlockAdorner()
		{
			if (_textBox != null)
			{
				this._textBox.KeyUp -= new KeyEventHandler(_textBox_KeyUp);
				this._textBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(_textBox_LostKeyboardFocus);
			}
		}

		void _textBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this._textBox.Text = this._textBox.Text.Replace("\r\n", string.Empty);  //網頁點名稱會出現</br>,移除換行符號
				_process_adorned_element_binding();
			}

		}

		/// <summary>
		/// Clicking away commits the edit as well, not only Return.
		/// </summary>
		void _textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			_process_adorned_element_binding();
		}

		/// <summary>
		/// Explicitly writes the TextBox's current text into the block's Text; with no binding
		/// there is nothing to push, so the call is skipped.
		/// </summary>
		private void _process_adorned_element_binding()
		{
			var bindingExpression = this._textBox.GetBindingExpression(TextBox.TextProperty);
			if (bindingExpression != null)
				bindingExpression.UpdateSource();
		}

		protected override Visual GetVisualChild(int index)
		{
			return _collection[index];
		}

		protected override int VisualChildrenCount
		{
			get { return _collection.Count; }
		}

		/// <summary>
		/// The ComboBox keeps its own desired size; a TextBox gets the block's width plus 15 and
		/// the taller of the two heights, e.g. block 80x16 and box height 22 give 95x22.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			AdornedElement.Measure(constraint);
			double w, h;
			if (_combobox != null)
			{
				_combobox.Measure(constraint);
				w = _combobox.DesiredSize.Width;
				h = _combobox.DesiredSize.Height;
			}
			else
			{
				_textBox.Measure(constraint);
				w = Math.Max(AdornedElement.DesiredSize.Width + _extraWidth, _textBlock.DesiredSize.Width);
				h = Math.Max(AdornedElement.DesiredSize.Height, _textBox.DesiredSize.Height);
			}
			return new Size(w, h);
		}

		/// <summary>
		/// Fills the whole final size from the origin so the control covers the block, then focuses
		/// it so typing goes straight in.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (_combobox != null)
			{
				_combobox.Arrange(new Rect(0, 0,
						finalSize.Width, finalSize.Height));

				_combobox.Focus();
			}
			else
			{
				_textBox.Arrange(new Rect(0, 0,
						finalSize.Width, finalSize.Height));

				_textBox.Focus();
			}
			return finalSize;
		}

		public event RoutedEventHandler TextBoxLostFocus
		{
			add { _textBox.LostFocus += value; }
			remove { _textBox.LostFocus -= value; }
		}

		public event KeyEventHandler TextBoxPreviewKeyDown
		{
			add { _textBox.PreviewKeyDown += value; }
			remove { _textBox.PreviewKeyDown -= value; }
		}

		public event KeyboardFocusChangedEventHandler TextBoxLostKeyboardFocus
		{
			add { _textBox.LostKeyboardFocus += value; }
			remove { _textBox.LostKeyboardFocus -= value; }
		}

		#region ComboBox

		/// <summary>
		/// No TextBox is created here, so _textBox stays null and the TextBox event properties
		/// apply only to adorners built by the other constructor.
		/// </summary>
		public EditableTextBlockAdorner(EditableTextBlock adornedElement, ComboBox combobox)
			: base(adornedElement)
		{
			_collection = new VisualCollection(this);

			this._combobox = combobox;
			_textBlock = adornedElement;

			var binding = new Binding("Text")
			{
				Source = adornedElement
			};

			// The block's Text is bound to SelectedValue, so the combobox's selected value stands
			// for the block's text.
			this._combobox.SetBinding(Selector.SelectedValueProperty, binding);
			this._collection.Add(this._combobox);
		}

		public event SelectionChangedEventHandler ComboBoxSelectionChanged
		{
			add { _combobox.SelectionChanged += value; }
			remove { _combobox.SelectionChanged -= value; }
		}

		public event RoutedEventHandler ComboBoxLostFocus
		{
			// With the TextBox constructor there is no ComboBox, so adding or removing a handler
			// here does nothing.
			add { if (_combobox != null) _combobox.LostFocus += value; }
			remove { if (_combobox != null) _combobox.LostFocus -= value; }
		}

		#endregion
	}
}
