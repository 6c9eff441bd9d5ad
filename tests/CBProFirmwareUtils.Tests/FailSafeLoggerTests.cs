/*
 * Tests the logger's daily files. Two Log calls must append two lines to one file named after
 * today's date. TryDeleteOlderLogs must keep the given number of older daily logs besides today's
 * and leave other files alone. Each test points XDG_DATA_HOME at its own temp folder before
 * creating the logger.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Logging;
using Xunit;

/// <summary>
/// Under Mono the logger's LocalApplicationData folder follows XDG_DATA_HOME, pointed here at a
/// temp folder of each test's own.
/// </summary>
public class FailSafeLoggerTests : IDisposable
{
    readonly string _dataHome = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));

    public FailSafeLoggerTests()
    {
        Directory.CreateDirectory(_dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
    }

    public void Dispose()
    {
        Directory.Delete(_dataHome, true);
    }

    [Fact]
    public void Log_AppendsTimeStampedLinesToTodaysFile()
    {
        var logger = new FailSafeLogger();

        logger.Log("first");
        logger.Log("second");

        // The logger must create exactly one subfolder holding exactly one file.
        var file = Directory.GetFiles(Directory.GetDirectories(_dataHome).Single()).Single();
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + ".txt", Path.GetFileName(file));
        var lines = File.ReadAllLines(file);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("[", lines[0]);
        // Each line starts with '[' and ends with two spaces and the message.
        Assert.EndsWith("  first", lines[0]);
        Assert.EndsWith("  second", lines[1]);
    }

    [Fact]
    public void TryDeleteOlderLogs_KeepsTheNewestBesideTodaysLog_AndOtherFiles()
    {
        var logger = new FailSafeLogger();
        logger.Log("today");
        var folder = Directory.GetDirectories(_dataHome).Single();
        for (int day = 1; day <= 4; day++)
        {
            // A day's log and a file of some other kind, both as old as that day.
            foreach (var name in new[] { DateTime.Now.AddDays(-day).ToString("yyyyMMdd") + ".txt", "other" + day + ".txt" })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
                File.SetLastWriteTime(Path.Combine(folder, name), DateTime.Now.AddDays(-day));
            }
        }

        // Logs go back 1 to 4 days. Keeping 2 leaves the logs from 1 and 2 days back beside
        // today's and deletes the older two. All four other files stay.
        logger.TryDeleteOlderLogs(2);

        var kept = Directory.GetFiles(folder).Select(Path.GetFileName).Where(n => !n.StartsWith("other")).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { -2, -1, 0 }.Select(d => DateTime.Now.AddDays(d).ToString("yyyyMMdd") + ".txt"), kept);
        Assert.Equal(4, Directory.GetFiles(folder, "other*").Length);
    }
}
