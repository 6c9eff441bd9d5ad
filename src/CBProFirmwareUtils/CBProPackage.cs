/*
 * Builds a firmware BIN image for a drive from resources embedded in the assembly. It also keeps
 * device settings and user presets as JSON files in a folder under the temp directory. Load must
 * run first: it opens the embedded resource zip, reads the default settings from the nested
 * langspec archive and loads the embedded presets, and MergeSettings, SaveSettings and
 * WriteToDrive all work on the settings it creates. WriteToDrive extracts the resources to disk,
 * writes the settings and profile-name bitmaps into the langspec folder, rezips it, and appends
 * the whole resource tree to the firmware bytes through PackBin. UnpackBin splits a BIN back into
 * those two parts, which lets MergeSettings recover settings from a BIN already on the drive.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

using Ionic.Zip;
using Ionic.Zlib;

using Iconator;
using Newtonsoft.Json;

namespace CBProFirmwareUtils
{
    public class CBProPackage
    {
        public CBProPackage()
        {
            _appDataDir = Path.Combine(Path.GetTempPath(), "CBProDiskCreator");
            _resourcesDir = Path.Combine(_appDataDir, "Resources");

            _prevSettingsPath = Path.Combine(_appDataDir, "Settings.json");
            // Path inside the extracted resources; it exists only after WriteToDrive has extracted
            // both the outer zip and the inner !langspec.zip, whose contents sit in a second
            // nested !langspec folder.
            _curSettingsPath = Path.Combine(_resourcesDir, @"!langspec\!langspec\settings.jsonx");
            _userPresetsPath = Path.Combine(_appDataDir, "UserPresets.json");

            // Fields missing from the JSON keep the FirmwareInfo constructor defaults, because the
            // shared settings skip null values and the contract resolver lets Json.NET fill the
            // private setters.
            _firmwareInfo = JsonConvert.DeserializeObject<FirmwareInfo>(Properties.Resources.FirmwareInfo, JsonSettings.Default);
        }

        public void Load()
        {
            // Cleared first so that if a later step throws, Settings reads as null rather than
            // keeping values from an earlier load.
            _settings = null;

            Directory.CreateDirectory(_appDataDir);

            // set up embedded resources
            IsLegacy = _firmwareInfo.Version < new Version(1, 2);
            // The opened zip is kept in a field because WriteToDrive extracts it later.
            _resourcesZip = ZipFile.Read(new MemoryStream(Properties.Resources.CBProResources));
            _settings = LoadSettings(_resourcesZip);

            // load embedded presets
            var profileCollection = JsonConvert.DeserializeObject<ProfileCollection>(Properties.Resources.PresetProfiles, JsonSettings.Default);
            _embeddedPresets = new ReadOnlyCollection<Profile>(profileCollection.Profiles);
        }

        /// <summary>
        /// Overlays settings found in a BIN already on the drive onto the current ones, and
        /// requires Load first. Any failure to read, split or parse the file is swallowed. A
        /// missing file, or one no longer than FirmwareSize and so without a zip, leaves the
        /// settings unchanged.
        /// </summary>
        public void MergeSettings(DriveInfo drive)
        {
            // load previous settings from bin file
            Settings prevSettings = null;
            try
            {
                string binFile = Path.Combine(drive.RootDirectory.FullName, "Zalronex", "CBPRO.BIN");
                if (File.Exists(binFile))
                {
                    byte[] firmwareBytes;
                    ZipFile zipFolder;

                    CBProPackage.UnpackBin(File.ReadAllBytes(binFile), out firmwareBytes, out zipFolder);
                    if (zipFolder != null)
                        prevSettings = LoadSettings(zipFolder);
                }
            }
            catch { }

            if (prevSettings != null)
                _settings.CopyFrom(prevSettings);
        }

        public void SaveSettings()
        {
            File.WriteAllText(_prevSettingsPath, JsonConvert.SerializeObject(_settings, Formatting.Indented, JsonSettings.Default));
        }



        /// <summary>
        /// Set by Load: firmware version 1.1 gives true, 1.2 gives false, and the 0.0 default used
        /// when the JSON has no version gives true.
        /// </summary>
        public bool IsLegacy { get; private set; }

        public Settings Settings { get { return _settings; } }

        public FirmwareInfo FirmwareInfo { get { return _firmwareInfo; } }

        public ReadOnlyCollection<Profile> EmbeddedPresets { get { return _embeddedPresets; } }

        /// <summary>
        /// Reads the file again on every call; with no file yet, the result is empty rather than
        /// null.
        /// </summary>
        public IEnumerable<Profile> GetUserPresets()
        {
            if (File.Exists(_userPresetsPath))
                return JsonConvert.DeserializeObject<ProfileCollection>(File.ReadAllText(_userPresetsPath), JsonSettings.Default).Profiles;
            else
                return Enumerable.Empty<Profile>();
        }

        /// <summary>
        /// Replaces the whole user presets file with the given list. The new collection's schema
        /// and firmware version are null, so the shared JSON settings leave them out.
        /// </summary>
        public void PutUserPresets(IEnumerable<Profile> userPresets)
        {
            var profileCollection = new ProfileCollection();
            profileCollection.Profiles.AddRange(userPresets);
            string json = JsonConvert.SerializeObject(profileCollection, Formatting.Indented, JsonSettings.Default);
            File.WriteAllText(_userPresetsPath, json);
        }



        /// <summary>
        /// Must be set before WriteToDrive, which calls it once for each profile it renders.
        /// </summary>
        public IProfileNameRenderer NameRenderer { get; set; }

        /// <summary>
        /// Requires Load and NameRenderer. Clearing the resources folder first keeps files from an
        /// earlier run out of the packed BIN.
        /// </summary>
        public void WriteToDrive(DriveInfo drive)
        {
            // reset resources directory
            if (Directory.Exists(_resourcesDir))
                MiscUtils.ClearDirectoryContents(_resourcesDir);
            _resourcesZip.ExtractAll(_resourcesDir);

            // set up langspec
            string strLangSpec = Path.Combine(_resourcesDir, "!langspec.zip");
            string strLangSpecDir = Path.Combine(_resourcesDir, @"!langspec");
            // The nested archive is expanded next to itself so its files can be changed, then
            // rebuilt below under the same name.
            using (var zipLangSpec = ZipFile.Read(strLangSpec))
                zipLangSpec.ExtractAll(strLangSpecDir);

            // resave settings 
            File.WriteAllText(_curSettingsPath, JsonConvert.SerializeObject(_settings, Formatting.None, JsonSettings.Default));
            // The settings go into the langspec folder in compact form for the BIN, and in
            // indented form into the copy in the temp folder.
            File.WriteAllText(_prevSettingsPath, JsonConvert.SerializeObject(_settings, Formatting.Indented, JsonSettings.Default));

            // render custom profile names
            for (int i = 0; i < Math.Min(_settings.Profiles.Count, 8); ++i)
            {
                // Only the first eight profiles get a bitmap. The file number comes from
                // SlotIndex, not from the list position: SlotIndex 2 gives slotNumber 3 and
                // custom3.bmp.
                var prof = _settings.Profiles[i];
                int slotNumber = prof.SlotIndex + 1;

                byte[] numberedBitmap, unnumberedBitmap;
                NameRenderer.RenderName(prof.Name, slotNumber, out numberedBitmap, out unnumberedBitmap);

                string strBmp = Path.Combine(strLangSpecDir, "!langspec", "custom" + slotNumber + ".bmp");
                // Only the unnumbered bitmap is written. AutoCropImage then replaces the same file
                // with its cropped result.
                File.WriteAllBytes(strBmp, unnumberedBitmap);
                CBProImageCropper.AutoCropImage(strBmp, strBmp);
            }

            // rezip langspec 
            using (var zipLangSpec = new ZipFile())
            {
                // do not compress anything in here since the BIN file that we're putting is already compressed
                zipLangSpec.CompressionLevel = CompressionLevel.None;
                zipLangSpec.CompressionMethod = CompressionMethod.None;

                // Adding the folder at "." keeps the entries under !langspec/, which is where
                // LoadSettings looks for settings.jsonx.
                zipLangSpec.AddDirectory(strLangSpecDir, ".");
                zipLangSpec.Save(strLangSpec);
            }
            // The extracted folder is removed so that PackBin packs only the rebuilt zip and not
            // its files a second time.
            MiscUtils.DeleteDirectory(strLangSpecDir);

            // write bin file
            string binFile = Path.Combine(drive.RootDirectory.FullName, "Zalronex", "CBPRO.BIN");
            CBProPackage.PackBin(Properties.Resources.Firmware, _resourcesDir, binFile);
        }



        /// <summary>
        /// Goes two archives deep: the outer zip's !langspec.zip entry is extracted into memory and
        /// opened as a zip, and its !langspec/settings.jsonx entry is parsed as JSON. Throws if
        /// either entry is missing.
        /// </summary>
        public static Settings LoadSettings(ZipFile zipFolder)
        {
            var strm = new MemoryStream();
            zipFolder["!langspec.zip"].Extract(strm);
            // Rewinds after extracting, since the reads that follow start at the stream's current
            // position.
            strm.Position = 0;

            var jsonxEntry = ZipFile.Read(strm)["!langspec/settings.jsonx"];
            strm = new MemoryStream();
            jsonxEntry.Extract(strm);
            strm.Position = 0;

            return JsonConvert.DeserializeObject<Settings>(new StreamReader(strm).ReadToEnd(), JsonSettings.Default);
        }

        /// <summary>
        /// Writes the firmware bytes followed directly by an uncompressed zip of the resource
        /// folder. UnpackBin splits at FirmwareSize, so firmwareBytes must be exactly that long for
        /// the result to read back.
        /// </summary>
        public static void PackBin(byte[] firmwareBytes, string srcResourceDir, string destBinFile)
        {
            var strmBin = new MemoryStream();
            strmBin.Write(firmwareBytes, 0, firmwareBytes.Length);

            var strmResourceZip = new MemoryStream();

            var zipFolder = new ZipFile
            {
                // store files in zip uncompressed since the BIN as a whole will already be compressed
                CompressionLevel = CompressionLevel.None,
                CompressionMethod = CompressionMethod.None,
            };
            // Takes every file except *.bin files, recursing into subfolders, with paths relative
            // to the zip root.
            zipFolder.AddSelectedFiles("name != *.bin", srcResourceDir, ".", true);
            zipFolder.Save(strmResourceZip);
            strmResourceZip.Position = 0;

            // concatenates the Resources zip to the firmware
            strmResourceZip.CopyTo(strmBin);

            File.WriteAllBytes(destBinFile, strmBin.ToArray());
        }

        /// <summary>
        /// Splits a BIN at the fixed firmware length. For a file FirmwareSize + 2000 bytes long,
        /// the first FirmwareSize bytes become firmwareBytes and the last 2000 are opened as a zip.
        /// A file of FirmwareSize bytes or fewer is treated as all firmware, and zipFolder is null.
        /// </summary>
        public static void UnpackBin(byte[] binBytes, out byte[] firmwareBytes, out ZipFile zipFolder)
        {
            if (binBytes.Length > FirmwareSize)
            {
                firmwareBytes = new byte[FirmwareSize];
                Array.Copy(binBytes, firmwareBytes, FirmwareSize);

                var zipBytes = new byte[binBytes.Length - FirmwareSize];
                Array.Copy(binBytes, FirmwareSize, zipBytes, 0, zipBytes.Length);

                zipFolder = ZipFile.Read(new MemoryStream(zipBytes));
            }
            else
            {
                // Cloned so the caller can change firmwareBytes without touching binBytes.
                firmwareBytes = (byte[])binBytes.Clone();
                zipFolder = null;
            }
        }



        /// <summary>
        /// Byte length of the firmware part of a BIN; both the split in UnpackBin and the layout
        /// PackBin produces depend on it.
        /// </summary>
        private const int FirmwareSize = 524304;

        private string _appDataDir;
        private string _resourcesDir;

        private string _curSettingsPath;
        private string _prevSettingsPath;

        private string _userPresetsPath;

        private ZipFile _resourcesZip;

        private Settings _settings;
        private FirmwareInfo _firmwareInfo;
        private ReadOnlyCollection<Profile> _embeddedPresets;
    }

    /// <summary>
    /// Description of the embedded firmware. Json.NET fills the private setters through
    /// JsonDotNetContractResolver, and the constructor values serve as defaults for fields the JSON
    /// omits; the two Max counts default to 0.
    /// </summary>
    public class FirmwareInfo
    {
        public FirmwareInfo()
        {
            Version = new Version(0, 0);
            SupportedLanguages = new ReadOnlyCollection<string>(new[] { "en" });
            BuiltInProfileNames = new ReadOnlyCollection<string>(new[] { "" });
            BuiltInProfileNames_Translated = new ReadOnlyCollection<string>(new[] { "" });
        }

        public Version Version { get; private set; }
        public ReadOnlyCollection<string> SupportedLanguages { get; private set; }
        public ReadOnlyCollection<string> BuiltInProfileNames { get; private set; }
        public ReadOnlyCollection<string> BuiltInProfileNames_Translated { get; private set; }
        public int MaxCustomProfileCount { get; private set; }
        public int MaxCustomProfileNameByteCount { get; private set; }
    }
}
