/*
 * Init-only record of one connection with local and remote endpoints, state and owning process.
 * Ports and process id default to 0, and strings default to empty.
 */
namespace ItpToolkit.Core.Models;

public sealed class ConnectionInfo
{
    public string Protocol { get; init; } = string.Empty;
    public string LocalAddress { get; init; } = string.Empty;
    public int LocalPort { get; init; }
    public string RemoteAddress { get; init; } = string.Empty;
    public int RemotePort { get; init; }
    public string State { get; init; } = string.Empty;
    public int ProcessId { get; init; }
    public string ProcessName { get; init; } = string.Empty;
}
