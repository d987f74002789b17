/*
 * Builds one JSON string that reports machine metrics: CPU, memory, the first GPU, physical disks,
 * volumes, processes, services and SMART data per disk. CollectAsync reads the hardware snapshot,
 * samples processes twice one second apart, refreshes SMART data when needed, and serializes
 * everything into a single dictionary. The SMART result is cached in two fields that persist
 * between calls, so most calls reuse earlier disk data.
 */
using System.Text.Json;
using ItpToolkit.Core.Models;
using ItpToolkit.Platform.Hardware;
using ItpToolkit.Platform.Processes;
using ItpToolkit.Platform.Internal;
using ItpToolkit.Platform.Services;

namespace ItpToolkit.Agent;

public sealed class MetricsCollector
{
    private readonly HardwareInfoProvider _hardware = new();
    private readonly ProcessInfoProvider _processes = new();
    private readonly DiskDiagnostics _smartReader = new();
    private readonly ServiceManager _services = new();
    /// <summary>
    /// Cached SMART output; it starts as an empty JSON array so that parsing it always succeeds,
    /// even before the first refresh.
    /// </summary>
    private string _smartJson = "[]";
    /// <summary>
    /// MinValue makes the first RefreshSmartAsync call always reread the disks.
    /// </summary>
    private DateTime _smartAt = DateTime.MinValue;

    public async Task<string> CollectAsync(CancellationToken cancellationToken)
    {
        HardwareSnapshot hw = await _hardware.GetHardwareAsync(cancellationToken).ConfigureAwait(false);
        // The result of this call is discarded; the CpuPercent values used below come from the
        // second call, made after a one-second wait.
        await _processes.GetProcessesAsync(cancellationToken).ConfigureAwait(false);
        await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
        IReadOnlyList<ProcessDetailInfo> procs = await _processes.GetProcessesAsync(cancellationToken).ConfigureAwait(false);

        // Holds every process, sorted by CPU from highest down; no limit is applied, and CPU is
        // rounded to one decimal.
        var top = procs
            .OrderByDescending(p => p.CpuPercent)
            .Select(p => new { id = p.Id, name = p.Name, cpu = Math.Round(p.CpuPercent, 1), mem = p.WorkingSetBytes })
            .ToList();

        // Only the first GPU is reported; with none, the gpu, gpuName and gpuTemp keys serialize
        // as null.
        GpuInfo? gpu = hw.Gpus.Count > 0 ? hw.Gpus[0] : null;

        var disks = hw.PhysicalDisks
            .Select(d => new { device = d.DeviceId, model = d.Model, serial = d.SerialNumber, temp = d.TemperatureCelsius, load = d.LoadPercent, health = d.Health }).ToList();

        var volumes = hw.LogicalDisks
            .Select(v => new { name = v.Name, label = v.Label, total = v.TotalBytes, free = v.FreeBytes, used = v.UsedPercent }).ToList();

        // May return without doing anything, leaving _smartJson from an earlier call.
        await RefreshSmartAsync(hw, cancellationToken).ConfigureAwait(false);

        // Services
        List<object> services = new();
        // If listing the services throws, the report still goes out, with an empty services array.
        try {
            IReadOnlyList<ServiceInfo> svcs = await _services.GetAllAsync(cancellationToken).ConfigureAwait(false);
            foreach (ServiceInfo s in svcs) services.Add(new { name = s.Name, displayName = s.DisplayName, status = s.State });
        } catch { /* ignore */ }

        // The cached string is parsed again on each call, and Clone keeps the element usable after
        // the document is no longer referenced.
        return JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["cpu"] = hw.Cpu.LoadPercent,
            ["cpuName"] = hw.Cpu.Name,
            ["cpuCores"] = hw.Cpu.PhysicalCores,
            ["cpuThreads"] = hw.Cpu.LogicalProcessors,
            ["cpuClockMhz"] = hw.Cpu.MaxClockMhz,
            ["cpuTemp"] = hw.Cpu.TemperatureCelsius,
            ["ram"] = hw.Memory.LoadPercent,
            ["ramUsed"] = hw.Memory.UsedBytes,
            ["ramTotal"] = hw.Memory.TotalBytes,
            ["gpu"] = gpu?.LoadPercent,
            ["gpuName"] = gpu?.Name,
            ["gpuTemp"] = gpu?.TemperatureCelsius,
            ["disks"] = disks,
            ["volumes"] = volumes,
            ["processes"] = top,
            ["services"] = services,
            ["smart"] = JsonDocument.Parse(_smartJson).RootElement.Clone(),
        });
    }

    private async Task RefreshSmartAsync(HardwareSnapshot hw, CancellationToken ct)
    {
        // Throttles disk reads: three minutes after the last refresh it returns early, and at five
        // minutes or more it reads the disks again.
        if (DateTime.UtcNow - _smartAt < TimeSpan.FromMinutes(5)) return;
        var list = new List<object>();
        foreach (var disk in hw.PhysicalDisks)
        {
            try
            {
                // Each disk's DeviceId is prefixed with the Win32 device path before reading; the
                // attribute filter keeps critical or failed attributes plus a fixed list of IDs.
                var s = await _smartReader.ReadSmartAsync(@"\\.\" + disk.DeviceId, ct).ConfigureAwait(false);
                list.Add(new
                {
                    device = disk.DeviceId,
                    model = string.IsNullOrEmpty(s.Model) ? disk.Model : s.Model,
                    serial = s.SerialNumber,
                    firmware = s.Firmware,
                    health = s.Health.ToString(),
                    temperature = s.TemperatureCelsius,
                    powerOnHours = s.PowerOnHours,
                    percentUsed = s.PercentageUsed,
                    attributes = (s.Attributes ?? Array.Empty<SmartAttributeInfo>())
                        .Where(a => a.IsCritical || a.Failed || a.Id == 5 || a.Id == 9 || a.Id == 194 || a.Id == 197 || a.Id == 198)
                        .Select(a => new { id = a.Id, name = a.Name, value = a.Value, worst = a.Worst, threshold = a.Threshold, raw = a.RawText, failed = a.Failed })
                        .ToList(),
                });
            }
            catch { /* one disk failed, skip */ }
        }
        // Disks whose read threw are missing from the list, and the timestamp is updated even when
        // every disk failed.
        _smartJson = JsonSerializer.Serialize(list);
        _smartAt = DateTime.UtcNow;
    }
}
