/*
 * Lists three license kinds, Trial, Lifetime and Subscription, with explicit values 0 to 2.
 */
namespace MiriBex.Application.Licensing;

public enum LicenseType
{
    Trial = 0,
    Lifetime = 1,
    Subscription = 2
}
