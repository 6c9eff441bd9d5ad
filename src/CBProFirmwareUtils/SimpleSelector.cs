/*
 * Makes WPF find SimpleSelector's default style by its own type rather than Selector's.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
namespace CBProFirmwareUtils {
    public class SimpleSelector : Selector {
        static SimpleSelector() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleSelector), new FrameworkPropertyMetadata(typeof(SimpleSelector)));
        }
        public SimpleSelector() {
        }
    }
}
