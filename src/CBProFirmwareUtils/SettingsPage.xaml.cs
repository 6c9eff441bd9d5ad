/*
 * Shows and edits the package's settings: the master combination, the default language, the
 * default profile and the list of custom profiles. Assigning Model fills every control from the
 * package and makes its settings the data context. The selection handlers write the chosen
 * language index and profile slot back. Importing a BIN copies its settings into the model and
 * calls RefreshFromModel, which clears the controls and runs the Model setter again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        CBProPackage _model;

        public SettingsPage()
        {
            InitializeComponent();
        }

        public CBProPackage Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // Any nonzero number in the master combination means a combination is set.
                _masterComboChkBx.IsChecked = _model.Settings.MasterCombination.Sum() != 0;
                // Languages are shown by native name in the order of SupportedLanguages, so a
                // combo index is also an index into that list and the value kept in
                // DefaultLanguage.
                _defaultLangCmbBx.ItemsSource = _model.FirmwareInfo.SupportedLanguages.Select(s => new System.Globalization.CultureInfo(s).NativeName).ToArray();
                _defaultLangCmbBx.SelectedIndex = _model.Settings.DefaultLanguage;

                _defaultProfCmbBx.DisplayMemberPath = "Name";
                // Kept so that reassigning the model keeps the user's choice when a profile with
                // the same name still exists.
                Profile previousProfile = _defaultProfCmbBx.SelectedItem as Profile;

                // Built-in profiles take slots 0 to n-1 and custom profiles follow them: with 3
                // built-in names, a custom profile with SlotIndex 0 gets slot 3.
                var allProfiles = new List<Profile>();
                for (int i = 0; i < _model.FirmwareInfo.BuiltInProfileNames.Count; ++i)
                {
                    allProfiles.Add(new Profile()
                    {
                        Name = _model.FirmwareInfo.BuiltInProfileNames[i],
                        SlotIndex = i,
                    });
                }
                foreach (var profile in _model.Settings.Profiles)
                {
                    allProfiles.Add(new Profile()
                        {
                            Name = profile.Name,
                            SlotIndex = profile.SlotIndex + _model.FirmwareInfo.BuiltInProfileNames.Count,
                        }
                    );
                }

                _defaultProfCmbBx.ItemsSource = allProfiles;

                // Selection order: the previously chosen name, then the stored DefaultProfile
                // slot, then the first entry.
                Profile selectedItem = null;
                if (previousProfile != null)
                {
                    selectedItem = allProfiles.FirstOrDefault(p => p.Name == previousProfile.Name);
                }
                if (selectedItem == null)
                {
                    selectedItem = allProfiles.FirstOrDefault(p => p.SlotIndex == _model.Settings.DefaultProfile);
                }
                if (selectedItem == null)
                {
                    selectedItem = allProfiles[0];
                }
                _defaultProfCmbBx.SelectedItem = selectedItem;

                _customProfsListBox.ItemsSource = _model.Settings.Profiles.ToArray();
                this.DataContext = _model.Settings;
            }
        }

        public void RefreshFromModel()
        {
            if (_model == null)
            {
                return;
            }

            this.DataContext = null;

            _defaultLangCmbBx.ItemsSource = null;
            _defaultProfCmbBx.ItemsSource = null;
            _customProfsListBox.ItemsSource = null;

            // Pumps pending messages so the controls process the cleared sources before they are
            // filled again.
            System.Windows.Forms.Application.DoEvents();

            // The setter fills every box again; with the old selection cleared, the default
            // profile is picked by its stored slot.
            Model = _model;
            // Unlike the setter, this lists only the profiles marked Editable.
            _customProfsListBox.ItemsSource = _model.Settings.Profiles.Where(p => p.Editable).ToArray();
        }

        private void importSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new System.Windows.Forms.OpenFileDialog();
            openDialog.Filter = "BIN Files (*.bin)|*.bin";
            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                byte[] firmwareBytes;
                Ionic.Zip.ZipFile zipFolder;
                CBProPackage.UnpackBin(System.IO.File.ReadAllBytes(openDialog.FileName), out firmwareBytes, out zipFolder);
                // A BIN with no resource zip attached holds no settings to import.
                if (zipFolder != null)
                {
                    // The loaded settings are copied into the current Settings object rather than
                    // replacing it, so the data context and the model still share one object.
                    _model.Settings.CopyFrom(CBProPackage.LoadSettings(zipFolder));
                    RefreshFromModel();
                }
            }
        }

        private void masterComboChkBx_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                // Clears all three combination numbers.
                for (int i = 0; i < 3; ++i)
                {
                    _model.Settings.MasterCombination[i] = 0;
                }

                //refresh the NumericUpDown UI controls for the combination numbers, to grey them out
                foreach (var child in _comboNumbersPanel.Children.OfType<MyIntegerUpDown>())
                {
                    // UpdateTarget re-reads each bound Value from the zeroed settings.
                    child.GetBindingExpression(MyIntegerUpDown.ValueProperty).UpdateTarget();
                }
            }
        }

        public Button ManageProfilesBtn
        {
            // Gives callers access to the page's manage-profiles button.
            get { return _manageProfilesBtn;  }
        }

        private void defaultLangCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing the items clears the selection first; only a chosen language is stored.
            if (_defaultLangCmbBx.SelectedIndex >= 0  &&  _model != null)
            {
                _model.Settings.DefaultLanguage = _defaultLangCmbBx.SelectedIndex;
            }
        }

        private void defaultProfCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Profile p = _defaultProfCmbBx.SelectedItem as Profile;
            if (p != null  &&  _model != null)
            {
                // Stores the combined slot, so a custom profile is saved with the built-in count
                // added.
                _model.Settings.DefaultProfile = p.SlotIndex;
            }
        }
    }
}
