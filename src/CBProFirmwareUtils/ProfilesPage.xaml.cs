/*
 * Lets the user manage a library of cleaning profiles on the left (embedded presets followed by
 * user presets) and place copies of them into a fixed row of device slots on the right. Setting
 * Model fills both sides from a CBProPackage. The buttons copy, duplicate, create, delete, import,
 * export and reorder profiles, and CommitChanges writes the slots and user presets back to the
 * package. Whichever profile is selected becomes EditingProfile, which binds the tree view editor
 * and revalidates the name whenever it changes. _leftProfiles, _userPresets, _rightProfiles and
 * _slots are shared by all handlers, and user presets are added to and removed from the two left
 * lists together.
 */
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Windows.Forms;



namespace CBProFirmwareUtils
{
    /// <summary>
    /// Interaction logic for ProfilesPage.xaml
    /// </summary>
    public partial class ProfilesPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// User-created presets only; embedded presets never go here. Each one is also in
        /// _leftProfiles, and this list is what PutUserPresets receives on commit.
        /// </summary>
        private ObservableCollection<Profile> _userPresets;
        /// <summary>
        /// Source of the left list box. The placeholder names added in the constructor are replaced
        /// once Model is set.
        /// </summary>
        private ObservableCollection<Profile> _leftProfiles;
        /// <summary>
        /// Every name already on the device side (built-in names, translated built-in names and
        /// slot profiles), used only for the duplicate checks before copying right and on a slot
        /// profile's name; it is a plain List because nothing binds to it.
        /// </summary>
        private List<Profile> _rightProfiles;
        /// <summary>
        /// One Slot per device custom-profile position. A slot's array index becomes the profile's
        /// SlotIndex on commit, and an empty slot has a null Profile.
        /// </summary>
        private Slot[] _slots;
        /// <summary>
        /// Owner for SelectProfilesDialog. It stays null until Loaded runs, or if no Window
        /// ancestor is found.
        /// </summary>
        private Window _ownerWindow;


        /// <summary>
        /// Starts with five empty slots and sample names so the lists show something before a Model
        /// is set.
        /// </summary>
        public ProfilesPage()
        {
            InitializeComponent();

            _userPresets = new ObservableCollection<Profile>();
            _leftProfiles = new ObservableCollection<Profile>();
            _rightProfiles = new List<Profile>();

            _slots = new Slot[5];
            for (int i = 0; i < 5; i++)
                _slots[i] = new Slot();

            _leftProfiles.Add(new Profile { Name = "Simplex" });
            _leftProfiles.Add(new Profile { Name = "MPO" });
            _leftProfiles.Add(new Profile { Name = "Long Reach" });

            _rightProfiles.Add(new Profile { Name = "Simplex" });
            _rightProfiles.Add(new Profile { Name = "MPO" });

            _leftListBox.ItemsSource = _leftProfiles;
            _rightListBox.ItemsSource = _slots;

            // The owner lookup waits for Loaded because the control is not in a window's visual
            // tree while its constructor runs.
            Loaded += (o, e) =>
                {
                    _ownerWindow = this.VisualAncestors().OfType<Window>().FirstOrDefault();
                };
        }


        private CBProPackage _model;
        /// <summary>
        /// Assigning the same package does nothing. Assigning null stores it but leaves the lists
        /// as they were. Otherwise every slot is reassigned, so slots that are reused keep no
        /// earlier contents.
        /// </summary>
        public CBProPackage Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    this._model = value;

                    if (this._model == null)
                        return;

                    _leftProfiles.Clear();
                    _userPresets.Clear();
                    _leftProfiles.AddRange(_model.EmbeddedPresets);
                    
                    _userPresets.AddRange(_model.GetUserPresets());
                    _leftProfiles.AddRange(_userPresets);

                    // Keys the stored device profiles by slot position. Two stored profiles with
                    // the same SlotIndex make ToDictionary throw.
                    var userProfiles = _model.Settings.Profiles.ToDictionary(p => p.SlotIndex);

                    int maxCustomProfileCount = _model.FirmwareInfo.MaxCustomProfileCount;
                    // The array is rebuilt only when the firmware count differs from the default
                    // five. ItemsSource must then be reset because the list box still holds the
                    // old array.
                    if (maxCustomProfileCount != 5)
                    {
                        _slots = new Slot[maxCustomProfileCount];
                        for (int i = 0; i < maxCustomProfileCount; i++)
                            _slots[i] = new Slot();
                        _rightListBox.ItemsSource = _slots;
                    }

                    // The device-side name pool is rebuilt as built-in names, then translated
                    // built-in names, then the slot profiles added below.
                    _rightProfiles.Clear();
                    foreach (var name in _model.FirmwareInfo.BuiltInProfileNames)
                        _rightProfiles.Add(new Profile{ Name = name });
                    foreach (var name in _model.FirmwareInfo.BuiltInProfileNames_Translated)
                        _rightProfiles.Add(new Profile { Name = name });

                    // Stored profiles whose SlotIndex is at or beyond the firmware maximum are not
                    // loaded. Slot profiles are copies, so edits do not touch the settings objects
                    // until CommitChanges.
                    for (int i = 0; i < maxCustomProfileCount; i++)
                    {
                        if (userProfiles.ContainsKey(i))
                        {
                            var p = new Profile();
                            p.CopyFrom(userProfiles[i]);
                            p.Editable = false;
                            _slots[i].Profile = p;
                            _rightProfiles.Add(p);
                        }
                        else
                        {
                            _slots[i].Profile = null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Replaces the stored device profiles with the slot contents in slot order, so any
        /// reordering done with the move buttons is persisted. It does not check names; that is
        /// ValidateProfileNames' job. It does nothing when no package is set.
        /// </summary>
        public void CommitChanges()
        {
            if (_model != null)
            {

                    _model.Settings.Profiles.Clear();

                    int maxCustomProfileCount = _model.FirmwareInfo.MaxCustomProfileCount;
                    for (int i = 0; i < maxCustomProfileCount; i++)
                    {
                        if(_slots[i].Profile != null)
                        {
                            // The slot object itself is stored, not a copy, so after this it is
                            // also marked Editable in the page.
                            _slots[i].Profile.SlotIndex = i;
                            _slots[i].Profile.Editable = true;
                            _model.Settings.Profiles.Add(_slots[i].Profile);
                        }
                    }

                    _model.PutUserPresets(_userPresets);
                    _model.SaveSettings();

               
            }
        }



        /// <summary>
        /// Reads each profile's existing Error rather than recomputing it. The first failing
        /// profile is opened in the editor, left side before slots, so the user lands on it.
        /// </summary>
        public bool ValidateProfileNames()
        {

            var leftProfile = _leftProfiles.FirstOrDefault(p => p.HasError);
            if (leftProfile != null)
            {
                EditingProfile = leftProfile;
                return false;
            }

            var slot = _slots.FirstOrDefault(s => s.Profile != null && s.Profile.HasError);
            if (slot != null)
            {
                EditingProfile = slot.Profile;
                return false;
            }

            return true;
        }


        private Profile LeftProfile
        {
            get { return _leftListBox.SelectedItem as Profile; }
            set { _leftListBox.SelectedItem = value; }
        }

        /// <summary>
        /// The setter selects the slot holding the given profile. Passing null would match, and
        /// select, the first empty slot.
        /// </summary>
        private Profile RightProfile
        {
            get
            {
                var slot = _rightListBox.SelectedItem as Slot;
                if (slot != null)
                    return slot.Profile;
                return null;
            }
            set
            {
                var slot = _slots.FirstOrDefault(s => s.Profile == value);
                if (slot != null)
                    _rightListBox.SelectedItem = slot;
            }
        }

        Profile _editingProfile;
        /// <summary>
        /// Moves the PropertyChanged subscription to the new profile, so only the profile in the
        /// editor triggers name validation. Focus is queued at Background priority so the name box
        /// is bound and enabled before it is focused.
        /// </summary>
        private Profile EditingProfile
        {
            get { return _editingProfile; }
            set
            {
                if(_editingProfile != value)
                {
                    if (_editingProfile != null)
                        _editingProfile.PropertyChanged -= editingProfile_PropertyChanged;

                    _editingProfile = value;
                    _treeView.DataContext = value;
                    _treeView.IsEnabled = value != null;

                    if(_editingProfile != null)
                    {
                        _editingProfile.PropertyChanged += editingProfile_PropertyChanged;
                        if(_editingProfile.HasError)
                            Dispatcher.BeginInvoke(
                                    new Action(() => _nameEditBox.Focus()),
                                    System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }


        /// <summary>
        /// Clearing the right selection runs rightListBox_SelectionChanged, which clears the
        /// editor. EditingProfile is therefore set afterwards so the left profile wins. Delete is
        /// offered only for Editable (user) presets.
        /// </summary>
        private void leftListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var p = LeftProfile;

            if (p != null)
                _rightListBox.SelectedItem = null;

            EditingProfile = p;
            _deleteBtn.IsEnabled = (p != null && p.Editable);
            _duplicateBtn.IsEnabled = (p != null);
            _copyRightBtn.IsEnabled = LeftProfile != null;
            _copyLeftBtn.IsEnabled = RightProfile != null;
        }

        /// <summary>
        /// This is also called directly with null arguments after a slot is emptied, so it must not
        /// use sender or e. The move buttons depend only on position: a profile next to an empty
        /// slot can still move into it.
        /// </summary>
        private void rightListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_rightListBox.SelectedItem is Slot)
                LeftProfile = null;

            var p = RightProfile;
            if(p != null)
            {
                int index = _rightListBox.SelectedIndex;
                _moveUpBtn.IsEnabled = (index > 0);
                _moveDownBtn.IsEnabled = (index < _slots.Length - 1);
            }
            else
            {
                // Selecting an empty slot disables both move buttons and leaves the editor empty.
                _moveDownBtn.IsEnabled = (_moveUpBtn.IsEnabled = false);
            }

            EditingProfile = p;
            _deleteBtn.IsEnabled = (p != null);
            _duplicateBtn.IsEnabled = (p != null);
            _copyRightBtn.IsEnabled = LeftProfile != null;
            _copyLeftBtn.IsEnabled = RightProfile != null;
        }

        /// <summary>
        /// The checks run in order: slot capacity, a selection, a valid name, a name clash with any
        /// device-side name, then a free slot. Only after all pass is a copy placed in the first
        /// empty slot.
        /// </summary>
        private void copyRightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (EnforceMaxProfilesCount())
                return;

            var left = LeftProfile;
            if (left == null)
                return;

            if(left.HasError)
            {
                Dispatcher.BeginInvoke(
                        new Action(() => _nameEditBox.Focus()),
                        System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            else if(_rightProfiles.Any(p => p.Name == left.Name))
            {
                System.Windows.MessageBox.Show("A profile named \"" + left.Name + "\" already exists on the USB flash drive " +
                                "or in the firmware's built-in profiles.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var slot = _slots.FirstOrDefault(s => s.IsEmpty);
            if (slot == null)
                return;

            var p = new Profile();
            p.CopyFrom(left);
            // Copies placed in slots are not Editable, and their names join _rightProfiles so the
            // same preset cannot be copied right twice.
            p.Editable = false;
            slot.Profile = p;
            RightProfile = p;
            _rightProfiles.Add(p);
        }

        /// <summary>
        /// The copy becomes a new editable user preset, and its name is then made unique on the
        /// left.
        /// </summary>
        private void copyLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            var right = RightProfile;
            if (right == null)
                return;

            if(right.HasError)
            {
                Dispatcher.BeginInvoke(
                        new Action(() => _nameEditBox.Focus()),
                        System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            var p = new Profile();
            p.CopyFrom(right);
            p.Editable = true;

            AddUserPreset(p);

            LeftProfile = p;
            FixName(p, _leftProfiles);
        }

        /// <summary>
        /// Every other name in existing is registered with the fixer first, and then this profile's
        /// name is passed through it. hasError is read before the rename because the rename itself
        /// triggers validation through PropertyChanged.
        /// </summary>
        private void FixName(Profile profile, IEnumerable<Profile> existing)
        {
            var hasError = profile.HasError;

            var fixer = new EVTARA.FIT.DotNetCommons.DuplicateNameFixer(2);

            foreach (var p in existing)
            {
                if(p != profile)
                    fixer.Fix(p.Name);
            }

            profile.Name = fixer.Fix(profile.Name);

            // When the rename introduces an error, the editor is cleared and then reassigned later
            // on the dispatcher. This reruns the EditingProfile setter, which focuses the name box
            // for an erroring profile.
            if(profile == EditingProfile && profile.HasError && !hasError)
            {
                EditingProfile = null;
                Dispatcher.BeginInvoke(new Action(() => EditingProfile = profile), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void newBtn_Click(object sender, RoutedEventArgs e)
        {
            var p = new Profile();

            p.Name = "New Profile";
            p.Editable = true;

            p.Clean.Repeats = 1;

            AddUserPreset(p);

            // Selecting the profile before FixName makes it the EditingProfile, so the rename is
            // validated and FixName's focus handling applies.
            LeftProfile = p;
            FixName(p, _leftProfiles);
        }

        /// <summary>
        /// The left selection takes priority; selecting either side normally clears the other. The
        /// duplicate always lands on the left as an editable user preset.
        /// </summary>
        private void duplicateBtn_Click(object sender, RoutedEventArgs e)
        {
            Profile source = null;
            if (LeftProfile != null)
                source = LeftProfile;
            else
                source = RightProfile;

            if (source != null)
            {
                var p = new Profile();
                p.CopyFrom(source);
                p.Editable = true;

                AddUserPreset(p);

                LeftProfile = p;
                FixName(p, _leftProfiles);
            }
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            if(LeftProfile != null && LeftProfile.Editable)
            {
                // _userPresets is updated first, while LeftProfile still returns the item.
                // Removing it from the bound _leftProfiles drops it from the list box selection.
                _userPresets.Remove(LeftProfile);
                _leftProfiles.Remove(LeftProfile);
                _treeView.DataContext = null;
            }

            // Any slot profile can be deleted regardless of Editable. Its name is released for
            // later copies.
            if (RightProfile != null)
            {
                _rightProfiles.Remove(RightProfile);

                var slot = _rightListBox.SelectedItem as Slot;
                if (slot != null)
                    slot.Profile = null;
                // The selected Slot object is unchanged, so SelectionChanged will not fire; the
                // handler is called by hand to refresh the buttons and editor.
                rightListBox_SelectionChanged(null, null);
            }
        }

        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new OpenFileDialog();
            openDialog.Filter = "JSON Files (*.json)|*.json";
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                var jsonString = File.ReadAllText(openDialog.FileName);
                var profiles = JsonConvert.DeserializeObject<ProfileCollection>(jsonString, JsonSettings.Default);

                // A file holding exactly one profile is imported without asking. Any other count
                // goes through the selection dialog.
                if (profiles.Profiles.Count == 1)
                    DoImportProfiles(profiles.Profiles);
                else
                {
                    var dialog = new SelectProfilesDialog();

                    dialog.Profiles = profiles.Profiles;
                    dialog.Owner = _ownerWindow;

                    var result = dialog.ShowDialog();
                    if (result == true)
                        DoImportProfiles(dialog.SelectedItems);
                }

            }
        }

        /// <summary>
        /// The fixer is seeded with every current left name before the imported names go through
        /// it. Each import is validated as a left-side profile so its Error shows at once.
        /// </summary>
        private void DoImportProfiles(IEnumerable<Profile> profiles)
        {
            var fixer = new EVTARA.FIT.DotNetCommons.DuplicateNameFixer(2);
            foreach (var name in _leftProfiles.Select(p => p.Name))
                fixer.Fix(name);

            foreach (var p in profiles)
            {
                p.Name = fixer.Fix(p.Name);
                p.Editable = true;
                _userPresets.Add(p);
                _leftProfiles.Add(p);
                ValidateProfileName(p, true);
            }

            // The first imported profile is selected so the editor opens on it.
            if (profiles.Any())
                LeftProfile = profiles.First();
        }

        private void AddUserPreset(Profile p)
        {
            _userPresets.Add(p);
            _leftProfiles.Add(p);
        }


        /// <summary>
        /// Exports are chosen from the whole left list, embedded presets included. A single
        /// selection suggests its profile name as the file name.
        /// </summary>
        private void exportBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SelectProfilesDialog();

            dialog.Profiles = _leftProfiles;
            dialog.Owner = _ownerWindow;

            var result = dialog.ShowDialog();
            if (result == true)
            {
                var profiles = new ProfileCollection();
                profiles.Profiles.AddRange(dialog.SelectedItems);

                var saveDialog = new SaveFileDialog();
                saveDialog.Filter = "JSON Files (*.json)|*.json";
                saveDialog.AddExtension = true;

                if (profiles.Profiles.Count == 1)
                    saveDialog.FileName = profiles.Profiles[0].Name + ".json";

                if(saveDialog.ShowDialog() == DialogResult.OK)
                {
                    var jsonString = JsonConvert.SerializeObject(profiles, Formatting.Indented, JsonSettings.Default);
                    File.WriteAllText(saveDialog.FileName, jsonString);
                }
            }
        }

        private void moveUpBtn_Click(object sender, RoutedEventArgs e)
        {
            var p = RightProfile;
            if (p == null)
                return;

            // SelectedIndex equals the slot index because the list box is bound to _slots. The
            // profile swaps with the slot above even if that slot is empty. For example, with i =
            // 2 and slot 1 empty, the profile moves to slot 1 and slot 2 becomes empty.
            var i = _rightListBox.SelectedIndex;
            if (i > 0)
            {
                var tmp = _slots[i - 1].Profile;

                _slots[i - 1].Profile = p;
                _slots[i].Profile = tmp;
                // Reselects the moved profile so the selection follows it rather than staying on
                // the old position.
                RightProfile = p;
            }
        }


        private void moveDownBtn_Click(object sender, RoutedEventArgs e)
        {
            var p = RightProfile;
            if (p == null)
                return;

            var i = _rightListBox.SelectedIndex;
            // The profile swaps with the slot below, which may be empty; the last slot cannot move
            // down.
            if (i < _slots.Length - 1)
            {
                var tmp = _slots[i + 1].Profile;

                _slots[i + 1].Profile = p;
                _slots[i].Profile = tmp;
                RightProfile = p;
            }
        }

        private void editingProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name changes are revalidated. The side is the left one exactly when the edited
            // profile is the left selection.
            if(e.PropertyName == "Name")
                ValidateProfileName(_editingProfile, _editingProfile == LeftProfile);
        }

        /// <summary>
        /// Sets profile.Error from the first failing check, or to null when all pass. Without a
        /// package or name renderer, only the duplicate and blank checks apply.
        /// </summary>
        private void ValidateProfileName(Profile profile, bool isLeftSide)
        {
            if(profile == null)
                return;

            // Check to see if name is in use on the profile's own side; the device side also holds
            // the built-in names
            if ((isLeftSide ? _leftProfiles : (IEnumerable<Profile>)_rightProfiles).Any(p => p != profile && p.Name == profile.Name))
            {
                profile.Error = "A profile with this name already exists.";
                return;
            }

            // Check for empty name
            if(EVTARA.FIT.DotNetCommons.MiscUtils.IsNullOrWhiteSpace(profile.Name))
            {
                profile.Error = "Enter a name for this profile.";
                return;
            }

            if (_model != null && _model.NameRenderer != null)
            {
                if (!_model.NameRenderer.DoesFit(profile.Name))
                {
                    profile.Error = "This name is too long to fit on the CleanBlastPRO™ screen.";
                    return;
                }

                // The limit is counted in UTF-8 bytes, not characters. For example, "Café" has
                // four characters but five bytes because é takes two.
                if (Encoding.UTF8.GetByteCount(profile.Name) > _model.FirmwareInfo.MaxCustomProfileNameByteCount)
                {
                    profile.Error = "This name is too long to fit on the CleanBlastPRO™ storage.";
                    return;
                }

                profile.Error = null;
            }
            else
            {
                profile.Error = null;
            }
        }

        /// <summary>
        /// Returns true, after warning the user, when the filled slots reach the firmware maximum,
        /// and callers then abort. It returns false when no package is set.
        /// </summary>
        private bool EnforceMaxProfilesCount()
        {
            if(_model != null)
            {
                int maxCustomProfileCount = _model.FirmwareInfo.MaxCustomProfileCount;
                if(_slots.Count(s => !s.IsEmpty) >= maxCustomProfileCount)
                {
                    System.Windows.MessageBox.Show(string.Format("This version of firmware does not support more than {0} custom profiles.", maxCustomProfileCount), 
                                    "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return true;
                }
            }

            return false;
        }

        private void nameEditBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole name, extending the usual double click that selects
            // a word.
            if(e.ClickCount == 3)
            {
                _nameEditBox.SelectAll();
            }
        }


      
    }
}
