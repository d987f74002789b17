using System.ComponentModel;
using System.Diagnostics;
using ItpToolkit.Core.Models;

namespace ItpToolkit.Platform.Processes;

/// <summary>
/// CpuPercent is the processor time a process used since this instance's previous call, as a
/// share of all processors over that time; on the first call it is 0.
/// </summary>
public sealed class ProcessInfoProvider
{
    private Dictionary<int, TimeSpan> _previousTimes = new();
    private readonly Stopwatch _sincePrevious = new();

    public Task<IReadOnlyList<ProcessDetailInfo>> GetProcessesAsync(CancellationToken cancellationToken = default)
    {
        double windowMs = _sincePrevious.Elapsed.TotalMilliseconds * Environment.ProcessorCount;
        _sincePrevious.Restart();
        var times = new Dictionary<int, TimeSpan>();
        var list = new List<ProcessDetailInfo>();
        foreach (Process process in Process.GetProcesses())
        {
            using (process)
            {
                try
                {
                    TimeSpan cpu = process.TotalProcessorTime;
                    times[process.Id] = cpu;
                    list.Add(new ProcessDetailInfo
                    {
                        Id = process.Id,
                        Name = process.ProcessName,
                        WorkingSetBytes = (ulong)process.WorkingSet64,
                        CpuPercent = windowMs > 0 && _previousTimes.TryGetValue(process.Id, out var before)
                            ? 100.0 * (cpu - before).TotalMilliseconds / windowMs : 0,
                    });
                }
                // proces zakończył się w międzyczasie albo odmówił dostępu
                catch (InvalidOperationException) { }
                catch (Win32Exception) { }
            }
        }
        _previousTimes = times;
        return Task.FromResult<IReadOnlyList<ProcessDetailInfo>>(list);
    }
}
