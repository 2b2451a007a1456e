/*
 * Checks a license payload against a signature using an RSA public key given as Base64. The public
 * constructor uses the embedded key; the internal one accepts any other key. Each call to Verify
 * imports the key into a new RSA instance, verifies the UTF-8 bytes of the payload, and disposes
 * the instance. Any exception, such as undecodable key Base64 or a null payload, makes it return
 * false.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MiriBex.Application.Interfaces;

namespace MiriBex.Infrastructure.Licensing
{
    /// <summary>
    /// Verifies an RSA-2048 SHA-256/PKCS#1 signature over UTF-8 payload bytes.
    /// The public key is embedded as SubjectPublicKeyInfo Base64.
    /// </summary>
    public class RsaLicenseSignatureVerifier : ILicenseSignatureVerifier
    {
        private const string EmbeddedPublicKeyBase64 =
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAjyQYguYQJtfgtISfvz5FfOjdxzGHCbuCQa6Nw4I8M8hyOxMqOcQpmVvKDwLA5/nIxH5N6cMIjyt95pXptr7kkNXrXXf1QqsnbI+G0kXVQSrmm+cQYA5UFnsbnzIN4xGchM4r8J9zvLtkz+ErkvoMOdXFbVo3kBF7HfGbPDgYIEx7eNM6Ei+mPxKoPkGG4EXAuxG76rEu05Y1+oTzKL0Uom0uhCVrV1NW64w55DEdoSxKGG1S8lKs4Gw304e5z3rxluRFMx5kDd2kBcOCn45hMiaAWuIKlhN54qlrPfGfVvyyt1EgJi60nMEAvBWq5dwcLSRpcvQcZda+8AQH54dZ2wIDAQAB";

        private readonly string _publicKeyBase64;

        public RsaLicenseSignatureVerifier()
            : this(EmbeddedPublicKeyBase64)
        {
        }

        internal RsaLicenseSignatureVerifier(string publicKeyBase64)
        {
            _publicKeyBase64 = publicKeyBase64;
        }

        public bool Verify(string payloadJson, byte[] signature)
        {
            try
            {
                using var rsa = RSA.Create();
                // The key is decoded and imported again on every call, so a bad key string fails
                // each verification rather than failing construction.
                rsa.ImportSubjectPublicKeyInfo(System.Convert.FromBase64String(_publicKeyBase64), out _);
                var payloadBytes = Encoding.UTF8.GetBytes(payloadJson);
                return rsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch
            {
                return false;
            }
        }
    }
}
