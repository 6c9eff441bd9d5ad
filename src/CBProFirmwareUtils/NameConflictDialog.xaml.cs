/*
 * Modal dialog that asks what to do when a copied profile's name already exists on the flash drive
 * or the computer: overwrite the existing profile, or keep both and rename the copy. Callers set
 * the names and the location before the window loads, through either the constructor or the static
 * Show, because the Loaded handler builds the message text from them. After ShowDialog returns
 * true, ShouldOverwrite tells which option was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// Interaction logic for NameConflictDialog.xaml
    /// </summary>
    public partial class NameConflictDialog : Window
    {
        public NameConflictDialog()
        {
            InitializeComponent();

            Loaded += this_Loaded;
        }

        public NameConflictDialog(string profileName, string renamedName, bool isOnFlashDrive)
            : this()
        {
            ProfileName = profileName;
            RenamedName = renamedName;
            IsOnFlashDrive = isOnFlashDrive;
        }



        void this_Loaded(object sender, RoutedEventArgs e)
        {
            string where = IsOnFlashDrive ? "USB flash drive" : "computer";
            _msgTxtBx.Text = string.Format("A profile named \"{0}\" already exists on this {1}.\r\nWhat do you want to do?", ProfileName, where);
            _renameRadBtn.Content = string.Format("Keep both profiles and rename the copied one to \"{0}\".", RenamedName);
        }




        public bool IsOnFlashDrive { get; set; }

        public string ProfileName { get; set; }
        public string RenamedName { get; set; }

        /// <summary>
        /// False when the rename option is chosen or when neither option is checked.
        /// </summary>
        public bool ShouldOverwrite { get { return _overwriteRadBtn.IsChecked == true; } }



        private void radBtn_Click(object sender, RoutedEventArgs e)
        {
            // OK stays enabled only while one of the two options is checked.
            _okayBtn.IsEnabled = _overwriteRadBtn.IsChecked == true || _renameRadBtn.IsChecked == true;
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Builds the dialog with the parameterless constructor and property setters, which has the
        /// same effect as the three-argument constructor. It returns ShowDialog's result: true from
        /// OK and false from Cancel.
        /// </summary>
        public static bool? Show(Window owner, string profileName, string renamedName, bool isOnFlashDrive)
        {
            return new NameConflictDialog
                {
                    Owner = owner,
                    ProfileName = profileName,
                    RenamedName = renamedName,
                    IsOnFlashDrive = isOnFlashDrive,
                }.ShowDialog();
        }
    }
}
