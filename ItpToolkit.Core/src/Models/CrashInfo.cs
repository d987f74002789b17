/*
 * Declares a sealed model class for crash information, with no members.
 */
namespace ItpToolkit.Core.Models;

public sealed class CrashInfo
{
}
