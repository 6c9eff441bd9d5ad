// Stand-in for the Extended WPF Toolkit, which the package registry doesn't serve: the item
// container of a CheckListBox, whose template checks a box while the item is selected.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class SelectorItem : ListBoxItem
    {
        static SelectorItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectorItem), new FrameworkPropertyMetadata(typeof(SelectorItem)));
        }
    }
}
