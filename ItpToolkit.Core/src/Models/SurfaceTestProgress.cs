/*
 * Counts the blocks read so far, the blocks requested and the failed reads among them.
 */
namespace ItpToolkit.Core.Models;

public sealed class SurfaceTestProgress
{
    public int CompletedBlocks { get; init; }
    public int TotalBlocks { get; init; }
    public int BadBlocks { get; init; }
}
