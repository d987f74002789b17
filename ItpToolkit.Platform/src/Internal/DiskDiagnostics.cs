/*
 * Reads a disk's SMART data by running smartctl with JSON output and mapping it to SmartInfo, and
 * runs a sequential read test over a block device or file. Both accept either a \\.\NAME id, which
 * is mapped to /dev/NAME, or a plain path. The read test reports after each 1 MiB block and stops
 * at the first short read.
 */
using System.Text.Json;
using ItpToolkit.Core.Abstractions;
using ItpToolkit.Core.Models;

namespace ItpToolkit.Platform.Internal;

/// <summary>
/// SMART przez smartctl (smartmontools) i test odczytu powierzchni urządzenia blokowego.
/// </summary>
public sealed class DiskDiagnostics : IDiskDiagnostics
{
    /// <summary>
    /// Bytes per test block; block n starts at n * BlockSize.
    /// </summary>
    private const int BlockSize = 1024 * 1024;
    private const string RawDevicePrefix = @"\\.\";

    public async Task<SmartInfo> ReadSmartAsync(string deviceId, CancellationToken cancellationToken = default)
    {
        string device = DevicePath(deviceId);
        var (exitCode, output, error) = await CommandRunner.RunAsync("smartctl", new[] { "--json", "-a", device }, cancellationToken).ConfigureAwait(false);
        // Bit 0: bad command line, bit 1: the device could not be opened; the other bits report
        // the disk's state and still come with a full document.
        if ((exitCode & 3) != 0)
            throw new IOException($"smartctl could not read {device} (exit status {exitCode}): {error.Trim()}");

        using var doc = JsonDocument.Parse(output);
        JsonElement root = doc.RootElement;
        // Stays null, rather than becoming an empty list, when the JSON has no ATA attribute
        // table.
        List<SmartAttributeInfo>? attributes = null;
        bool caution = false;
        if (root.TryGetProperty("ata_smart_attributes", out var ata) && ata.TryGetProperty("table", out var table))
        {
            attributes = new List<SmartAttributeInfo>();
            foreach (JsonElement a in table.EnumerateArray())
            {
                int id = a.GetProperty("id").GetInt32();
                int value = a.GetProperty("value").GetInt32();
                int threshold = a.GetProperty("thresh").GetInt32();
                JsonElement raw = a.GetProperty("raw");
                // realokowane, oczekujące i nieodczytywalne sektory — każdy powyżej zera to ostrzeżenie
                if ((id == 5 || id == 197 || id == 198) && raw.GetProperty("value").GetInt64() > 0) caution = true;
                // A zero threshold never fails: value 5 with threshold 10 fails, while value 5
                // with threshold 0 does not.
                attributes.Add(new SmartAttributeInfo
                {
                    Id = id,
                    Name = a.GetProperty("name").GetString() ?? string.Empty,
                    Value = value,
                    Worst = a.GetProperty("worst").GetInt32(),
                    Threshold = threshold,
                    RawText = raw.GetProperty("string").GetString() ?? string.Empty,
                    Failed = threshold > 0 && value <= threshold,
                    IsCritical = a.GetProperty("flags").GetProperty("prefailure").GetBoolean(),
                });
            }
        }

        // Null when smartctl reported no overall status.
        bool? passed = root.TryGetProperty("smart_status", out var status) ? status.GetProperty("passed").GetBoolean() : null;
        // Bad outranks Caution, which outranks Good: a passed status with a raw reallocated count
        // of 8 gives Caution, and no status with no warnings gives Unknown.
        SmartHealth health = passed == false || attributes?.Any(a => a.Failed) == true ? SmartHealth.Bad
            : caution ? SmartHealth.Caution
            : passed == true ? SmartHealth.Good
            : SmartHealth.Unknown;

        // A missing temperature or power-on time reads as 0; PercentageUsed stays null without an
        // NVMe health log.
        return new SmartInfo
        {
            Model = Text(root, "model_name"),
            SerialNumber = Text(root, "serial_number"),
            Firmware = Text(root, "firmware_version"),
            Health = health,
            TemperatureCelsius = root.TryGetProperty("temperature", out var t) ? t.GetProperty("current").GetInt32() : 0,
            PowerOnHours = root.TryGetProperty("power_on_time", out var p) ? p.GetProperty("hours").GetInt64() : 0,
            PercentageUsed = root.TryGetProperty("nvme_smart_health_information_log", out var nvme)
                && nvme.TryGetProperty("percentage_used", out var used) ? used.GetInt32() : null,
            Attributes = attributes,
        };
    }

    public async Task RunSurfaceReadTestAsync(string deviceId, int blockCount, IProgress<SurfaceTestProgress>? progress, CancellationToken cancellationToken = default)
    {
        // A buffer size of 1 keeps the stream from buffering reads; FileShare.ReadWrite lets
        // others keep the device open for writing.
        using var stream = new FileStream(DevicePath(deviceId), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1, FileOptions.Asynchronous);
        var buffer = new byte[BlockSize];
        int bad = 0;
        for (int block = 0; block < blockCount; block++)
        {
            // Checked before each block, so an already cancelled token throws before any read.
            cancellationToken.ThrowIfCancellationRequested();
            int read;
            try
            {
                // Each block is read from its own offset, so a failed read does not shift the next.
                stream.Position = (long)block * BlockSize;
                // Keeps reading until the buffer is full or the end is reached; a count below
                // BlockSize means the end.
                read = await stream.ReadAtLeastAsync(buffer, BlockSize, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false);
            }
            catch (IOException)
            {
                bad++;
                // A failed read counts as a full block, so the test moves on to the next offset
                // instead of ending.
                read = BlockSize;
            }
            if (read == 0) break; // koniec urządzenia
            // Progress is reported even for a short last block. Example: a 2.5 MiB file with 5
            // blocks requested reports 1, 2 and 3, then stops.
            progress?.Report(new SurfaceTestProgress { CompletedBlocks = block + 1, TotalBlocks = blockCount, BadBlocks = bad });
            if (read < BlockSize) break;
        }
    }

    /// <summary>
    /// \\.\NAME names /dev/NAME; anything else is already a path.
    /// </summary>
    private static string DevicePath(string deviceId) =>
        deviceId.StartsWith(RawDevicePrefix, StringComparison.Ordinal) ? "/dev/" + deviceId[RawDevicePrefix.Length..] : deviceId;

    /// <summary>
    /// An absent or null property gives an empty string.
    /// </summary>
    private static string Text(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) ? v.GetString() ?? string.Empty : string.Empty;
}
