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

        var file = Directory.GetFiles(Directory.GetDirectories(_dataHome).Single()).Single();
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + ".txt", Path.GetFileName(file));
        var lines = File.ReadAllLines(file);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("[", lines[0]);
        Assert.EndsWith("  first", lines[0]);
        Assert.EndsWith("  second", lines[1]);
    }

    [Fact]
    public void TryDeleteOlderLogs_KeepsTheNewestBesideTodaysLog()
    {
        var logger = new FailSafeLogger();
        logger.Log("today");
        var folder = Directory.GetDirectories(_dataHome).Single();
        for (int day = 1; day <= 4; day++)
        {
            var old = Path.Combine(folder, "old" + day + ".txt");
            File.WriteAllText(old, "");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-day));
        }

        logger.TryDeleteOlderLogs(2);

        var kept = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { DateTime.Now.ToString("yyyyMMdd") + ".txt", "old1.txt", "old2.txt" }, kept);
    }
}
