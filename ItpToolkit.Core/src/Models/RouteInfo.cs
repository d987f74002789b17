/*
 * Init-only record of one routing-table entry with destination, prefix, next hop, interface,
 * metric and protocol. IsDefault flags the default route, and strings default to empty.
 */
namespace ItpToolkit.Core.Models;

public sealed class RouteInfo
{
    public string Destination { get; init; } = string.Empty;
    public string Prefix { get; init; } = string.Empty;
    public string NextHop { get; init; } = string.Empty;
    public int InterfaceIndex { get; init; }
    public string InterfaceAlias { get; init; } = string.Empty;
    public int Metric { get; init; }
    public string Protocol { get; init; } = string.Empty;
    public bool IsDefault { get; init; }
}
