/*
 * Reads SMART data for a device id, and runs a cancellable surface read test over blockCount
 * blocks that can report progress.
 */
using ItpToolkit.Core.Models;

namespace ItpToolkit.Core.Abstractions;

public interface IDiskDiagnostics
{
    Task<SmartInfo> ReadSmartAsync(string deviceId, CancellationToken cancellationToken = default);
    Task RunSurfaceReadTestAsync(string deviceId, int blockCount, IProgress<SurfaceTestProgress>? progress, CancellationToken cancellationToken = default);
}
