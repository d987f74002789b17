/*
 * Runs the agent's collector on the host and checks its JSON against the machine: total memory,
 * this process, the root volume, one listed service, and matching disk and SMART counts.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using ItpToolkit.Agent;

namespace ItpToolkit.Tests;

public class AgentTests
{
    [Fact]
    public async Task SnapshotDescribesThisMachine()
    {
        using var doc = JsonDocument.Parse(await new MetricsCollector().CollectAsync(CancellationToken.None));
        JsonElement root = doc.RootElement;

        string memTotal = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
        // MemTotal is in kB, so the expected byte count is that number times 1024.
        Assert.Equal(ulong.Parse(Regex.Match(memTotal, @"\d+").Value) * 1024, root.GetProperty("ramTotal").GetUInt64());
        Assert.Contains(root.GetProperty("processes").EnumerateArray(), p => p.GetProperty("id").GetInt32() == Environment.ProcessId);
        Assert.Contains(root.GetProperty("volumes").EnumerateArray(), v => v.GetProperty("name").GetString() == "/");

        using var service = Process.Start(new ProcessStartInfo("sh", new[] { "-c", "service --status-all 2>&1" }) { RedirectStandardOutput = true })!;
        // Standard error is merged into standard output because some status lines go there; the
        // first name after a closing bracket must appear among the services.
        string firstName = Regex.Match(service.StandardOutput.ReadToEnd(), @"\]\s+(\S+)").Groups[1].Value;
        Assert.Contains(root.GetProperty("services").EnumerateArray(), s => s.GetProperty("name").GetString() == firstName);

        int disks = root.GetProperty("disks").GetArrayLength();
        Assert.True(disks > 0);
        // One SMART entry is expected per disk.
        Assert.Equal(disks, root.GetProperty("smart").GetArrayLength());
    }
}
