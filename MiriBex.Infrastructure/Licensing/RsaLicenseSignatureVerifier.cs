/*
 * Checks that a payload string was signed with the private key matching the embedded RSA public
 * key. Verify imports the base64 SubjectPublicKeyInfo key, encodes the payload as UTF-8 and checks
 * the signature with SHA-256 and PKCS#1 v1.5 padding, returning false instead of throwing on any
 * error.
 */
using System.Security.Cryptography;
using System.Text;
using MiriBex.Application.Interfaces;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Verifies RSA-2048 SHA256 + PKCS#1 signatures produced by LicensingWebApp's RsaLicenseSigner.
/// The public key below must be kept in sync with LicensingWebApp's private key.
/// </summary>
public class RsaLicenseSignatureVerifier : ILicenseSignatureVerifier
{
    /// <summary>
    /// RSA-2048 public key. Never place the private key here.
    /// </summary>
    private const string EmbeddedPublicKeyBase64 =
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAxB8w2/MiKERTLdaT/VVSWBHIkxWp9ANh+n/" +
        "BJoRSKu8Q3E+GfA+4zAksqqc8vxrd6c9BbM5+ZsOY7JeePvtfMe4pv3zhEYhDPKq0NwH0dyq6SJxv3FDNxyWhRDOQN/" +
        "3jUPaPj3ovHngQs7oJeBwTkO6ZfufivOhPPBLHCeMiXpKqO5MthOLN/pMAme4kEsPIZTrrfdL3odM6goJNIks10O0eURF" +
        "GTFMLcJ0N6vBposVI5uY81K+VjsvaxABiGD+vfYq5Y8lwAiT6UkIjZfG2N3iOebUY2MeeBfyMZCjAj4yhwWN/h9lb6x0q" +
        "nyv2X0SzmheQPo51xBwdZMMq40JDcwIDAQAB";

    /// <summary>
    /// Base64 DER key used by every Verify call; the public constructor supplies the embedded key
    /// and the internal one any other.
    /// </summary>
    private readonly string _publicKeyBase64;

    public RsaLicenseSignatureVerifier()
        : this(EmbeddedPublicKeyBase64)
    {
    }

    /// <summary>Test-friendly constructor accepting an explicit public key.</summary>
    internal RsaLicenseSignatureVerifier(string publicKeyBase64)
    {
        _publicKeyBase64 = publicKeyBase64;
    }

    public bool Verify(string payloadJson, byte[] signature)
    {
        try
        {
            // A new RSA object is created and the key re-imported on every call, so the instance
            // holds no key state beyond the string.
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_publicKeyBase64), out _);
            // These must be the exact bytes that were signed, so re-serializing or reformatting
            // the payload before this call makes verification fail.
            var payloadBytes = Encoding.UTF8.GetBytes(payloadJson);
            return rsa.VerifyData(
                payloadBytes,
                signature,
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
        }
        catch
        {
            // A bad key string, a malformed signature or a crypto error all return false, the same
            // as a signature mismatch.
            return false;
        }
    }
}
