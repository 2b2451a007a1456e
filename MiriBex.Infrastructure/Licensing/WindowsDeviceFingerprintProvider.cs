/*
 * Derives a device identifier by joining a fixed tag, the Windows MachineGuid registry value and
 * the machine name with '|'. It returns the SHA-256 of that UTF-8 text as uppercase hex, so the
 * same inputs always give the same 64-character string.
 */
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Versioning;
using MiriBex.Application.Interfaces;
using Microsoft.Win32;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Produces a stable SHA256 fingerprint of this Windows device from
/// <c>HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid</c> and <c>Environment.MachineName</c>.
///
/// License v2 hardening: a hardcoded domain-separation tag is prefixed to the input
/// (<see cref="DomainSeparator"/>), so the same MachineGuid/MachineName produces a DIFFERENT
/// fingerprint than the original (pre-tag) implementation. This MUST stay in sync with
/// MiriBex.LicensingWebApp's WindowsDeviceFingerprintProvider — changing either side's
/// formula without the other causes legitimate activations to fail to match.
/// Existing activations (created before this change) are NOT automatically migrated;
/// deactivate and retry if a legacy activation now mismatches.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsDeviceFingerprintProvider : IDeviceFingerprintProvider
{
    /// <summary>
    /// Part of the hashed text, so changing it changes every fingerprint this class produces.
    /// </summary>
    private const string DomainSeparator = "MiriBex.Ixdevik.DeviceFingerprint.v1";

    public string GetFingerprintHash()
    {
        // Example: DomainSeparator, guid G and machine name PC1 become
        // "DomainSeparator-value|G|PC1". Renaming the computer therefore changes the hash.
        var rawFingerprint = string.Join('|', DomainSeparator, GetMachineGuid(), Environment.MachineName);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(rawFingerprint)));
    }

    private static string GetMachineGuid()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            var value = key?.GetValue("MachineGuid") as string;
            // A missing key, a missing or blank value and a registry error all give the same
            // placeholder, so such machines differ only by machine name.
            return string.IsNullOrWhiteSpace(value) ? "unknown-machine-guid" : value;
        }
        catch
        {
            return "unknown-machine-guid";
        }
    }
}
