/*
 * Keeps the time of the last successful online validation in a small JSON file in the license
 * folder, so the grace check reads the same anchor across restarts. Reads return null when the
 * file is missing or unreadable, writes go through a temporary file, and clearing deletes the
 * file.
 */
using System.Text.Json;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Configuration;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Persists the timestamp of the last successful online license validation so the
/// offline grace window survives restarts.
/// Stored next to the license file.
/// </summary>
public class OnlineValidationStateStore : IOnlineValidationStateStore
{
    private const string FileName = "online-validation-state.json";

    private static string FilePath => Path.Combine(AppPaths.LicenseFolder, FileName);

    public async Task<DateTime?> GetLastSuccessfulValidationUtcAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (!File.Exists(FilePath)) return null;
            var json = await File.ReadAllTextAsync(FilePath, cancellationToken);
            // Corrupt JSON lands in the catch and gives null, the same as no file. A JSON object
            // without the property gives DateTime's default value rather than null.
            return JsonSerializer.Deserialize<State>(json)?.LastSuccessfulValidationUtc;
        }
        catch
        {
            return null;
        }
    }

    public async Task SetLastSuccessfulValidationUtcAsync(DateTime utc, CancellationToken cancellationToken = default)
    {
        var json = JsonSerializer.Serialize(new State { LastSuccessfulValidationUtc = utc });
        var tempPath = FilePath + ".tmp";
        // The target is replaced only by a fully written file. Errors here are not caught and
        // reach the caller.
        await File.WriteAllTextAsync(tempPath, json, cancellationToken);
        File.Move(tempPath, FilePath, overwrite: true);
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Delete errors are swallowed, so a failed clear leaves the old timestamp in place.
            if (File.Exists(FilePath)) File.Delete(FilePath);
        }
        catch
        {
            // Ignore.
        }

        return Task.CompletedTask;
    }

    private sealed class State
    {
        public DateTime LastSuccessfulValidationUtc { get; set; }
    }
}
