using ItpToolkit.Core.Models;

namespace ItpToolkit.Core.Abstractions;

/// <summary>
/// Aktualizacja aplikacji z serwera wskazanego adresem bazowym.
/// </summary>
public interface IAppUpdater
{
    /// <summary>
    /// Version of the running application, compared with the server's version.
    /// </summary>
    string CurrentVersion { get; }

    /// <summary>Sprawdza wersję na serwerze; jeśli się różni, w rezultacie jest gotowa aktualizacja.</summary>
    Task<AppUpdateInfo> CheckAsync(string baseUrl, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pobiera paczkę aktualizacji i ją stosuje.
    /// </summary>
    Task<OperationResult> ApplyAsync(string baseUrl, AppUpdateInfo update, IProgress<FileTransferProgress>? progress = null, CancellationToken cancellationToken = default);
}
