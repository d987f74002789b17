/*
 * Ranks a disk's SMART verdict; Unknown is the zero default.
 */
namespace ItpToolkit.Core.Models;

public enum SmartHealth
{
    Unknown,
    Good,
    Caution,
    Bad,
}
