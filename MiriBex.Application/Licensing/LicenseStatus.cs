/*
 * Lists five license states with explicit values 0 to 4; Unlicensed, 0, is the default.
 */
namespace MiriBex.Application.Licensing;

public enum LicenseStatus
{
    Unlicensed = 0,
    Trial = 1,
    Licensed = 2,
    Expired = 3,
    Invalid = 4
}
