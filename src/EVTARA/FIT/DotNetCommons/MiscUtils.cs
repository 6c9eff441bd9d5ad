/*
 * Static helpers for emptying or deleting folders, culture-independent number text and
 * null-tolerant string handling.
 */
using System.Globalization;
using System.IO;

namespace EVTARA.FIT.DotNetCommons
{
    public static class MiscUtils
    {
        /// <summary>
        /// Deletes every file and folder inside the directory; the directory itself stays.
        /// </summary>
        public static void ClearDirectoryContents(string directory)
        {
            // Only the direct files and subfolders are listed. Each subfolder is deleted
            // recursively with its contents, so the folder itself remains.
            var directoryInfo = new DirectoryInfo(directory);
            foreach (var file in directoryInfo.GetFiles())
                file.Delete();
            foreach (var subDirectory in directoryInfo.GetDirectories())
                subDirectory.Delete(true);
        }

        public static void DeleteDirectory(string directory)
        {
            // Removes the folder together with all its contents, unlike ClearDirectoryContents,
            // which keeps the folder.
            Directory.Delete(directory, true);
        }

        public static string ToInvariantString(int value)
        {
            // The text does not vary with the current culture's number formatting.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Null gives an empty string.
        /// </summary>
        public static string TryToString(object value)
        {
            return value == null ? "" : value.ToString();
        }
    }
}
