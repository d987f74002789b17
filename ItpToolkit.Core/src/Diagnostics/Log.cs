/*
 * Appends timestamped lines tagged with a level, and Info, Warn and Error all funnel into the one
 * Write method. Write holds a single lock while it creates the folder, rotates an oversized file
 * and appends, so lines written by concurrent threads of this process do not interleave. Every
 * failure, including a failed append, is swallowed, so a logging call never throws to its caller.
 */
namespace ItpToolkit.Core.Diagnostics;

/// <summary>
/// Dziennik zdarzeń zapisywany do pliku w %LocalAppData%\ItpToolkit\logs,
/// jeden plik na dzień.
/// </summary>
public static class Log
{
    private static readonly object Sync = new();
    private static readonly string LogDirectory =
        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ItpToolkit", "logs");

    public static void Info(string message) => Write("INFO", message, null);
    public static void Warn(string message) => Write("WARN", message, null);
    public static void Error(string message, Exception? exception = null) => Write("ERROR", message, exception);

    private static void Write(string level, string message, Exception? exception)
    {
        try
        {
            lock (Sync)
            {
                System.IO.Directory.CreateDirectory(LogDirectory);
                var path = System.IO.Path.Combine(LogDirectory, $"itp-{DateTime.Now:yyyyMMdd}.log");
                // Rotacja przy >5 MB — jeden dzień nie powinien rosnąć bez ograniczeń.
                try
                {
                    var fi = new System.IO.FileInfo(path);
                    // Once the day's file passes 5 MB it is renamed to .old, replacing any earlier
                    // .old, and the append starts a new file. Each step sits in its own try, so a
                    // failed rename still lets the line be written.
                    if (fi.Exists && fi.Length > 5 * 1024 * 1024)
                    {
                        var old = path + ".old";
                        try { if (System.IO.File.Exists(old)) System.IO.File.Delete(old); } catch { }
                        try { System.IO.File.Move(path, old); } catch { }
                    }
                }
                catch { }
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
                // The exception text goes on the lines after the message and shares its timestamp
                // and level.
                if (exception is not null) line += Environment.NewLine + exception;
                System.IO.File.AppendAllText(path, line + Environment.NewLine);
            }
        }
        catch
        {
            // zapis dziennika jest celowo best-effort – nie przerywaj działania narzędzia
        }
    }
}
