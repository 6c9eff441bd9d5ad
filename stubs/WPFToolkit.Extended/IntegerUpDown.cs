// Stand-in for the Extended WPF Toolkit, which the package registry doesn't serve: a text box
// that edits an int? Value; text typed in becomes the value when the box loses focus.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown()
        {
            Increment = 1;
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// In this stub Minimum is a plain property and is never applied to Value. In the toolkit
        /// it is a dependency property.
        /// </summary>
        public int? Minimum { get; set; }

        /// <summary>
        /// In this stub Increment is only stored, because there are no spin buttons. The toolkit's
        /// control steps Value by it.
        /// </summary>
        public int? Increment { get; set; }

        protected TextBox TextBox { get; private set; }

        public override void OnApplyTemplate()
        {
            if (TextBox != null)
                TextBox.LostFocus -= textBox_LostFocus;

            base.OnApplyTemplate();

            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (TextBox != null)
            {
                TextBox.Text = ConvertValueToText();
                TextBox.LostFocus += textBox_LostFocus;
            }
        }

        protected virtual int? ConvertTextToValue(string text)
        {
            int value;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
                return value;
            return null;
        }

        protected virtual object OnCoerceValue(object newValue)
        {
            return newValue;
        }

        private string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Value = ConvertTextToValue(TextBox.Text);
            // The coerced value may differ from what was typed, so the text is always rewritten.
            TextBox.Text = ConvertValueToText();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            if (upDown.TextBox != null)
                upDown.TextBox.Text = upDown.ConvertValueToText();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            return ((IntegerUpDown)d).OnCoerceValue(value);
        }
    }
}
