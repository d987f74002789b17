namespace ItpToolkit.Core.Abstractions;

/// <summary>
/// Zdarzenie zgłaszane, gdy skaner ustalił nazwę komputera po zwróceniu
/// głównego wyniku. Konsument, który już ma postawione drzewo hostów,
/// nie musi drugi raz skanować — wystarczy podmienić nazwę na właściwym węźle.
/// </summary>
public sealed class NetworkHostNameResolvedEventArgs : EventArgs
{
    /// <summary>
    /// Key for matching the host reported earlier; HostName is its new name.
    /// </summary>
    public string IpAddress { get; init; } = string.Empty;
    public string HostName { get; init; } = string.Empty;
}
