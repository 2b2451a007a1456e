using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using MiriBex.Infrastructure.Configuration;

namespace MiriBex.Infrastructure.Licensing
{
    /// <summary>
    /// Persists license state. On Windows this is DPAPI-wrapped JSON; elsewhere
    /// the JSON is written as is.
    /// </summary>
    public class LicenseStore : ILicenseStore
    {
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = false
        };

        // Fixed entropy mixed into DPAPI. Not a cryptographic secret - DPAPI already
        // binds the blob to the OS user.
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("MiriBex.Ixdevik.License.v1");

        public async Task<LicenseInfo> LoadAsync(CancellationToken cancellationToken = default)
        {
            var path = AppPaths.LicenseFilePath;
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
                var plain = OperatingSystem.IsWindows()
                    ? System.Security.Cryptography.ProtectedData.Unprotect(bytes, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser)
                    : bytes;

                return JsonSerializer.Deserialize<LicenseInfo>(plain, JsonOptions);
            }
            catch
            {
                // A corrupted, tampered, or foreign-user blob is treated as "no license".
                return null;
            }
        }

        public async Task SaveAsync(LicenseInfo license, CancellationToken cancellationToken = default)
        {
            var path = AppPaths.LicenseFilePath;

            var plain = JsonSerializer.SerializeToUtf8Bytes(license, JsonOptions);
            var protectedBytes = OperatingSystem.IsWindows()
                ? System.Security.Cryptography.ProtectedData.Protect(plain, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser)
                : plain;

            var tempPath = path + ".tmp";
            await File.WriteAllBytesAsync(tempPath, protectedBytes, cancellationToken);
            File.Move(tempPath, path, overwrite: true);
        }
    }
}
