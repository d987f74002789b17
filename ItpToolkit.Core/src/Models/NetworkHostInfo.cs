using System.Collections.Generic;

namespace ItpToolkit.Core.Models;

/// <summary>
/// Immutable record of one scanned host; string fields default to empty rather than null, so
/// consumers can read them without null checks.
/// </summary>
public sealed class NetworkHostInfo
{
    public bool IsAlive { get; init; }
    public string IpAddress { get; init; } = string.Empty;
    public string MacAddress { get; init; } = string.Empty;
    public string Vendor { get; init; } = string.Empty;
    /// <summary>Nazwa komputera — NetBIOS/reverse DNS; pusta, gdy niedostępna.</summary>
    public string HostName { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to -1, meaning no response time was measured.
    /// </summary>
    public long ResponseMs { get; init; } = -1;
    /// <summary>
    /// Empty array by default, so an unscanned host reads as having no open ports.
    /// </summary>
    public IReadOnlyList<int> OpenPorts { get; init; } = System.Array.Empty<int>();
    /// <summary>
    /// Zasoby udostępnione przez hosta wykryte protokołem SMB (serwer plików),
    /// np. udziały dyskowe i drukarki. Puste, gdy hostowi nie udało się ich
    /// sprawdzić (zamknięty port 445, brak dostępu itp.).
    /// </summary>
    public IReadOnlyList<NetworkResourceInfo> Resources { get; init; } = System.Array.Empty<NetworkResourceInfo>();
}
