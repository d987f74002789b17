/*
 * Checks that CpuPercent is zero on a first call and positive for this process after it uses CPU
 * time.
 */
using ItpToolkit.Platform.Processes;

namespace ItpToolkit.Tests;

public class ProcessInfoProviderTests
{
    [Fact]
    public async Task BusyThreadShowsCpuOnTheSecondCall()
    {
        var provider = new ProcessInfoProvider();
        var first = await provider.GetProcessesAsync();
        Assert.All(first, p => Assert.Equal(0, p.CpuPercent));

        var until = DateTime.UtcNow.AddMilliseconds(500);
        // Spins for 500 ms in this process, so its processor time grows between the two calls.
        var busy = new Thread(() => { while (DateTime.UtcNow < until) { } });
        busy.Start();
        busy.Join();

        var second = await provider.GetProcessesAsync();
        Assert.True(second.Single(p => p.Id == Environment.ProcessId).CpuPercent > 0);
    }
}
