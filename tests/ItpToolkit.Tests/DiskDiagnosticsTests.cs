/*
 * Tests DiskDiagnostics: SMART mapping against the smartctl found first on PATH, the error for an
 * unknown device, and the read test's stop at the end of a file and its handling of cancellation.
 */
using ItpToolkit.Core.Models;
using ItpToolkit.Platform.Internal;

namespace ItpToolkit.Tests;

// SMART tests need stubs/ first on PATH, as the README's test command puts it.
public class DiskDiagnosticsTests
{
    /// <summary>
    /// Records reports synchronously in call order, so every report is present once the awaited
    /// call returns.
    /// </summary>
    private sealed class ListProgress : IProgress<SurfaceTestProgress>
    {
        public List<SurfaceTestProgress> Reports { get; } = new();
        public void Report(SurfaceTestProgress value) => Reports.Add(value);
    }

    [Fact]
    public async Task ReadSmartMapsTheStandInDisk()
    {
        // Picks the first /sys/block entry that has a device directory, the same filter
        // PhysicalDisks uses.
        string name = Path.GetFileName(Directory.GetDirectories("/sys/block").First(d => Directory.Exists(Path.Combine(d, "device"))));
        SmartInfo smart = await new DiskDiagnostics().ReadSmartAsync(@"\\.\" + name);

        Assert.Equal("Stand-in ATA Disk", smart.Model);
        Assert.Equal("STANDIN-" + name, smart.SerialNumber);
        // Caution with no failed attribute follows from the raw reallocated count of 8 on
        // attribute 5, which is checked at the end.
        Assert.Equal(SmartHealth.Caution, smart.Health);
        Assert.Equal(36, smart.TemperatureCelsius);
        Assert.Equal(2811, smart.PowerOnHours);
        Assert.Null(smart.PercentageUsed);
        Assert.NotNull(smart.Attributes);
        Assert.True(smart.Attributes.Single(a => a.Id == 1).IsCritical);
        Assert.False(smart.Attributes.Single(a => a.Id == 9).IsCritical);
        Assert.All(smart.Attributes, a => Assert.False(a.Failed));
        Assert.Equal("8", smart.Attributes.Single(a => a.Id == 5).RawText);
    }

    [Fact]
    public async Task ReadSmartOfMissingDeviceThrows()
    {
        // The \\.\ prefix is mapped, so the message names /dev/no-such-disk.
        var e = await Assert.ThrowsAsync<IOException>(() => new DiskDiagnostics().ReadSmartAsync(@"\\.\no-such-disk"));
        Assert.Contains("/dev/no-such-disk", e.Message);
    }

    [Fact]
    public async Task SurfaceTestStopsAtTheEndOfTheDevice()
    {
        string path = Path.GetTempFileName();
        // 2.5 MiB of zeros gives two full blocks and a half block, hence three reports although
        // five were requested.
        File.WriteAllBytes(path, new byte[5 * 512 * 1024]);
        var progress = new ListProgress();
        await new DiskDiagnostics().RunSurfaceReadTestAsync(path, 5, progress);
        File.Delete(path);

        Assert.Equal(new[] { 1, 2, 3 }, progress.Reports.Select(p => p.CompletedBlocks));
        Assert.All(progress.Reports, p => Assert.Equal((5, 0), (p.TotalBlocks, p.BadBlocks)));
    }

    [Fact]
    public async Task CancelledSurfaceTestThrows()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[1024 * 1024]);
        using var cts = new CancellationTokenSource();
        // The token is cancelled before the call, so no block is read.
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new DiskDiagnostics().RunSurfaceReadTestAsync(path, 1, null, cts.Token));
        File.Delete(path);
    }
}
