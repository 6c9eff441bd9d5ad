/*
 * Integer spin box that limits what can be typed and snaps values to the step size. A MaxLength
 * dependency property is passed to the template's TextBox both when it changes and when the
 * template is applied, because the TextBox exists only after that. Typed characters are filtered
 * before the base control sees them. Empty text reads as 0, and coerced values are rounded toward
 * zero to a multiple of Increment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace CBProFirmwareUtils
{
    public class MyIntegerUpDown : IntegerUpDown
    {
        #region MaxLength

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }
        /// <summary>
        /// Defaults to 0, which means no limit for a WPF TextBox, and negative values are coerced
        /// to 0.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(MyIntegerUpDown),
                new FrameworkPropertyMetadata(0, OnMaxLengthChanged, CoerceMaxLengthValue));
        private static void OnMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MyIntegerUpDown)d).OnMaxLengthChanged(e);
        }
        protected virtual void OnMaxLengthChanged(DependencyPropertyChangedEventArgs e)
        {
            // TextBox is null until the template is applied; OnApplyTemplate copies the value at
            // that point.
            if (TextBox != null)
            {
                TextBox.MaxLength = (int)e.NewValue;
            }
        }
        private static object CoerceMaxLengthValue(DependencyObject d, object value)
        {
            if ((int)value < 0)
                return 0;
            return value;
        }

        #endregion



        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (TextBox != null)
            {
                TextBox.MaxLength = MaxLength;
                TextBox.Margin = new Thickness(1, 2, 1, 2); // experimentally adjusted for text boxes in Expression Blend
            }
        }

        #endregion

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only single-character input is filtered; longer text passes straight to the base
            // control.
            if (TextBox != null && e.Text.Length == 1)
            {
                string newTxt = TextBox.Text;
                // When all the text is selected, the keystroke replaces it, so the sign check
                // treats the box as empty.
                if (TextBox.SelectedText == TextBox.Text || TextBox.Text == null)
                    newTxt = "";

                // A decimal separator is always refused. A negative sign is accepted only at the
                // start, with no sign already present, and unless Minimum is 0 or more: with
                // Minimum -10 and text "5", typing "-" at caret 0 is allowed, but with text "-5"
                // it is refused.
                if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                    e.Handled = true;
                else if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
                    e.Handled = !(TextBox.CaretIndex == 0 && !newTxt.Contains(System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)) || Minimum >= 0;
                else
                    // The text is parsed as an integer, which takes Latin digits whatever digits
                    // the culture has of its own.
                    e.Handled = !System.Globalization.NumberFormatInfo.InvariantInfo.NativeDigits.Contains(e.Text);
            }

            base.OnPreviewTextInput(e);
        }

        protected override int? ConvertTextToValue(string text)
        {
            // Empty or whitespace text becomes 0, so clearing the box sets the value to 0.
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            return base.ConvertTextToValue(text);
        }

        // snap to a multiple of the increment
        protected override object OnCoerceValue(object newValue)
        {
            // Integer division truncates toward zero: with Increment 5, 12 becomes 10 and -12
            // becomes -10. A null or non-positive Increment skips snapping.
            if (newValue != null && newValue is int)
            {
                if (Increment != null)
                {
                    if (Increment.Value > 0)
                        return ((int)newValue / Increment.Value) * Increment.Value;
                }
            }

            return base.OnCoerceValue(newValue);
        }
    }
}
