/*
 * Computes disk usage for a path and can stream each DiskUsageEntry to an optional progress sink.
 */
using ItpToolkit.Core.Models;

namespace ItpToolkit.Core.Abstractions;

public interface IDiskUsageProvider
{
    Task<DiskUsageResult> GetUsageAsync(string path, IProgress<DiskUsageEntry>? progress = null, CancellationToken cancellationToken = default);
}
