/*
 * Init-only record of one autostart item, as returned by GetAutoStartAsync and passed back to
 * SetEnabledAsync. Its strings default to empty rather than null, and Enabled defaults to true.
 */
namespace ItpToolkit.Core.Models;

public sealed class AutoStartEntry
{
    public string Category { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Command { get; init; } = string.Empty;
    public string Publisher { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
    public bool Enabled { get; init; } = true;
    public string Kind { get; init; } = string.Empty;
    public string RegistryHive { get; init; } = string.Empty;
    public string RegistryPath { get; init; } = string.Empty;
    public string ValueName { get; init; } = string.Empty;
    public string TaskPath { get; init; } = string.Empty;
}
