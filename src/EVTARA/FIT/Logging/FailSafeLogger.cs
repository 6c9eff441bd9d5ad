using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.IO;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Logs warnings, errors, and other status messages to a local file
    /// </summary>
    /// <remarks>
    /// The file path will be C:\Users\[UserName]\AppData\Local\[AppName]\YyyyMmDd.txt
    /// </remarks>
    public class FailSafeLogger
    {
        /// <summary>
        /// Initializes a new instance of the FailSafeLogger class
        /// </summary>
        public FailSafeLogger()
        {
            // Generate log name
            _folder = GetSafeFolder();
            _filePath = GetSafeFileName(_folder);
            _startTime = Process.GetCurrentProcess().StartTime;
        }

        /// <summary>
        /// Appends a time-stamped message to the log file
        /// </summary>
        public void Log(string message)
        {
            // Log for real
            try
            {
                // Each entry shows wall time and time since process start.
                message = string.Format("[{0}] {1}  {2}", DateTime.Now, DateTime.Now - _startTime, message);
                using (var stream = File.AppendText(_filePath))
                {
                    stream.WriteLine(message);
                }
            }
            catch
            {
                // There is really no recourse in the case of a log failure
            }
        }

        /// <summary>
        /// Attempts to delete log files if there are more than the specified limit
        /// </summary>
        /// <param name="maxFilesToKeep"></param>
        public void TryDeleteOlderLogs(int maxFilesToKeep)
        {
            try
            {
                if (!string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
                {
                    // Only daily logs (YyyyMmDd.txt, or YyyyMmDd_N.txt) count and are deleted; other
                    // files in the folder stay.
                    var files = Directory.GetFiles(_folder).Where(s => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(s), @"^\d{8}(_\d)?\.txt$")).ToArray();
                    if (files.Length > maxFilesToKeep)
                    {
                        // The current log file is excluded, then files are sorted newest first,
                        // and those after the first maxFilesToKeep are deleted.
                        var deletable = files.Where(s => s != _filePath).Select(s => new FileInfo(s)).OrderByDescending(f => f.LastWriteTime).ToList();
                        for (int i = maxFilesToKeep; i < deletable.Count; ++i)
                        {
                            try
                            {
                                deletable[i].Delete();
                            }
                            catch (Exception ex)
                            {
                                Log("Error deleting older log: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #region Private Methods

        private static string GetSafeFolder()
        {
            try
            {
                // Put it in the AppData folder, too!!
                var procName = Process.GetCurrentProcess().ProcessName;
                if (!string.IsNullOrEmpty(procName))
                {
                    // This hack is to handle when the dev environment is running in the IDE
                    procName = procName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).First();

                    // Strip invalid characters from folder name
                    var escInvalidChars = System.Text.RegularExpressions.Regex.Escape(
                        new string(Path.GetInvalidFileNameChars()));
                    // Each run of invalid file name characters becomes one underscore.
                    var pattern = String.Format("[{0}]+", escInvalidChars);
                    procName = System.Text.RegularExpressions.Regex.Replace(procName, pattern, "_");
                }
                else
                {
                    procName = "FailSafeLogger";
                }

                var result = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    procName);
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
                return result;
            }
            catch
            {
                // On null, GetSafeFileName also returns null and Log swallows its failures, so
                // logging quietly does nothing.
                return null;
            }
        }

        /// <summary>
        /// Looks for a unique text file for today's log
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private static string GetSafeFileName(string folder)
        {
            if (!string.IsNullOrEmpty(folder))
            {
                DateTime now = DateTime.Now;
                // File name is the current date
                string dateFileName = string.Format("{0:D4}{1:D2}{2:D2}", now.Year, now.Month, now.Day);
                string dateFilePath = Path.Combine(folder, dateFileName);
                string fullFileNameTest = dateFilePath + ".txt";
                var locked = IsFileLocked(fullFileNameTest);

                // Search for a unique name, or give up
                int fileIndex = 0;
                // When today's file is locked, up to five suffixed names (_0 to _4) are tried
                // before giving up with null.
                while (locked && fileIndex < 5)
                {
                    fullFileNameTest = dateFilePath + "_" + fileIndex.ToString() + ".txt";
                    fileIndex++;
                    locked = IsFileLocked(fullFileNameTest);
                }

                // Return if unlocked, or return null
                if (!locked)
                {
                    return fullFileNameTest;
                }
            }
            return null;
        }

        private static bool IsFileLocked(string file)
        {
            if (file == null || !File.Exists(file))
            {
                return false;
            }

            FileStream stream = null;
            try
            {
                // Opening with FileShare.None fails when another process holds the file, and that
                // is taken as locked.
                stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        #endregion

        #region Members
        private string _folder;
        private string _filePath;
        private DateTime _startTime;
        #endregion
    }
}
