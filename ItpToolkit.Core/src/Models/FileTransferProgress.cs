/*
 * Declares a sealed model class for file transfer progress, with no members.
 */
namespace ItpToolkit.Core.Models;

public sealed class FileTransferProgress
{
}
