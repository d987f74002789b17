namespace ItpToolkit.Core.Models;

public sealed class ServiceInfo
{
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    /// <summary>
    /// Running, Stopped or Unknown.
    /// </summary>
    public string State { get; init; } = string.Empty;
}
