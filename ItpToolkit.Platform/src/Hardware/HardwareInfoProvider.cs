/*
 * Builds a hardware snapshot of a Linux machine from lscpu, /proc, /sys and DriveInfo.
 * GetHardwareAsync runs lscpu once per call, then fills each part through its own helper.
 * Unreadable sysfs files become empty strings, null or zero through ReadText and ReadLong. CpuLoad
 * and PhysicalDisks keep counters in instance fields, so each load covers the time since the same
 * instance's previous call.
 */
using ItpToolkit.Core.Models;
using ItpToolkit.Platform.Internal;

namespace ItpToolkit.Platform.Hardware;

/// <summary>
/// Sprzęt odczytany z lscpu, /proc i /sys. Obciążenie procesora i dysków liczone jest między
/// kolejnymi wywołaniami tej samej instancji (przy pierwszym — od startu systemu).
/// </summary>
public sealed class HardwareInfoProvider
{
    /// <summary>
    /// These are the busy and total tick sums from the previous /proc/stat reading; because they
    /// start at zero, the first load covers the time since boot.
    /// </summary>
    private long _cpuBusy, _cpuTotal;
    /// <summary>
    /// For each device name, this holds io_ticks and the TickCount64 time of the previous reading;
    /// a name not seen before reads as (0, 0).
    /// </summary>
    private readonly Dictionary<string, (long IoTicks, long AtMs)> _diskTicks = new();

    public async Task<HardwareSnapshot> GetHardwareAsync(CancellationToken cancellationToken = default)
    {
        var (_, lscpu, _) = await CommandRunner.RunAsync("lscpu", Array.Empty<string>(), cancellationToken).ConfigureAwait(false);
        // Each line is split at its first colon; lines without a colon are dropped, and a repeated
        // key keeps its first value.
        var cpuFields = lscpu.Split('\n').Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
            .GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
        int threads = Environment.ProcessorCount;
        // Falls back to 1 when the field is missing, unparsable or not positive, so the division
        // below never divides by zero; 16 logical processors at 2 threads per core give 8 physical
        // cores.
        int threadsPerCore = cpuFields.TryGetValue("Thread(s) per core", out var tpc) && int.TryParse(tpc, out int n) && n > 0 ? n : 1;

        // Temperature comes from thermal_zone0 in millidegrees (45000 gives 45.0) and is null when
        // unreadable; the max clock is parsed with the invariant culture and rounded. Only ready
        // fixed drives are listed. UsedPercent subtracts TotalFreeSpace, which includes space the
        // caller cannot use, while FreeBytes holds AvailableFreeSpace.
        return new HardwareSnapshot
        {
            Cpu = new CpuInfo
            {
                Name = cpuFields.GetValueOrDefault("Model name") ?? string.Empty,
                LogicalProcessors = threads,
                PhysicalCores = threads / threadsPerCore,
                MaxClockMhz = cpuFields.TryGetValue("CPU max MHz", out var mhz) && double.TryParse(mhz, System.Globalization.CultureInfo.InvariantCulture, out double m) ? (int)Math.Round(m) : 0,
                TemperatureCelsius = ReadLong("/sys/class/thermal/thermal_zone0/temp") / 1000.0,
                LoadPercent = CpuLoad(),
            },
            Memory = Memory(),
            Gpus = Gpus(),
            LogicalDisks = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed).Select(d => new LogicalDiskInfo
            {
                Name = d.Name,
                Label = d.VolumeLabel,
                TotalBytes = (ulong)d.TotalSize,
                FreeBytes = (ulong)d.AvailableFreeSpace,
                UsedPercent = d.TotalSize > 0 ? 100.0 * (d.TotalSize - d.TotalFreeSpace) / d.TotalSize : 0,
            }).ToList(),
            PhysicalDisks = PhysicalDisks(),
        };
    }

    private double CpuLoad()
    {
        // cpu  user nice system idle iowait irq softirq steal ...; idle and iowait are the idle share
        long[] v = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Skip(1).Take(8).Select(long.Parse).ToArray();
        long total = v.Sum(), busy = total - v[3] - v[4];
        // Busy counts everything except idle and iowait. Example: busy 1000 of 5000 before and
        // 1300 of 6000 now gives 100 * 300 / 1000 = 30; a total that has not grown gives 0.
        double load = total > _cpuTotal ? 100.0 * (busy - _cpuBusy) / (total - _cpuTotal) : 0;
        _cpuBusy = busy;
        _cpuTotal = total;
        return load;
    }

    private static MemoryInfo Memory()
    {
        var kb = File.ReadLines("/proc/meminfo").Select(l => l.Split(':', 2))
            .ToDictionary(p => p[0], p => ulong.Parse(p[1].Trim().Split(' ')[0]));
        // The /proc/meminfo values are in kB, and used memory is total minus MemAvailable, so
        // 16000000 kB total with 4000000 kB available gives 75 percent; both keys must be present
        // or the lookup throws.
        ulong total = kb["MemTotal"] * 1024, used = total - kb["MemAvailable"] * 1024;
        return new MemoryInfo { TotalBytes = total, UsedBytes = used, LoadPercent = total > 0 ? 100.0 * used / total : 0 };
    }

    private static List<GpuInfo> Gpus()
    {
        var gpus = new List<GpuInfo>();
        if (!Directory.Exists("/sys/class/drm")) return gpus;
        // Cards are taken in name order. Connector entries such as card0-HDMI-A-1 are skipped
        // below, and the driver name from uevent serves as the card's name.
        foreach (string card in Directory.GetDirectories("/sys/class/drm", "card*").Order())
        {
            string device = Path.Combine(card, "device");
            // card0-HDMI-A-1 i podobne to złącza karty, nie osobne karty
            if (!Path.GetFileName(card)[4..].All(char.IsDigit) || !Directory.Exists(device)) continue;
            // Without a DRIVER= line, the fallback leaves an empty name.
            string driver = File.ReadLines(Path.Combine(device, "uevent")).FirstOrDefault(l => l.StartsWith("DRIVER=")) ?? "DRIVER=";
            gpus.Add(new GpuInfo
            {
                Name = driver["DRIVER=".Length..],
                LoadPercent = ReadLong(Path.Combine(device, "gpu_busy_percent")) ?? 0,
                TemperatureCelsius = HwmonTemperature(device),
            });
        }
        return gpus;
    }

    private List<PhysicalDiskInfo> PhysicalDisks()
    {
        // Field 12 of a diskstats line is io_ticks, the milliseconds the device spent busy, keyed
        // by the name in field 2; shorter lines are skipped.
        var ioTicks = File.ReadLines("/proc/diskstats").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(f => f.Length > 12).ToDictionary(f => f[2], f => long.Parse(f[12]));
        // One timestamp serves all disks, so their loads share one interval.
        long now = Environment.TickCount64;
        var disks = new List<PhysicalDiskInfo>();
        foreach (string block in Directory.GetDirectories("/sys/block").Order())
        {
            string name = Path.GetFileName(block), device = Path.Combine(block, "device");
            // loop i zram nie mają urządzenia pod spodem
            if (!Directory.Exists(device)) continue;
            long ticks = ioTicks.GetValueOrDefault(name);
            var (prevTicks, prevAt) = _diskTicks.GetValueOrDefault(name);
            // The previous pair was already copied out, so overwriting it here does not affect
            // this load. Example: 2000 ticks at 10000 ms, then 2500 at 11000, gives 50 percent,
            // capped at 100.
            _diskTicks[name] = (ticks, now);
            disks.Add(new PhysicalDiskInfo
            {
                DeviceId = name,
                Model = ReadText(Path.Combine(device, "model")),
                SerialNumber = ReadText(Path.Combine(block, "serial")) is { Length: > 0 } serial ? serial : ReadText(Path.Combine(device, "serial")),
                TemperatureCelsius = HwmonTemperature(device),
                // io_ticks: milliseconds the disk spent busy
                LoadPercent = now > prevAt ? Math.Min(100, 100.0 * (ticks - prevTicks) / (now - prevAt)) : 0,
                Health = ReadText(Path.Combine(device, "state")),
            });
        }
        return disks;
    }

    /// <summary>
    /// temp1_input of the device's hwmon*, or hwmon/hwmon*, directory, in degrees.
    /// </summary>
    private static double? HwmonTemperature(string device)
    {
        // Looks in hwmon* directories under the device and under device/hwmon; the first readable
        // temp1_input wins and is converted from millidegrees.
        var dirs = new[] { device, Path.Combine(device, "hwmon") }.Where(Directory.Exists)
            .SelectMany(d => Directory.GetDirectories(d, "hwmon*"));
        foreach (string dir in dirs)
            if (ReadLong(Path.Combine(dir, "temp1_input")) is long milli) return milli / 1000.0;
        return null;
    }

    private static string ReadText(string path)
    {
        // A missing file or an IOException gives empty text; trimming drops a trailing newline.
        try { return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty; }
        catch (IOException) { return string.Empty; }
    }

    /// <summary>
    /// Empty or non-numeric text gives null, not zero.
    /// </summary>
    private static long? ReadLong(string path) => long.TryParse(ReadText(path), out long v) ? v : null;
}
