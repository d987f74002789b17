/*
 * Prints the string that MetricsCollector.CollectAsync returns for this machine, once, with no
 * cancellation.
 */
using ItpToolkit.Agent;

Console.WriteLine(await new MetricsCollector().CollectAsync(CancellationToken.None));
