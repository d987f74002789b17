/*
 * Asynchronously produces one CrashInfo record, and the call can be cancelled through the token.
 */
using ItpToolkit.Core.Models;

namespace ItpToolkit.Core.Abstractions;

public interface ICrashDumpProvider
{
    Task<CrashInfo> GetCrashInfoAsync(CancellationToken cancellationToken = default);
}
