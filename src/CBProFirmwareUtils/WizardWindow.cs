/*
 * Runs a step-by-step wizard that writes a firmware package to a chosen FAT32 drive. A timer polls
 * the drives once a second from a background thread and hands any change to the UI thread, which
 * fills the drive list and moves from InsertDrive to SelectDrive. Next either writes at once for a
 * legacy package or moves to the settings page, which can open the profile editor and come back.
 * Create checks for an existing file and then writes off the UI thread while the window is
 * disabled. Automate does the same load, merge and write without the UI.
 */
using System;
using System.Linq;
using System.IO;
using System.Timers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons.Threading;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// Wizard-like interface for creating a CBPRO.BIN disk.
    /// </summary>
    /// <remarks>
    /// Maintains the backwards ability to incorporate configuration data
    /// from an existing CBPRO.BIN disk
    /// </remarks>
    public partial class WizardWindow : Window
    {
        #region Members

        /// <summary>
        /// Starts empty, so the first poll compares against zero drives: with no FAT32 drive
        /// present, both counts are 0 and both joined name lists are empty, so nothing changes and
        /// the wizard stays on InsertDrive. The timer thread replaces this array and the UI thread
        /// reads it.
        /// </summary>
        private DriveInfo[] _availableDrives = new DriveInfo[0];
        private WizardStep _currentStep;
        private System.Timers.Timer _pollTimer;
        private DriveInfo _selectedDrive;
        /// <summary>
        /// Set by BackgroundCreate when an I/O or access error is caught, and read when the Done
        /// step chooses its message; nothing in this class clears it.
        /// </summary>
        private bool _error;
        private CBProPackage _package;
        private ProfileNameRenderer _nameRenderer;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the WizardWindow class
        /// </summary>
        public WizardWindow()
        {
            // UI init
            this.InitializeComponent();
            // Elapsed is raised on a thread-pool thread, so its handler must not touch controls
            // directly. The timer is started only when the InsertDrive step is shown.
            _pollTimer = new System.Timers.Timer();
            _pollTimer.Interval = 1000;
            _pollTimer.Elapsed += pollTimer_Elapsed;
            // The package is loaded before InsertDrive is shown, because that step starts drive
            // polling. _package is assigned further down in this constructor, but the handler only
            // runs at Loaded, after construction.
            this.Loaded += (o, e) =>
            {
                _package.Load();
                this.CurrentStep = WizardStep.InsertDrive;
            };
            _settingsPage.ManageProfilesBtn.Click += manageProfilesBtn_Click;

            // Get the firmware package
            _nameRenderer = new ProfileNameRenderer();
            // The renderer window is shown but placed far off-screen and kept out of the taskbar,
            // so the user never sees it; it is closed in OnClosed.
            _nameRenderer.Left = -5000; // Hide offscreen
            _nameRenderer.Top = -5000;
            _nameRenderer.ShowInTaskbar = false;
            _nameRenderer.InvertYAxis = true;
            _nameRenderer.Show();
            _package = new CBProPackage();
            _package.NameRenderer = _nameRenderer;

            // UI info
            _firmwareVerLabel.Text = _package.FirmwareInfo.Version.ToString();
            _toolVerRun.Text = "v " + GetType().Assembly.GetName().Version.ToString(3);
        }

        #endregion

        #region Drive Polling

        /// <summary>
        /// Called by the timer and once directly when InsertDrive is shown. Only ready FAT32 drives
        /// count. A change is found by count first, then by comparing sorted names: old "E:\,F:\"
        /// against new "E:\,G:\" counts as changed even though both lists hold two drives.
        /// </summary>
        private void pollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Check for removable drives
            var availableDrives =
                DriveInfo.GetDrives()
                .Where(d => d.IsReady && d.DriveFormat == "FAT32")
                .ToArray();
            bool drivesChanged = false;

            // First, quick check to see if it's an obvious change
            if (availableDrives.Length != _availableDrives.Length)
            {
                drivesChanged = true;
            }
            else
            {
                // Names are sorted so that a different order from GetDrives alone is not reported
                // as a change. Only names are compared, so a relabelled volume on the same letter
                // is not seen.
                var newInfos = string.Join(",",
                    availableDrives
                    .Select(d => d.Name)
                    .OrderBy(s => s)
                    .ToArray());
                var oldInfos = string.Join(",",
                    _availableDrives
                    .Select(d => d.Name)
                    .OrderBy(s => s)
                    .ToArray());
                drivesChanged = newInfos != oldInfos;
            }

            // Next, if changed, switch to UI thread for the real check
            if (drivesChanged)
            {
                // Stored before BeginInvoke so the UI callback reads the new list.
                _availableDrives = availableDrives;
                this.Dispatcher.BeginInvoke((Action)OnAvailableDrivesChanged);
            }
        }

        /// <summary>
        /// The combo items are built in the same order as _availableDrives, and
        /// driveCmbBx_SelectionChanged relies on this to map SelectedIndex back to a DriveInfo.
        /// </summary>
        private void OnAvailableDrivesChanged()
        {
            // Show in UI
            var driveStr = _availableDrives
                .Select(d => DriveToString(d))
                .ToArray();
            _driveCmbBx.ItemsSource = driveStr;
            // Only the first drive list advances the wizard. Later changes still refresh the combo
            // box but leave the step alone.
            if (this.CurrentStep == WizardStep.InsertDrive)
            {
                this.CurrentStep = WizardStep.SelectDrive;
            }
            // Picks the first drive automatically when nothing is selected, which also enables
            // Next through the selection handler.
            if (_driveCmbBx.SelectedItem == null && _availableDrives.Length > 0)
            {
                _driveCmbBx.SelectedIndex = 0;
            }
        }

        private static string DriveToString(DriveInfo d)
        {
            var label = d.VolumeLabel;
            if (string.IsNullOrWhiteSpace(label))
                label = "Removable Disk";
            // A drive named "E:\" with label "USB" shows as "USB (E:)"; with a blank label it
            // shows as "Removable Disk (E:)".
            return label + " (" + d.Name.TrimEnd('\\') + ")";
        }

        private void driveCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dIndex = _driveCmbBx.SelectedIndex;
            // An out-of-range index, such as -1 after the list is reset, leaves _selectedDrive at
            // its previous value. Next is enabled only while an item is selected.
            if (0 <= dIndex && dIndex < _availableDrives.Length)
            {
                _selectedDrive = _availableDrives[dIndex];
            }
            _nextBtn.IsEnabled = _driveCmbBx.SelectedItem != null;
        }

        #endregion

        /// <summary>
        /// What Next does depends on the step: write or open settings after choosing a drive, write
        /// from settings, or commit profiles and go back to settings.
        /// </summary>
        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentStep == WizardStep.SelectDrive)
            {
                if (_package.IsLegacy)
                {
                    // Create immediately
                    this.Create();
                }
                else
                {
                    // Continue to settings screen
                    this.CurrentStep = WizardStep.EditSettings;
                }
            }
            else if (CurrentStep == WizardStep.EditSettings)
            {
                this.Create();
            }
            else if (CurrentStep == WizardStep.EditProfiles)
            {
                // Invalid names keep the user on the profiles page, and nothing is committed.
                if (_profilesPage.ValidateProfileNames())
                {
                    // Save profiles, go back to settings
                    _profilesPage.CommitChanges();
                    this.CurrentStep = WizardStep.EditSettings;
                }
            }
        }

        /// <summary>
        /// On the profiles page this button acts as Cancel and returns to settings without
        /// CommitChanges; on every other step it closes the window.
        /// </summary>
        private void finishBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentStep == WizardStep.EditProfiles)
            {
                // Cancel
                this.CurrentStep = WizardStep.EditSettings;
            }
            else
            {
                // Done
                this.Close();
            }
        }

        private void manageProfilesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentStep == WizardStep.EditSettings)
            {
                this.CurrentStep = WizardStep.EditProfiles;
            }
        }

        #region Create

        /// <summary>
        /// Writing goes ahead only if the user agrees to overwrite an existing file, or if there is
        /// none.
        /// </summary>
        private void Create()
        {
            if (CheckFirmwareExists())
                DoCreate();
        }

        /// <summary>
        /// Returns false when the user answers No or when an IOException happens during the check;
        /// that exception is logged if a logger exists and then reported to the user.
        /// </summary>
        private bool CheckFirmwareExists()
        {
            // Check whether to overwrite
            try
            {
                bool exists = System.IO.File.Exists(System.IO.Path.Combine(_selectedDrive.RootDirectory.FullName, "Zalronex", "CBPRO.BIN"));
                if (exists)
                {
                    if (System.Windows.MessageBox.Show(
                        "The selected flash drive already contains CleanBlastPRO™ firmware, which will be overwritten. " +
                        "Are you sure you want to proceed?",
                        "",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }
            catch (IOException ex)
            {
                if (App.Logger != null)
                {
                    App.Logger.Log("CheckFirmwareExists exception:\r\n" + ex.ToString());
                }
                System.Windows.MessageBox.Show(
                    "Error accessing the flash drive. Check that it is available and try again",
                    "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polling stops here and is not restarted, so the drive list cannot change during or after
        /// the write. The window is disabled and a wait cursor is shown around the call, and both
        /// are restored afterwards.
        /// </summary>
        private void DoCreate()
        {
            _pollTimer.Stop();
            this.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;

            PseudoWaitHandle.RunAndWait(BackgroundCreate);
            // Done is shown whether or not the write failed; _error decides which message appears.
            this.CurrentStep = WizardStep.Done;
            this.IsEnabled = true;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// IOException and UnauthorizedAccessException are logged and only set _error. Any other
        /// exception is logged and then rethrown to the caller.
        /// </summary>
        private void BackgroundCreate()
        {
            try
            {
                // Ensure the destination folder exists
                var destRootDir = Path.Combine(_selectedDrive.RootDirectory.FullName, "Zalronex");
                Directory.CreateDirectory(destRootDir);

                // Ensure existing CBPro.bin file attributes are cleared
                var binFile = System.IO.Path.Combine(destRootDir, "CBPRO.BIN");
                var binFileInfo = new FileInfo(binFile);
                if (binFileInfo.Exists)
                {
                    var fa = binFileInfo.Attributes;
                    if (fa.HasFlag(FileAttributes.ReadOnly))
                    {
                        // The read-only flag is cleared so that overwriting the existing file does
                        // not fail.
                        System.IO.File.SetAttributes(binFile, binFileInfo.Attributes & ~FileAttributes.ReadOnly);
                    }
                    if (fa.HasFlag(FileAttributes.Hidden))
                    {
                        // The attributes are re-read here (FileInfo keeps the old ones), so clearing
                        // Hidden keeps the ReadOnly change made just above.
                        System.IO.File.SetAttributes(binFile, System.IO.File.GetAttributes(binFile) & ~FileAttributes.Hidden);
                    }
                }

                // Build and save
                _package.WriteToDrive(_selectedDrive);
            }
            catch (Exception ex)
            {
                this._error = true;
                if (App.Logger != null)
                {
                    App.Logger.Log("BackgroundCreate exception:\r\n" + ex.ToString());
                }
                // Expecting IO error, others to investigate
                if (!(ex is IOException || ex is UnauthorizedAccessException))
                {
                    throw;
                }
            }
        }

        #endregion

        #region UI Changes

        /// <summary>
        /// Setting the current value does nothing. From another thread, Dispatcher.Invoke runs the
        /// UI update synchronously, so the setter returns only after the UI has changed.
        /// </summary>
        private WizardStep CurrentStep
        {
            get { return _currentStep; }
            set
            {
                if (_currentStep != value)
                {
                    _currentStep = value;
                    if (!this.Dispatcher.CheckAccess())
                        this.Dispatcher.Invoke(OnCurrentStepChanged);
                    else
                        OnCurrentStepChanged();
                }
            }
        }

        private void OnCurrentStepChanged()
        {
            // Read before the selector changes, so this holds the previous step. The cast assumes
            // the WizardStep values match the selector's page indexes.
            var oldIndex = (WizardStep)_stateSelector.SelectedIndex;

            // Show new step
            _stateSelector.SelectedIndex = (int)_currentStep;

            switch (_currentStep)
            {
                case WizardStep.InsertDrive:
                    // The first poll runs at once on the thread pool before the timer starts, so a
                    // drive already plugged in is found without waiting a second.
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        pollTimer_Elapsed(null, null);
                        _pollTimer.Start();
                    });
                    break;
                case WizardStep.SelectDrive:
                    _nextBtnGrid.Visibility = Visibility.Visible;
                    if (_package.IsLegacy)
                    {
                        _nextBtn.Content = "Create";
                    }
                    break;
                case WizardStep.EditSettings:
                    // The profiles page model is cleared on every return to settings.
                    _profilesPage.Model = null;
                    _finishBtnGrid.Visibility = Visibility.Visible;

                    // Merge existing settings
                    if (oldIndex == WizardStep.SelectDrive)
                    {
                        // Settings from the drive are merged only on the first entry from
                        // SelectDrive, so returning from EditProfiles does not merge them again
                        // over the user's edits.
                        _package.MergeSettings(_selectedDrive);
                    }

                    // Transfer to UI
                    _settingsPage.Model = _package;

                    _nextBtn.Content = "Create";
                    // The size is set first because CenterOnScreen uses the new Width and Height.
                    this.Width = 470;
                    this.Height = 530;
                    CenterOnScreen();
                    break;
                case WizardStep.EditProfiles:
                    _profilesPage.Model = _package;
                    _nextBtn.Content = "OK";
                    this.Width = 600;
                    this.Height = 700;
                    CenterOnScreen();
                    break;
                case WizardStep.Done:
                    _nextBtnGrid.Visibility = Visibility.Collapsed;
                    _finishBtn.Content = "OK";
                    if (_error)
                    {
                        // _error is set only for I/O or access errors, which this message
                        // describes.
                        _doneTextBlock.Text = "Error writing to flash drive. Verify that it is not write-protected and try again.";
                    }
                    else
                    {
                        _doneTextBlock.Text = "Success";
                    }
                    break;
            }
        }

        /// <summary>
        /// Working-area values are in device pixels, and dividing by the DPI scale converts them
        /// into the window's units before it is centred vertically.
        /// </summary>
        private void CenterVerticallyOnScreen()
        {
            double scaleX, scaleY;
            this.GetScreenDPIScale(out scaleX, out scaleY);

            var screen = System.Windows.Forms.Screen.FromHandle(this.GetHandle());
            double height = screen.WorkingArea.Height / scaleY;
            double top = screen.WorkingArea.Top / scaleY;

            this.Top = top + 0.5 * (height - this.Height);
        }

        /// <summary>
        /// Example at a scale of 1.5 with a working area of 1920x1440 at 0,0: that is 1280x960
        /// units, so a 470x530 window gets Left 405 and Top 215.
        /// </summary>
        private void CenterOnScreen()
        {
            double scaleX, scaleY;
            this.GetScreenDPIScale(out scaleX, out scaleY);

            var screen = System.Windows.Forms.Screen.FromHandle(this.GetHandle());
            double height = screen.WorkingArea.Height / scaleY;
            double top = screen.WorkingArea.Top / scaleY;

            this.Top = top + 0.5 * (height - this.Height);

            double width = screen.WorkingArea.Width / scaleX;
            double left = screen.WorkingArea.Left / scaleX;

            // Center
            this.Left = left + 0.5 * (width - this.Width);
        }

        #endregion

        #region Window

        /// <summary>
        /// Stops polling so no more drive changes are queued to a closed window, and closes the
        /// hidden renderer window that the constructor showed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _pollTimer.Stop();

            if (_nameRenderer != null)
            {
                _nameRenderer.Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Warns only on the settings and profiles steps, and only when firmware already exists
            // on the drive; any answer but Yes cancels the close. _selectedDrive is set on these
            // steps because they come only after SelectDrive.
            if (this._currentStep == WizardStep.EditSettings ||
                this._currentStep == WizardStep.EditProfiles)
            {
                if (File.Exists(Path.Combine(_selectedDrive.RootDirectory.FullName, "Zalronex", "CBPRO.BIN")))
                {
                    if (System.Windows.MessageBox.Show(
                        "No changes will be applied to the existing CleanBlastPRO™ firmware and settings on the selected flash drive. " +
                        "Are you sure you want to exit now?",
                        "",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        #endregion

        #region Automate (Command Line)

        /// <summary>
        /// Writes the default (or legacy) profiles to the specified drive.
        /// </summary>
        internal void Automate(string destDriveLetter)
        {
            // Performs the wizard's load, merge, attribute clearing and write without prompting.
            // Any exception is written to the console and sets exit code 1 instead of being
            // rethrown.
            try
            {
                var destDrive = new DriveInfo(destDriveLetter);

                // Load
                _package.Load();

                // Merge settings
                _package.MergeSettings(destDrive);

                // Save
                // Ensure the destination folder exists
                var destRootDir = Path.Combine(destDrive.RootDirectory.FullName, "Zalronex");
                System.IO.Directory.CreateDirectory(destRootDir);

                // Ensure existing CBPro.bin file attributes are cleared
                var binFile = System.IO.Path.Combine(destRootDir, "CBPRO.BIN");
                var binFileInfo = new FileInfo(binFile);
                if (binFileInfo.Exists)
                {
                    var fa = binFileInfo.Attributes;
                    if (fa.HasFlag(FileAttributes.ReadOnly))
                    {
                        System.IO.File.SetAttributes(binFile, binFileInfo.Attributes & ~FileAttributes.ReadOnly);
                    }
                    if (fa.HasFlag(FileAttributes.Hidden))
                    {
                        System.IO.File.SetAttributes(binFile, System.IO.File.GetAttributes(binFile) & ~FileAttributes.Hidden);
                    }
                }

                // Build and save
                _package.WriteToDrive(destDrive);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }

        #endregion
    }
}
