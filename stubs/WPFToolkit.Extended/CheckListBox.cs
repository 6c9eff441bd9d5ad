// Stand-in for the Extended WPF Toolkit, which the package registry doesn't serve: a list box
// whose items each carry a check box; the checked items are the selected ones.
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);

    public class ItemSelectionChangedEventArgs : RoutedEventArgs
    {
        public ItemSelectionChangedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    public class CheckListBox : ListBox
    {
        public static readonly RoutedEvent ItemSelectionChangedEvent = EventManager.RegisterRoutedEvent("ItemSelectionChanged",
                RoutingStrategy.Bubble, typeof(ItemSelectionChangedEventHandler), typeof(CheckListBox));

        public CheckListBox()
        {
            SelectionMode = SelectionMode.Multiple;
            // Every item gets its container, so that all of them can be found and checked.
            VirtualizingPanel.SetIsVirtualizing(this, false);
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged
        {
            add { AddHandler(ItemSelectionChangedEvent, value); }
            remove { RemoveHandler(ItemSelectionChangedEvent, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectorItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SelectorItem;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // One event for each item checked or unchecked.
            for (int i = 0; i < e.AddedItems.Count + e.RemovedItems.Count; i++)
                RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this));
        }
    }
}
