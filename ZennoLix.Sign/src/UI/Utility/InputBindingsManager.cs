/*
 * Provides an attached property whose value is another DependencyProperty. Setting it on a
 * UIElement hooks PreviewKeyDown. When Enter is pressed, the handler pushes that property's
 * binding to its source, moves focus to the next element and marks the key handled.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

namespace ZennoLix.Sign.UI.Utility {
    public static class InputBindingsManager {
        public static readonly DependencyProperty UpdatePropertySourceWhenEnterPressedProperty =
            DependencyProperty.RegisterAttached("UpdatePropertySourceWhenEnterPressed",
                                                typeof(DependencyProperty),
                                                typeof(InputBindingsManager),
                                                new PropertyMetadata(null, OnUpdatePropertySourceWhenEnterPressedPropertyChanged));

        public static void SetUpdatePropertySourceWhenEnterPressed(DependencyObject dp, DependencyProperty value) {
            dp.SetValue(UpdatePropertySourceWhenEnterPressedProperty, value);
        }

        public static DependencyProperty GetUpdatePropertySourceWhenEnterPressed(DependencyObject dp) {
            return (DependencyProperty)dp.GetValue(UpdatePropertySourceWhenEnterPressedProperty);
        }

        /// <summary>
        /// A non-null old value unhooks the handler and a non-null new value hooks it. Switching
        /// from one property to another therefore leaves exactly one subscription. Clearing the
        /// value removes it. Elements that are not UIElements are ignored.
        /// </summary>
        static void OnUpdatePropertySourceWhenEnterPressedPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e) {
            UIElement element = dp as UIElement;

            if (element == null)
                return;

            if (e.OldValue != null) {
                element.PreviewKeyDown -= HandlePreviewKeyDown;
            }

            if (e.NewValue != null) {
                element.PreviewKeyDown += HandlePreviewKeyDown;
            }
        }

        static void HandlePreviewKeyDown(object sender, KeyEventArgs e) {
            // Keys other than Enter pass through unhandled.
            if (e.Key == Key.Enter) {
                // The source is updated before focus moves, so the typed value is committed while
                // the element still has focus.
                DoUpdateSource(e.Source);

                MoveFocusToNext(e);

                e.Handled = true;
            }
        }

        static void MoveFocusToNext(KeyEventArgs e) {
            UIElement uiElement = e.Source as UIElement;
            if (uiElement == null)
                return;

            uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// The property is read from the event's original source. If that element lacks the
        /// attached value, for example a child inside the element that holds it, nothing is
        /// updated.
        /// </summary>
        static void DoUpdateSource(object source) {
            DependencyProperty property =
                GetUpdatePropertySourceWhenEnterPressed(source as DependencyObject);

            if (property == null)
                return;

            UIElement elt = source as UIElement;

            if (elt == null)
                return;

            // A null expression means the property is not data-bound on this element, so no update
            // happens.
            BindingExpression binding = BindingOperations.GetBindingExpression(elt, property);

            if (binding != null)
                binding.UpdateSource();
        }
    }
}
