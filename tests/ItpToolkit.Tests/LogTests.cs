/*
 * Checks that Log.Error writes both the message and the exception text to the day's log file.
 */
using ItpToolkit.Core.Diagnostics;

namespace ItpToolkit.Tests;

public class LogTests
{
    [Fact]
    public void ErrorWithExceptionLandsInTodaysFile()
    {
        string marker = Guid.NewGuid().ToString("N");
        Log.Error("failed " + marker, new InvalidOperationException("inner " + marker));

        // The expected location is LocalApplicationData/ItpToolkit/logs/itp-yyyyMMdd.log, dated by
        // local time; a unique marker tells this entry apart from others.
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ItpToolkit", "logs", $"itp-{DateTime.Now:yyyyMMdd}.log");
        string text = File.ReadAllText(path);
        Assert.Contains("[ERROR] failed " + marker, text);
        Assert.Contains("System.InvalidOperationException: inner " + marker, text);
    }
}
