/*
 * Tests CBProPackage against a drive. Load must give the embedded settings and presets.
 * WriteToDrive must pack the firmware and a resource zip into one BIN file. MergeSettings must
 * read the edited settings back into a fresh package. Each test loads new packages that use a
 * NameRecorder as the name renderer. It writes through Write, which creates the target folder
 * first, and inspects the BIN through CBProPackage.UnpackBin. Setup and teardown need mount and
 * umount to succeed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CBProFirmwareUtils;
using Ionic.Zip;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// Each test gets a drive of its own: a temp folder bind-mounted onto itself, which Mono's
/// DriveInfo takes as a drive rooted there (needs root, as CI runs).
/// </summary>
public class CBProPackageTests : IDisposable
{
    /// <summary>
    /// Byte length the tests expect for the firmware part of the BIN. The merge test also uses it
    /// to build BIN files with and without trailing bytes.
    /// </summary>
    const int FirmwareSize = 524304;

    readonly string _root = Path.Combine(Path.GetTempPath(), "cbpro-drive-" + Guid.NewGuid().ToString("N"));
    readonly DriveInfo _drive;
    readonly NameRecorder _renderer = new NameRecorder();

    public CBProPackageTests()
    {
        Directory.CreateDirectory(_root);
        // Run asserts a zero exit code, so setup fails at once if the mount is refused.
        Run("mount", "--bind " + _root + " " + _root);
        _drive = new DriveInfo(_root);
    }

    public void Dispose()
    {
        Run("umount", _root);
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Where WriteToDrive is expected to put the BIN and where MergeSettings looks for it, under
    /// the drive root.
    /// </summary>
    string BinPath { get { return Path.Combine(_root, "Zalronex", "CBPRO.BIN"); } }

    [Fact]
    public void Load_GivesEmbeddedSettingsPresetsAndFirmwareInfo()
    {
        var package = NewPackage();

        Assert.False(package.IsLegacy);
        Assert.Equal(new[] { 0, 0, 0 }, package.Settings.MasterCombination);
        Assert.Empty(package.Settings.Profiles);
        // There are three embedded presets, none editable, while the firmware info names only two
        // built-in profiles.
        Assert.Equal(new[] { "Simplex", "MPO", "Long Reach" }, package.EmbeddedPresets.Select(p => p.Name));
        Assert.All(package.EmbeddedPresets, p => Assert.False(p.Editable));
        Assert.Equal(5, package.FirmwareInfo.MaxCustomProfileCount);
        Assert.Equal(new[] { "Simplex", "MPO" }, package.FirmwareInfo.BuiltInProfileNames);
    }

    [Fact]
    public void WriteToDrive_PacksFirmwareAndEditedSettings_AndMergeSettingsReadsThemBack()
    {
        var package = NewPackage();
        package.Settings.MasterCombination[0] = 12;
        package.Settings.MasterCombination[2] = 56;
        package.Settings.DefaultLanguage = 2;
        package.Settings.DefaultProfile = 3;
        package.Settings.Profiles.Add(new Profile { Name = "Alpha", SlotIndex = 0, Editable = true });
        package.Settings.Profiles.Add(new Profile { Name = "Beta", SlotIndex = 2, Editable = true });

        Write(package);

        // Slot indexes are zero-based, but rendered numbers and bitmap names are one-based:
        // SlotIndex 2 becomes Beta#3 and custom3.bmp. Index 1 holds no profile, so it gets no
        // bitmap.
        Assert.Equal(new[] { "Alpha#1", "Beta#3" }, _renderer.Rendered);
        Assert.Equal(new[] { "!langspec/custom1.bmp", "!langspec/custom3.bmp", "!langspec/settings.jsonx" }, LangSpecEntries());

        // The unattended command and the wizard both merge from the drive into a fresh package.
        var second = NewPackage();
        second.MergeSettings(_drive);
        // Index 1 was never set, so it comes back as 0.
        Assert.Equal(new[] { 12, 0, 56 }, second.Settings.MasterCombination);
        Assert.Equal(2, second.Settings.DefaultLanguage);
        Assert.Equal(3, second.Settings.DefaultProfile);
        Assert.Equal(new[] { "Alpha:0", "Beta:2" }, second.Settings.Profiles.Select(p => p.Name + ":" + p.SlotIndex));
    }

    [Fact]
    public void WriteToDrive_Twice_LeavesNothingOfTheFirstPackage()
    {
        var package = NewPackage();
        package.Settings.Profiles.Add(new Profile { Name = "Alpha", SlotIndex = 0 });
        Write(package);

        package.Settings.Profiles.Clear();
        package.Settings.Profiles.Add(new Profile { Name = "Gamma", SlotIndex = 1 });
        // The second write replaces the first: only Gamma's custom2.bmp may remain, and Alpha's
        // custom1.bmp must be gone.
        Write(package);

        Assert.Equal(new[] { "!langspec/custom2.bmp", "!langspec/settings.jsonx" }, LangSpecEntries());
        var second = NewPackage();
        second.MergeSettings(_drive);
        Assert.Equal(new[] { "Gamma" }, second.Settings.Profiles.Select(p => p.Name));
    }

    [Fact]
    public void MergeSettings_KeepsTheSettings_WhenTheDriveHasNoResourceZip()
    {
        var package = NewPackage();
        package.Settings.MasterCombination[1] = 7;

        // No BIN, a BIN no longer than the firmware, and one whose zip can't be read.
        package.MergeSettings(_drive);
        Directory.CreateDirectory(Path.GetDirectoryName(BinPath));
        // A BIN of exactly the firmware size leaves no bytes for a resource zip.
        File.WriteAllBytes(BinPath, new byte[FirmwareSize]);
        package.MergeSettings(_drive);
        // 100 zero bytes after the firmware do not form a readable zip.
        File.WriteAllBytes(BinPath, new byte[FirmwareSize + 100]);
        package.MergeSettings(_drive);

        // None of the three merges threw or changed the settings, so the edit at index 1 survives.
        Assert.Equal(new[] { 0, 7, 0 }, package.Settings.MasterCombination);
    }

    [Fact]
    public void UserPresets_RoundTrip_AndSaveSettingsWritesTheSettings()
    {
        var package = NewPackage();

        package.PutUserPresets(new[] { new Profile { Name = "Mine", Editable = true } });
        Assert.Equal(new[] { "Mine" }, package.GetUserPresets().Select(p => p.Name));

        package.Settings.DefaultProfile = 4;
        package.SaveSettings();
        // SaveSettings is expected to write Settings.json under CBProDiskCreator in the temp
        // folder. It is read back with the same JsonSettings.Default options.
        var saved = JsonConvert.DeserializeObject<Settings>(
            File.ReadAllText(Path.Combine(Path.GetTempPath(), "CBProDiskCreator", "Settings.json")), JsonSettings.Default);
        Assert.Equal(4, saved.DefaultProfile);
    }

    CBProPackage NewPackage()
    {
        var package = new CBProPackage();
        package.NameRenderer = _renderer;
        package.Load();
        return package;
    }

    void Write(CBProPackage package)
    {
        // As the wizard and the unattended command do: the folder first, then the package.
        Directory.CreateDirectory(Path.GetDirectoryName(BinPath));
        package.WriteToDrive(_drive);
    }

    /// <summary>
    /// The entries of the nested !langspec.zip, checking on the way that the BIN is the firmware
    /// followed by a resource zip that holds the langspec only as that zip.
    /// </summary>
    IEnumerable<string> LangSpecEntries()
    {
        byte[] firmware;
        ZipFile resources;
        // UnpackBin splits the BIN into the firmware bytes and the resource zip. The using below
        // disposes the zip.
        CBProPackage.UnpackBin(File.ReadAllBytes(BinPath), out firmware, out resources);
        Assert.Equal(FirmwareSize, firmware.Length);
        using (resources)
        {
            // The outer zip must hold exactly one entry, the nested langspec zip.
            Assert.Equal(new[] { "!langspec.zip" }, resources.EntryFileNames);
            var stream = new MemoryStream();
            resources["!langspec.zip"].Extract(stream);
            // The stream is rewound after extraction so that ZipFile.Read starts at the zip's
            // first byte.
            stream.Position = 0;
            // Folders are dropped and names are sorted ordinally, so the comparisons don't depend
            // on entry order. ToList runs the query before both zips are disposed.
            using (var langSpec = ZipFile.Read(stream))
                return langSpec.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }
    }

    static void Run(string command, string arguments)
    {
        // Runs without a shell and blocks until the process ends.
        using (var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    /// <summary>
    /// Stands in for the WPF ProfileNameRenderer, which can't run here: a small bitmap with one
    /// lit pixel, and a record of what it was asked to render.
    /// </summary>
    class NameRecorder : IProfileNameRenderer
    {
        /// <summary>
        /// Each entry is the name and the one-based slot number joined by '#', in call order.
        /// </summary>
        public readonly List<string> Rendered = new List<string>();

        public void RenderName(string name, int slotNumber, out byte[] numberedBitmap, out byte[] unnumberedBitmap)
        {
            Rendered.Add(name + "#" + slotNumber);
            using (var bitmap = new Bitmap(16, 8, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                bitmap.SetPixel(2, 6, Color.White);
                bitmap.Save(stream, ImageFormat.Bmp);
                numberedBitmap = unnumberedBitmap = stream.ToArray();
            }
        }

        public bool DoesFit(string name)
        {
            return true;
        }

        public bool InvertYAxis { get; set; }
    }
}
