using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using MiriBex.Infrastructure.Configuration;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Persists <see cref="LicenseInfo"/> locally. On Windows, content is protected with DPAPI
/// (CurrentUser scope) so users can't trivially hand-edit license dates. On other platforms
/// content is stored as plain JSON.
/// </summary>
public class LicenseStore : ILicenseStore
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false
    };

    // Constant entropy to additionally harden the DPAPI blob against casual local file edits.
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("MiriBex.Ixdevik.License.v1");

    public async Task<LicenseInfo?> LoadAsync(CancellationToken cancellationToken = default)
    {
        var path = AppPaths.LicenseFilePath;
        if (!File.Exists(path)) return null;

        try
        {
            var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            var plain = OperatingSystem.IsWindows()
                ? ProtectedData.Unprotect(bytes, Entropy, DataProtectionScope.CurrentUser)
                : bytes;
            return JsonSerializer.Deserialize<LicenseInfo>(plain, JsonOptions);
        }
        catch
        {
            // Corrupt/unreadable state is treated as "no license" → trial path, never crash.
            return null;
        }
    }

    public async Task SaveAsync(LicenseInfo license, CancellationToken cancellationToken = default)
    {
        var path = AppPaths.LicenseFilePath;
        var json = JsonSerializer.SerializeToUtf8Bytes(license, JsonOptions);
        var toWrite = OperatingSystem.IsWindows()
            ? ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser)
            : json;

        // Write to a temp file then move, so a crash mid-write never leaves a
        // half-written license file.
        var tempPath = path + ".tmp";
        await File.WriteAllBytesAsync(tempPath, toWrite, cancellationToken);
        File.Move(tempPath, path, overwrite: true);
    }
}
