/*
 * Init-only holder of three strings, and each of them defaults to empty rather than null.
 */
namespace ItpToolkit.Core.Models;

public sealed class ExternalIpInfo
{
    public string Ip { get; init; } = string.Empty;
    public string Country { get; init; } = string.Empty;
    public string Isp { get; init; } = string.Empty;
}
