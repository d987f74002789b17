/*
 * Lists services by parsing the output of `service --status-all`, taking each display name from
 * the Short-Description line of its /etc/init.d script when one exists. The exit status is
 * ignored, and only lines that match the pattern count.
 */
using System.Text.RegularExpressions;
using ItpToolkit.Core.Models;
using ItpToolkit.Platform.Internal;

namespace ItpToolkit.Platform.Services;

/// <summary>
/// Usługi systemu według `service --status-all`.
/// </summary>
public sealed class ServiceManager
{
    private const string DescriptionKey = "Short-Description:";
    /// <summary>
    /// Group 1 is the status sign inside the brackets and group 2 is the service name; Multiline
    /// makes ^ match at every line.
    /// </summary>
    private static readonly Regex StatusLine = new(@"^\s*\[\s*([+?-])\s*\]\s+(\S+)", RegexOptions.Multiline);

    public async Task<IReadOnlyList<ServiceInfo>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var (_, output, error) = await CommandRunner.RunAsync("service", new[] { "--status-all" }, cancellationToken).ConfigureAwait(false);
        // "[ ? ]" lines come on standard error
        return StatusLine.Matches(output + "\n" + error).Select(m => new ServiceInfo
        {
            Name = m.Groups[2].Value,
            DisplayName = ShortDescription(m.Groups[2].Value) ?? m.Groups[2].Value,
            State = m.Groups[1].Value switch { "+" => "Running", "-" => "Stopped", _ => "Unknown" },
        }).ToList();
    }

    /// <summary>
    /// Returns the trimmed text after the key on the first line that contains it, so "#
    /// Short-Description: Example daemon" gives "Example daemon"; it returns null when there is no
    /// script or no such line.
    /// </summary>
    private static string? ShortDescription(string name)
    {
        string script = Path.Combine("/etc/init.d", name);
        if (!File.Exists(script)) return null;
        string? line = File.ReadLines(script).FirstOrDefault(l => l.Contains(DescriptionKey));
        return line?[(line.IndexOf(DescriptionKey) + DescriptionKey.Length)..].Trim();
    }
}
