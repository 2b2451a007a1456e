/*
 * Feeds LicenseKeyFormatValidator one malformed key per rejection rule and checks the error code
 * it reports. In each case {P} stands for the validator's prefix.
 */
using System.Reflection;
using MiriBex.Application.Licensing;

namespace MiriBex.Tests.Application;

public class LicenseKeyFormatValidatorTests
{
    // The validator's own product prefix, read from it so the product name is not repeated here.
    private static readonly string Prefix = (string)typeof(LicenseKeyFormatValidator)
        .GetField("Prefix", BindingFlags.NonPublic | BindingFlags.Static)!
        .GetRawConstantValue()!;

    [Theory]
    [InlineData("   ", "EMPTY_KEY")]
    [InlineData("OTHER-ABCD-EFGH-JKMN-PQRS", "WRONG_PRODUCT_PREFIX")]
    [InlineData("{P}ABCD-EFGH-JKMN", "BAD_SHAPE")]
    [InlineData("{P}ABCD-EFGH-JKMNP-QRS", "BAD_SHAPE")]
    [InlineData("{P}ABCD-EFGH-IJKL-MNOU", "BAD_CHARACTERS")]
    [InlineData("{P}0000-0000-0000-0001", "BAD_CHECKSUM")]
    public void Malformed_keys_are_rejected_with_their_error_code(string key, string expectedCode)
    {
        // Prefix is read with GetRawConstantValue, so it must stay a private static const.
        // Otherwise the type initializer throws and every case fails before Validate runs.
        var result = LicenseKeyFormatValidator.Validate(key.Replace("{P}", Prefix));

        Assert.False(result.IsValid);
        Assert.Equal(expectedCode, result.ErrorCode);
    }
}
