/*
 * Lists autostart entries asynchronously and enables or disables one entry, reporting the outcome
 * as an OperationResult.
 */
using ItpToolkit.Core.Models;

namespace ItpToolkit.Core.Abstractions;

public interface IAutoStartProvider
{
    Task<IReadOnlyList<AutoStartEntry>> GetAutoStartAsync(CancellationToken cancellationToken = default);
    Task<OperationResult> SetEnabledAsync(AutoStartEntry entry, bool enabled, CancellationToken cancellationToken = default);
}
