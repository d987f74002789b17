using ItpToolkit.Core.Models;
using ItpToolkit.Platform.Internal;

// Usage: SurfaceTest DEVICE BLOCKS — reads BLOCKS blocks of 1 MiB from the start of DEVICE.
if (args.Length != 2 || !int.TryParse(args[1], out int blocks))
{
    Console.Error.WriteLine("usage: SurfaceTest DEVICE BLOCKS");
    return 1;
}
await new DiskDiagnostics().RunSurfaceReadTestAsync(args[0], blocks, new ConsoleProgress());
return 0;

/// <summary>
/// Prints each report at once, in order; Progress&lt;T&gt; would post them to the thread pool.
/// </summary>
sealed class ConsoleProgress : IProgress<SurfaceTestProgress>
{
    public void Report(SurfaceTestProgress value) =>
        Console.WriteLine($"block {value.CompletedBlocks}/{value.TotalBlocks}, bad blocks: {value.BadBlocks}");
}
