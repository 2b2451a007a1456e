/*
 * Checks a signature byte array against a JSON payload string and returns a bool.
 */
namespace MiriBex.Application.Interfaces;

public interface ILicenseSignatureVerifier
{
    bool Verify(string payloadJson, byte[] signature);
}
