namespace ItpToolkit.Core.Models;

public sealed class SmartAttributeInfo
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Value { get; init; }
    public int Worst { get; init; }
    public int Threshold { get; init; }
    public string RawText { get; init; } = string.Empty;
    /// <summary>
    /// The normalised value has fallen to or below a non-zero threshold.
    /// </summary>
    public bool Failed { get; init; }
    /// <summary>
    /// Pre-failure attribute: its failing predicts the disk's failure.
    /// </summary>
    public bool IsCritical { get; init; }
}
