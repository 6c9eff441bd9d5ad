/*
 * Lets the user pick profiles from a list box, with a select-all check box kept in step with the
 * selection. Setting Profiles binds the list, SelectedItems reads the chosen profiles back, and
 * the two buttons close the window. Two flags stop the check box and the list from re-triggering
 * each other, and a third merges bursts of selection changes into one deferred recount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// Interaction logic for SelectProfilesDialog.xaml
    /// </summary>
    public partial class SelectProfilesDialog : Window
    {
        private bool _ignoreSelectionChangedEvent = false;
        private bool _ignoreChkBoxCheckedEvent = false;
        /// <summary>
        /// True while a recount is queued on the dispatcher, so later selection changes do not
        /// queue a second one.
        /// </summary>
        private bool _queuedUpdateChkBxState;

        private IList<Profile> _profiles;

        public SelectProfilesDialog()
        {
            InitializeComponent();
        }

        public IList<Profile> Profiles
        {
            get { return _profiles; }
            set
            {
                _profiles = value;
                _listBox.ItemsSource = value;
            }
        }

        public IEnumerable<Profile> SelectedItems
        {
            get { return _listBox.SelectedItems.OfType<Profile>(); }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws when DialogResult is set on a window not shown with ShowDialog, so it is
            // set only when the thread is modal; the window closes either way.
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                DialogResult = true;
            }
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                DialogResult = false;
            }
            Close();
        }

        private void selectAllChkBx_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignoreChkBoxCheckedEvent)
            {
                return;
            }
            _ignoreSelectionChangedEvent = true;
            // The containers are copied to a list before their selection changes. A null (partial)
            // check state counts as unchecked, so it clears every item.
            foreach (var item in _listBox.VisualChildren().OfType<SelectorItem>().ToList())
            {
                item.IsSelected = _selectAllChkBx.IsChecked == true;
            }
            _ignoreSelectionChangedEvent = false;
        }

        private void listBox_ItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            if (!_ignoreSelectionChangedEvent && !_queuedUpdateChkBxState)
            {
                _queuedUpdateChkBxState = true;
                // Background priority lets a batch of selection events finish before the check box
                // is recounted once.
                Dispatcher.BeginInvoke(new Action(UpdateChkBxState), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateChkBxState()
        {
            _queuedUpdateChkBxState = false;
            var items = _listBox.VisualChildren().OfType<SelectorItem>().ToList();
            if (items.Count == 0) return;
            int numSelected = items.Where(x => x.IsSelected).Count();
            _ignoreChkBoxCheckedEvent = true;
            // With 5 items, 5 selected gives true, 0 gives false, and 2 gives null. The flag keeps
            // this change from re-selecting the items.
            if (numSelected == items.Count) { _selectAllChkBx.IsChecked = true; }
            else if (numSelected == 0) { _selectAllChkBx.IsChecked = false; }
            else { _selectAllChkBx.IsChecked = null; }
            _ignoreChkBoxCheckedEvent = false;
        }
    }
}
