/*
 * Produces unique names by appending or incrementing a trailing "(n)" counter. Fix remembers every
 * name it returns, so a repeated name gets a numbered variant. The static methods keep no state;
 * they test the file system or a supplied collection instead. Each step either appends "
 * (startIndex)" when the name has no trailing counter, or replaces the digits of the trailing
 * "(n)" with n+1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace EVTARA.FIT.DotNetCommons
{
    public class DuplicateNameFixer
    {
        /// <summary>
        /// Holds every name Fix has returned; only the keys are used, compared case-sensitively.
        /// </summary>
        private Dictionary<string, object> _map = new Dictionary<string, object>();
        private int _startIndex = 1;

        public DuplicateNameFixer()
        {
        }

        public DuplicateNameFixer(int startIndex)
        {
            _startIndex = startIndex;
        }

        public string Fix(string name)
        {
            bool dummy;
            return Fix(name, out dummy);
        }

        public string Fix(string name, out bool nameChanged)
        {
            nameChanged = false;

            if (_map.ContainsKey(name))
            {
                nameChanged = true;
                // Matches only parenthesized digits at the very end, so "Report (2)" matches but
                // "Report (2) copy" does not.
                Regex r = new Regex(@"\([0-9]+\)$");
                var newName = name;
                var ms = r.Matches(newName);

                // A name that already ends in "(n)" gets no second suffix; the loop below
                // increments its counter instead, e.g. a repeated "Report (3)" becomes "Report
                // (4)".
                if (ms.Count == 0)
                {
                    newName += " (" + _startIndex + ")";
                }

                while (_map.ContainsKey(newName))
                {
                    ms = r.Matches(newName);
                    var sb = new StringBuilder(newName);
                    // Trace: "Report (9)" matches at index 7 with length 3, so the digits are
                    // Substring(8, 1) = "9", giving 10 and "Report (10)". Digits beyond int range
                    // make int.Parse throw.
                    var newIndex = int.Parse(newName.Substring(ms[0].Index + 1, ms[0].Length - 2)) + 1;
                    sb.Remove(ms[0].Index + 1, ms[0].Length - 2);
                    sb.Insert(ms[0].Index + 1, newIndex);
                    newName = sb.ToString();
                }

                name = newName;
            }

            // Recording the returned name makes a later identical request get the next number.
            _map[name] = name;
            return name;
        }

        public static string FixDirectory(string directory, int startIndex)
        {
            var directoryInfo = new DirectoryInfo(directory);
            var r = new Regex(@"\([0-9]+\)$");
            // The name is re-read on each pass, so the counter climbs from startIndex until a
            // directory with that path does not exist.
            while (directoryInfo.Exists)
            {
                string name = directoryInfo.Name;
                var ms = r.Matches(name);

                if (ms.Count == 0)
                {
                    name += string.Format(" ({0})", startIndex);
                }
                else
                {
                    var sb = new StringBuilder(name);
                    var newIndex = int.Parse(name.Substring(ms[0].Index + 1, ms[0].Length - 2)) + 1;
                    sb.Remove(ms[0].Index + 1, ms[0].Length - 2);
                    sb.Insert(ms[0].Index + 1, newIndex);
                    name = sb.ToString();
                }

                // The candidate stays in the same parent directory as the original.
                directoryInfo = new DirectoryInfo(Path.Combine(directoryInfo.Parent.FullName, name));
            }

            return directoryInfo.FullName;
        }

        public static string FixFile(string filePath, int startIndex)
        {
            var fileInfo = new FileInfo(filePath);
            var r = new Regex(@"\([0-9]+\)$");
            // The extension is taken once and re-added on each pass, so the counter goes before
            // it: "a.txt" becomes "a (1).txt".
            string ext = Path.GetExtension(filePath);
            while (fileInfo.Exists)
            {
                string name = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                var ms = r.Matches(name);

                if (ms.Count == 0)
                {
                    name += string.Format(" ({0})", startIndex);
                }
                else
                {
                    var sb = new StringBuilder(name);
                    var newIndex = int.Parse(name.Substring(ms[0].Index + 1, ms[0].Length - 2)) + 1;
                    sb.Remove(ms[0].Index + 1, ms[0].Length - 2);
                    sb.Insert(ms[0].Index + 1, newIndex);
                    name = sb.ToString();
                }

                fileInfo = new FileInfo(Path.Combine(fileInfo.DirectoryName, name + ext));
            }

            return fileInfo.FullName;
        }

        /// <summary>
        /// Does one renaming step with no existence check; "Report" with startIndex 0 gives "Report
        /// (0)".
        /// </summary>
        public static string FixSingleName(string name, int startIndex)
        {
            var r = new Regex(@"\([0-9]+\)$");
            var ms = r.Matches(name);

            if (ms.Count == 0)
            {
                name += string.Format(" ({0})", startIndex);
            }
            else
            {
                var sb = new StringBuilder(name);
                var newIndex = int.Parse(name.Substring(ms[0].Index + 1, ms[0].Length - 2)) + 1;
                sb.Remove(ms[0].Index + 1, ms[0].Length - 2);
                sb.Insert(ms[0].Index + 1, newIndex);
                name = sb.ToString();
            }

            return name;
        }

        public static string FixSingleName(string name, int startIndex, IEnumerable<string> existingNames)
        {
            // Re-enumerates existingNames on every pass until the candidate is absent.
            while (existingNames.Contains(name))
            {
                name = FixSingleName(name, startIndex);
            }

            return name;
        }
    }
}
